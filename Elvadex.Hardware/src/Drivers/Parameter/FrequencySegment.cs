/*
 * Models one frequency sweep segment: start, stop and step frequencies held as FrequencyRange
 * objects, plus a list of device parameters tied to the segment. The constructor builds the three
 * ranges and gives Step two extra arguments: 1 Hz and the stop-minus-start span. The type-based
 * lookups all go through GetParameters, which filters the list by device type name, device type
 * index and visibility. CheckValidity requires start below stop and a value for each editable
 * visible parameter. GetFrequencies expands the segment into a list running from start to stop,
 * and both IsEqual overloads compare ValueAsString texts rather than numbers.
 */
using Elvadex.Common.Data;
using Elvadex.Common.Exceptions;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.Parameter
{
    /// <summary>
    /// Only the four properties marked DataMember are part of the data contract; the constants and
    /// the fields are not.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FrequencySegment
    {
        #region Constants (readonly)

        /// <summary>
        /// These strings are passed as the first argument when the constructor builds the Start,
        /// Stop and Step ranges.
        /// </summary>
        public const string STARTFREQ = "Start";
        public const string STOPFREQ = "Stop";
        public const string FREQUENCYSTEP = "Step";

        #endregion

        #region Data members

        private uint id;
        private FrequencyRange start;
        private FrequencyRange stop;
        private FrequencyRange step;
        /// <summary>
        /// May be null; each method below checks for null before iterating it, directly or through
        /// GetParameters.
        /// </summary>
        private List<IDeviceParameter> parameters;

        #endregion

        #region Constructors

        public FrequencySegment(
            uint id,
            FrequencyMagnitude frequencyStart, 
            FrequencyMagnitude frequencyStop,
            FrequencyMagnitude frequencyStep)
        {
            //Build Start and Stop objects
            Start = new FrequencyRange(STARTFREQ, frequencyStart, null, null);
            // Start and Stop get null for the last two arguments, while Step gets 1 Hz and the
            // span.
            Stop  = new FrequencyRange(STOPFREQ, frequencyStop, null, null);

            //Compute the span between Start and Stop
            decimal? frequencyStopHz = Stop.Magnitude.GetValue(FrequencyUnit.Hz);
            decimal? frequencyStartHz = Start.Magnitude.GetValue(FrequencyUnit.Hz);

            // The span stays null unless both magnitudes yield a Hz value; deltaFrequency.Value
            // below then throws InvalidOperationException. For example, a start of 1 kHz and a
            // stop of 5 kHz give a span of 4000 Hz.
            decimal? deltaFrequency = null;

            if (frequencyStopHz != null && frequencyStartHz != null)
                deltaFrequency = frequencyStopHz - frequencyStartHz;

            //Build Step object
            Step  = new FrequencyRange(FREQUENCYSTEP, frequencyStep,
                new FrequencyMagnitude(1, FrequencyUnit.Hz),
                new FrequencyMagnitude(deltaFrequency.Value, FrequencyUnit.Hz));

            //Set the id
            Id = id;
        }

        #endregion

        #region Properties (Public)

        [DataMember]
        public uint Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// The start frequency range
        /// </summary>
        [DataMember]
        public FrequencyRange Start
        {
            get { return start; }
            set { start = value; }
        }

        /// <summary>
        /// The stop frequency range
        /// </summary>
        [DataMember]
        public FrequencyRange Stop
        {
            get { return stop; }
            set { stop = value; }
        }

        /// <summary>
        /// The step frequency range
        /// </summary>
        [DataMember]
        public FrequencyRange Step
        {
            get { return step; }
            set { step = value; }
        }

        /// <summary>
        /// The device parameter for the segment
        /// </summary>
        [DataMember]
        public List<IDeviceParameter> Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }

        #endregion

        #region Public functions

        #region Print()

        /// <summary>
        /// Builds one string and writes it to the console. Each non-null parameter is appended as
        /// device type, name and value, followed by a newline. The first parameter therefore shares
        /// the line with Step.
        /// </summary>
        public void Print() 
        {
            String output = "";
            
            //Start, Stop, Step
            output = output + "Start: " + Start.ValueAsString;
            output = output + "  Stop: " + Stop.ValueAsString;
            output = output + "  Step: " + Step.ValueAsString;

            //Check for parameters
            if (Parameters != null)
            {
                foreach (IDeviceParameter dp in Parameters)
                {
                    if (dp != null)
                    {
                        output = output + " " + dp.DeviceType + " " + dp.Name + ": " + dp.ValueAsString + "\n";
                    }
                }
            }

            Console.WriteLine(output);
        }

        #endregion

        #region IsEqual()

        /// <summary>
        /// Frequencies are compared by their display text, so equal values formatted differently
        /// count as different. Parameters are compared by position and value text only, not by name
        /// or id. If either list is null, the parameters are not compared at all.
        /// </summary>
        public bool IsEqual(FrequencySegment other)
        {
            if (other == null)
                return false;

            if (!Start.ValueAsString.Equals(other.Start.ValueAsString))
                return false;

            if (!Stop.ValueAsString.Equals(other.Stop.ValueAsString))
                return false;

            if (!Step.ValueAsString.Equals(other.Step.ValueAsString))
                return false;

            if (Parameters != null && other.Parameters != null)
            {
                if (Parameters.Count != other.Parameters.Count)
                    return false;

                for (int i = 0; i < Parameters.Count; i++)
                {
                    if (!Parameters[i].ValueAsString.Equals(other.Parameters[i].ValueAsString))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only the visible parameters of the given device type at index 0 are compared, in list
        /// order. If neither segment has such parameters, both lists are empty and the segments are
        /// equal.
        /// </summary>
        public bool IsEqual(FrequencySegment other, Type deviceType)
        {
            List<IDeviceParameter> dpList1;
            List<IDeviceParameter> dpList2;

            if (other == null)
                return false;

            if (!Start.ValueAsString.Equals(other.Start.ValueAsString))
                return false;

            if (!Stop.ValueAsString.Equals(other.Stop.ValueAsString))
                return false;

            if (!Step.ValueAsString.Equals(other.Step.ValueAsString))
                return false;

            dpList1 = this.GetParameters(deviceType);
            dpList2 = other.GetParameters(deviceType);

            if (dpList1.Count != dpList2.Count)
                return false;

            for (int i = 0; i < dpList1.Count; i++)
            {
                if (!dpList1[i].ValueAsString.Equals(dpList2[i].ValueAsString))
                    return false;
            }

            return true;
        }

        #endregion

        #region Get Parameters

        /// <summary>
        /// Dictionary.Add throws ArgumentException if two parameters share an Id.
        /// </summary>
        public Dictionary<string, IDeviceParameter> GetParameterIdsDictionary()
        {
            var dictionaryParameters = new Dictionary<string, IDeviceParameter>();

            if (Parameters != null)
            {
                foreach (IDeviceParameter dp in Parameters)
                {
                    dictionaryParameters.Add(dp.Id, dp);
                }
            }
            
            return dictionaryParameters;
        }

        /// <summary>
        /// Unlike GetParameters, deviceType here is compared as a raw string and hidden parameters
        /// are included. A duplicate name within the same device type makes Add throw.
        /// </summary>
        public Dictionary<string, IDeviceParameter> GetParameterNamesDictionary(string deviceType)
        {
            var dictionaryParameters = new Dictionary<string, IDeviceParameter>();

            if (Parameters != null)
            {
                foreach (IDeviceParameter dp in Parameters)
                {
                    if (dp.DeviceType == deviceType)
                    {
                        dictionaryParameters.Add(dp.Name, dp);
                    }
                }
            }

            return dictionaryParameters;
        }

        /// <summary>
        /// Type.Name is the simple name without namespace, so it must match DeviceType exactly.
        /// Hidden parameters are never returned, so the name and type lookups that call this also
        /// skip them. The result is a new list, and adding to it leaves Parameters unchanged.
        /// </summary>
        public List<IDeviceParameter> GetParameters(Type deviceType, int deviceTypeIndex = 0)
        {
            var parameters = new List<IDeviceParameter>();

            if (Parameters != null)
            {
                foreach (IDeviceParameter dp in Parameters)
                {
                    if (deviceType.Name == dp.DeviceType && dp.DeviceTypeIndex == deviceTypeIndex && dp.IsVisible)
                    {
                        parameters.Add(dp);
                    }
                }
            }

            return parameters;
        }

        /// <summary>
        /// Returns the first visible match by name, or null if there is none.
        /// </summary>
        public IDeviceParameter GetParameter(string name, Type deviceType, int deviceTypeIndex = 0)
        {
            foreach (IDeviceParameter dp in GetParameters(deviceType, deviceTypeIndex))
            {
                if (dp.Name == name)
                {
                    return dp;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the other overloads, this one searches every parameter, hidden ones included,
        /// matching Id with ordinal string equality.
        /// </summary>
        public IDeviceParameter GetParameter(string parameterId)
        {
            if (Parameters != null)
            {
                foreach (IDeviceParameter dp in Parameters)
                {
                    if (dp.Id == parameterId)
                    {
                        return dp;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Requires the exact runtime type, so a subclass of paramType does not match.
        /// </summary>
        public IDeviceParameter GetParameter(Type paramType, Type deviceType, int deviceTypeIndex = 0)
        {
            foreach (IDeviceParameter dp in GetParameters(deviceType, deviceTypeIndex))
            {
                if (dp.GetType() == paramType)
                {
                    return dp;
                }
            }

            return null;
        }

        #endregion

        #region CheckValidity

        /// <summary>
        /// Step is not checked here. Readonly and hidden parameters are skipped; any other
        /// parameter with a null or empty ValueAsString makes this throw.
        /// </summary>
        public void CheckValidity()
        {
            if (Start == null || Start.Magnitude == null)
            {
                throw new InvalidParameterException("Start must be set");
            }

            if (Stop == null || Stop.Magnitude == null)
            {
                throw new InvalidParameterException("Stop must be set");
            }

            decimal? start = Start.Magnitude.GetValue(FrequencyUnit.Hz);
            decimal? stop = Stop.Magnitude.GetValue(FrequencyUnit.Hz);
            // Both sides are nullable, so if either has no Hz value the comparison is false and no
            // exception is raised. Equal values, such as 10 MHz and 10 MHz, do throw.
            if (start >= stop)
            {
                throw new InvalidParameterException("Start must be less than Stop");
            }

            if (Parameters != null)
            {
                foreach (var dp in Parameters)
                {
                    if (dp.IsReadonly || dp.IsVisible == false)
                        continue;
                    if (string.IsNullOrEmpty(dp.ValueAsString))
                        throw new InvalidParameterException(dp.Name + " value not set.");
                }
            }
        }

        #endregion

        #region GetFrequencies()

        /// <summary>
        /// Get List of Frequencies defined for this segment.
        /// First frequency in the list will be Start frequency value.
        /// Last frequency in the list will be Stop frequency value.
        /// Other frequencies will be the set defined by this segment.
        /// Frequences are in the units specified
        /// 
        /// </summary>
        /// <returns>FrequencyRange as List of decimal</returns>
        public List<decimal> GetFrequencies(FrequencyUnit unit)
        {
            List<decimal> frequencies = new List<decimal>();
            // Returns an empty list when any of the three ranges is null.
            if (Start != null && Stop != null && Step != null)
            {
                decimal? start = Start.Magnitude.GetValue(unit);
                decimal? stop = Stop.Magnitude.GetValue(unit);
                decimal? step = Step.Magnitude.GetValue(unit);

                decimal? freq;

                // Worked example: start 100, stop 150 and step 20 add 100, 120 and 140, then 150
                // is appended after the loop. The last gap can therefore be shorter than the step.
                // If start is not below stop, the loop never runs and the list holds only the stop
                // value.
                for (freq = start; freq < stop; freq += step)
                {
                    frequencies.Add(freq.Value);
                    // A zero or negative step would never reach stop, so the loop ends after
                    // adding start. The result is then just start and stop.
                    if (step <= 0)
                        break;
                }

                // The stop value is always added, whether or not it lies on the step grid.
                frequencies.Add(stop.Value);
            }
            return frequencies;
        }
        #endregion
         
        #endregion
    }
}
