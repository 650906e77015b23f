using System;
using System.Collections.Generic;
using System.Xml;

using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;
using Elvadex.Common.Data;

using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Legacy
{
    /// <summary>
    /// Static helpers that turn the current device description plus new values into command
    /// descriptions. Each command carries a marker parameter naming the operation, or the changed
    /// values.
    /// </summary>
    public class Daltalix10CommandFactory
    {
        /// <summary>
        /// Creates a DeviceDescription. The DeviceDescription reuses the metadata of
        /// an existing DeviceDescription object (used in old Daltalix software)
        /// </summary>
        public static DeviceDescriptionWrapper CreateListFrequencyCommand(List<FrequencySegment> segments, DeviceDescriptionWrapper daltalix10DeviceDescription, Type deviceType)
        {
            // A fresh description is used, so only the parameters added here are sent, not the
            // whole device description.
            DeviceDescriptionWrapper commandToSend = new DeviceDescriptionWrapper();

            // only do parameter stuff if the list isn't empty
            if (segments != null && segments.Count > 0)
            {
                // New parameter elements are created from this document, including the Start, Stop
                // and FrequencyStep lists below.
                XmlDocument document = new XmlDocument();

                // manage to reuse the metadata that's already there (types, allowed values,
                // constraints, etc.)
                foreach (SettingsParameterWrapper parameter in daltalix10DeviceDescription.EditableParameters)
                {
                    // get the first segment's value for that parameter. It's pretty
                    // arbitrary which value we pick
                    IDeviceParameter curSegmentParam = segments[0].GetParameter(
                                parameter.Name,
                                deviceType,
                                0);

                    // maybe the parameter isn't defined for this segment, this
                    // is likely only valid for cables
                    if(curSegmentParam != null)
                    { 

                        // if the value is invariant over the segment list, then
                        // we can simply add a parameter with that value
                        if (IsFrequencyInvariant(parameter.Name, deviceType, segments) == true)
                        {
                            // Parameters with custom values take the string in default units. The
                            // others take the plain value string, which must match one of the
                            // allowed values already in the metadata.
                            if (parameter.CustomValues == true)
                            {
                                parameter.Value = curSegmentParam.ValueInDefaultUnitsAsString;
                            }
                            else
                            {
                                parameter.Value = curSegmentParam.ValueAsString;
                            }
                            // The existing parameter element is reused, so its type, allowed
                            // values and constraints go into the command with the new value.
                            commandToSend.AddParameter(parameter.WrappedXmlElement);
                        }
                        else
                        {
                            // gets a unit for this parameter
                            string sUnit = AbstractMagnitude<object, object>.GetUnit(curSegmentParam.ValueInDefaultUnitsAsString);

                            // create a new parameter
                            SettingsParameterWrapper calParameter = new SettingsParameterWrapper(
                                                parameter.Name,
                                                0f,
                                                typeof(double),
                                                document,
                                                sUnit);

                        // re-create a list of values to convert, including
                        // the first segment
                        foreach (FrequencySegment calSegment in segments)
                        {
                            // gets a segment's value, keeping the previous one if this segment lacks it
                            IDeviceParameter segmentParam = calSegment.GetParameter(
                                                parameter.Name,
                                                deviceType,
                                                0);
                            if (segmentParam != null)
                            {
                                curSegmentParam = segmentParam;
                            }

                            // adds value to the list
                            calParameter.AddValueToList(curSegmentParam.ValueInDefaultUnitsAsString);
                        }
    
                        // must add a dummy param file, in case this is a factory
                        calParameter.AddValueToList("ParameterFile");
                        // As with Start/Stop/Step, the extra "ParameterFile" entry is appended
                        // after the per-segment values and selected as the current value.
                        calParameter.Value = "ParameterFile";

                        commandToSend.AddParameter(calParameter.WrappedXmlElement);
                    }
                }
            }

                // very special parameters need to be caught. These are injected
                // into the segments directly in the ctor (since it's a static
                // "column" of the list-frequency table

                // clean-up and create a new frequency-segment
                SettingsParameterWrapper cpStart = new SettingsParameterWrapper(
                                    "Start",
                                    0f,
                                    typeof(double),
                                    document,
                                    FrequencyUnit.MHz.ToString());
                SettingsParameterWrapper cpStop = new SettingsParameterWrapper(
                                    "Stop",
                                    0f,
                                    typeof(double),
                                    document,
                                    FrequencyUnit.MHz.ToString());
                SettingsParameterWrapper cpStep = new SettingsParameterWrapper(
                                    "FrequencyStep",
                                    0f,
                                    typeof(double),
                                    document,
                                    FrequencyUnit.MHz.ToString());

                // Set on every pass, so it always holds the stop for the current segment.
                string strStop = null;
                // loop over all segments to create the config parameter
                for (int i = 0; i < segments.Count; i++)
                {
                    FrequencySegment calSegment = segments[i];

                    // this is done because a segment's stop frequency must be
                    // the next segment's start frequency
                    if (i == segments.Count - 1)
                    {
                        // Only the last segment keeps its own stop value, since there is no next
                        // segment to close it.
                        strStop = calSegment.Stop.ValueInDefaultUnitsAsString;
                    }
                    else
                    {
                        // A segment's stop is taken from the next segment's start, so neighbouring
                        // ranges meet with no gap. For example, segments 30–99 and 100–200 MHz
                        // give stops of 100 and 200.
                        strStop = segments[i+1].Start.ValueInDefaultUnitsAsString;
                    }

                    // extracting data
                    string strStart = calSegment.Start.ValueInDefaultUnitsAsString;
                    // Step is always the segment's own value. Only the stop is borrowed from the
                    // neighbour.
                    string strStep = calSegment.Step.ValueInDefaultUnitsAsString;

                    // adding data
                    cpStart.AddValueToList(strStart);
                    cpStop.AddValueToList(strStop);
                    cpStep.AddValueToList(strStep);
                }

                // three last values must be in parameter file, since it's a factory
                cpStart.AddValueToList("ParameterFile");
                // Each list ends with the extra "ParameterFile" entry, which is also the selected
                // value. The real values stay at indices 0..Count-1, in segment order.
                cpStart.Value = "ParameterFile";
                cpStop.AddValueToList("ParameterFile");
                cpStop.Value = "ParameterFile";
                cpStep.AddValueToList("ParameterFile");
                cpStep.Value = "ParameterFile";

                commandToSend.AddParameter(cpStart.WrappedXmlElement);
                commandToSend.AddParameter(cpStop.WrappedXmlElement);
                commandToSend.AddParameter(cpStep.WrappedXmlElement);
            }

            // The ListFrequency marker is added even when there are no segments, giving a command
            // with only the marker.
            commandToSend.AddParameter("ListFrequency", null, null);

            // clone the device description again because it may have been modified by
            // for example AddParameter, if it already existed (e.g if the parameters existed
            // before the second cloning)
            return new DeviceDescriptionWrapper(commandToSend.WrappedElement);
        }

        /// <returns>
        /// true if indicated parameter is equal for all segments, false otherwise
        /// </returns>
        public static bool IsFrequencyInvariant(string parameterName, Type deviceType, List<FrequencySegment> segments)
        {
            // Segments lacking the parameter are skipped. An empty list, or one where no segment
            // defines it, counts as invariant.
            string prevValue = null;

            foreach(FrequencySegment segment in segments)
            {
                IDeviceParameter param = segment.GetParameter(
                    parameterName,
                    deviceType,
                    0);

                if(param != null)
                {
                    // if it's the first one, set it as a reference
                    if(prevValue == null)
                    {
                        prevValue = param.ValueInDefaultUnitsAsString;
                    } else
                    { // not the first one, check if it's the same


                        // Values are compared as strings in default units, so the same number
                        // formatted differently counts as a change and moves the parameter to the
                        // per-segment list.
                        if (prevValue != param.ValueInDefaultUnitsAsString)
                        {
                            return false;
                        }
                    }
                }
            }
            // Reached only when every defined value matched the first one found.
            return true;
        }

        /// <summary>
        /// Creates a SingleFrequency command, ready to process for the GenericDriver
        /// </summary>
        /// <param name="parameters">list of new param values. Same values are added to daltalix10 dd</param>
        /// <param name="freq">frequency magnitude containing the single frequency the device should change to. May be null</param>
        /// <param name="daltalix10DeviceDescription">description received from downloading current params, must not be null</param>
        public static DeviceDescriptionWrapper CreateSingleFrequencyCommand(
            ICollection<IDeviceParameter> parameters,
            FrequencyMagnitude freq,
            DeviceDescriptionWrapper daltalix10DeviceDescription)
        {

            // Works on a clone so the downloaded description passed in keeps its values.
            DeviceDescriptionWrapper commandToSend = daltalix10DeviceDescription.Clone();

            // Parameter values are applied before Start, so a frequency given in freq replaces any
            // Start value from parameters.
            SetParameterValuesICollection(parameters, commandToSend);

            if (freq != null)
            {
                // The frequency is converted to MHz before it is formatted, whatever unit freq was
                // created in.
                commandToSend.AddParameter(
                    "Start",
                    Elvadex.Common.IO.Utils.DoubleToString((double)freq.GetValue(FrequencyUnit.MHz).Value),
                    typeof(double),
                    UnitConversion.FREQUENCY_UNIT);
            }

            // The SingleFrequency marker is added whether or not a frequency was given. With a
            // null freq, only the values from parameters change.
            commandToSend.AddParameter("SingleFrequency", null, null);

            // clone the device description again because it may have been modified by
            // for example AddParameter, if it already existed (e.g if the parameters existed
            // before the second cloning)
            return new DeviceDescriptionWrapper(commandToSend.WrappedElement);
        }

        public static DeviceDescriptionWrapper CreateAntennaMastCommand(
                                                ICollection<IDeviceParameter> parameters,
                                                DistanceMagnitude height,
                                                DeviceDescriptionWrapper daltalix10DeviceDescription)
        {

            // A clone keeps the downloaded description unchanged. This command is returned without
            // being wrapped again, unlike the others.
            DeviceDescriptionWrapper commandToSend = daltalix10DeviceDescription.Clone();
            SetParameterValuesICollection(parameters, commandToSend);

            if (height != null)
            {
                // Requires the description to contain a HeightScan parameter. The height is
                // written in default units and overrides any HeightScan value from parameters.
                commandToSend.GetParameter("HeightScan").Value = height.ValueInDefaultUnitsAsString;
            }
            return commandToSend;
        }

        public static void SetParameterValuesICollection(ICollection<IDeviceParameter> parameters, DeviceDescriptionWrapper daltalix10DeviceDescription)
        {

            if (parameters != null)
            {
                foreach (IDeviceParameter param in parameters)
                {
                    // Parameters holding the None special value are left out, so the device keeps
                    // its current setting for them.
                    if (param.ValueAsString != SpecialValuesEnum.None.ToString())
                    {
                        // Names the description does not contain are ignored. Only existing
                        // parameters are changed, and none are added.
                        if (daltalix10DeviceDescription.ParametersDictionary.ContainsKey(param.Name))
                        {
                            // Always written in default units, whatever unit the incoming
                            // parameter uses.
                            daltalix10DeviceDescription.ParametersDictionary[param.Name].Value = param.ValueInDefaultUnitsAsString;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A plain copy of the current description, with no marker or changed values.
        /// </summary>
        public static DeviceDescriptionWrapper CreateEmptyCommand(DeviceDescriptionWrapper daltalix10DeviceDescription)
        {
            return daltalix10DeviceDescription.Clone();
        }

        public static DeviceDescriptionWrapper CreateAntennaPositionerCommand(
                            ICollection<IDeviceParameter> parameters,
                            int position,
                            DeviceDescriptionWrapper daltalix10DeviceDescription)
        {

            DeviceDescriptionWrapper commandToSend = daltalix10DeviceDescription.Clone();

            SetParameterValuesICollection(parameters, commandToSend);

            // The position is added as its own PositionID parameter after the other values are
            // applied.
            commandToSend.AddParameter("PositionID", position);

            // Wrapped again over the same element so the result reflects any changes made by
            // AddParameter.
            return new DeviceDescriptionWrapper(commandToSend.WrappedElement);
        }

        public static void RemoveParameters(DeviceDescriptionWrapper desc, List<IDeviceParameter> toRemove)
        {
            foreach (IDeviceParameter param in toRemove)
            {
                // A parameter that cannot be removed only produces a console message. The loop
                // goes on with the remaining names and raises nothing to the caller.
                if (!desc.RemoveParameter(param.Name))
                {
                    Console.WriteLine("unable to remove: " + param.Name);
                }
            }
        }
    }
}
