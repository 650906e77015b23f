/*
 * Describes one sweep segment of field strength as start, stop and step ranges, plus a list of
 * device parameters that belong to it. The constructor derives the step's allowed range from the
 * start and stop values in oersted. CheckValidity requires start and stop to be set and in order,
 * and GetFieldStrengths expands the three values into a list of field points. The parameter
 * helpers filter the shared Parameters list by device type, visibility, name or runtime type. Both
 * IsEqual overloads compare segments by the string form of their values, not by reference.
 */
using Elvadex.Common.Data;
using Elvadex.Common.Exceptions;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elvadex.Hardware.Drivers.Parameter
{
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class FieldStrengthSegment
    {
        public const FieldStrengthUnit DEFAULT_UNIT = FieldStrengthUnit.OERSTED;
        /// <summary>
        /// These are the names given to the three ranges the constructor builds.
        /// </summary>
        public const String START = "Start";
        public const String STOP = "Stop";
        public const String STEP = "Step";

        public FieldStrengthSegment(uint id, FieldStrengthMagnitude start, FieldStrengthMagnitude stop, FieldStrengthMagnitude step)
        {
            this.Id = id;

            // Start and stop are created with no bounds (null minimum and maximum); only the step
            // range receives limits.
            this.Start = new FieldStrengthRange(START, start, null, null);

            this.Stop = new FieldStrengthRange(STOP, stop, null, null);

            decimal? start_oersted = this.Start.Magnitude.GetValue(FieldStrengthUnit.OERSTED);
            decimal? stop_oersted = this.Stop.Magnitude.GetValue(FieldStrengthUnit.OERSTED);
            decimal? step_oersted;

            // If either endpoint cannot be expressed in oersted, the step gets no upper bound.
            if (start_oersted == null || stop_oersted == null)
            {
                step_oersted = null;
            }
            else
            {
                // The largest useful step is the full span; for example, start 100 Oe and stop 500
                // Oe give a step maximum of 400 Oe. The minimum is fixed at 1 Oe below.
                step_oersted = stop_oersted.Value - start_oersted.Value;
            }

            this.Step = new FieldStrengthRange(STEP, step, new FieldStrengthMagnitude(1, FieldStrengthUnit.OERSTED), new FieldStrengthMagnitude(step_oersted, FieldStrengthUnit.OERSTED));
        }

        [System.Runtime.Serialization.DataMember]
        public uint Id { get; set; }
        
        [System.Runtime.Serialization.DataMember]
        public FieldStrengthRange Start { get; set; }

        [System.Runtime.Serialization.DataMember]
        public FieldStrengthRange Stop { get; set; }
        
        [System.Runtime.Serialization.DataMember]
        public FieldStrengthRange Step { get; set; }

        /// <summary>
        /// The constructor does not set Parameters, so it can be null; every method below that
        /// reads it checks for null before iterating.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public List<IDeviceParameter> Parameters { get; set; }        

        /// <summary>
        /// Writes the three values on one line, then one entry per non-null parameter, each ending
        /// with a newline.
        /// </summary>
        public void Print()
        {
            string msg;

            msg = "";
            msg = msg + "Start: " + Start.ValueAsString;
            msg = msg + "  Stop: " + Stop.ValueAsString;
            msg = msg + "  Step: " + Step.ValueAsString;

            if (Parameters != null)
            {
                foreach (IDeviceParameter p in Parameters)
                    if (p != null)
                        msg = msg + " " + p.DeviceType + " " + p.Name + ": " + p.ValueAsString + "\n";
            }

            Console.WriteLine(msg);
        }

        /// <summary>
        /// Parameters are compared by position, so the same values in a different order count as
        /// unequal. If either segment has a null list, parameters are not compared and only start,
        /// step and stop decide.
        /// </summary>
        public bool IsEqual(FieldStrengthSegment other)
        {
            if (other == null)
                return false;

            if (!this.Start.ValueAsString.Equals(other.Start.ValueAsString))
                return false;

            if (!this.Step.ValueAsString.Equals(other.Step.ValueAsString))
                return false;

            if (!this.Stop.ValueAsString.Equals(other.Stop.ValueAsString))
                return false;

            if (this.Parameters != null && other.Parameters != null)
            {
                if (this.Parameters.Count != other.Parameters.Count)
                    return false;

                for (int i = 0; i < this.Parameters.Count; i++)
                {                                        
                    if (!this.Parameters[i].ValueAsString.Equals(other.Parameters[i].ValueAsString))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only visible parameters of the given device type take part, matched by position after
        /// filtering. Hidden parameters, or those of other devices, never make two segments differ.
        /// </summary>
        public bool IsEqual(FieldStrengthSegment other, Type deviceType)
        {
            List<IDeviceParameter> parameters;
            List<IDeviceParameter> other_parameters;

            if (other == null)
                return false;

            if (!this.Start.ValueAsString.Equals(other.Start.ValueAsString))
                return false;

            if (!this.Step.ValueAsString.Equals(other.Step.ValueAsString))
                return false;            

            if (!this.Stop.ValueAsString.Equals(other.Stop.ValueAsString))
                return false;

            parameters = this.GetParameters(deviceType);
            other_parameters = other.GetParameters(deviceType);

            if (parameters.Count != other_parameters.Count)
                return false;

            for (int i = 0; i < parameters.Count; i++)
            {
                if (!parameters[i].ValueAsString.Equals(other_parameters[i].ValueAsString))
                    return false;
            }

            return true;
        }

        public Dictionary<String, IDeviceParameter> GetParameterIdsDictionary()
        {
            Dictionary<String, IDeviceParameter> result = new Dictionary<String, IDeviceParameter>();

            if (this.Parameters != null)
            {
                foreach (IDeviceParameter p in this.Parameters)
                {
                    // Dictionary.Add throws if two parameters share an Id.
                    result.Add(p.Id, p);
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike GetParameters, this takes the device type as a string and keeps hidden parameters
        /// too. Duplicate names within one device type throw on Add.
        /// </summary>
        public Dictionary<String, IDeviceParameter> GetParameterNamesDictionary(String deviceType)
        {
            Dictionary<String, IDeviceParameter> result = new Dictionary<String, IDeviceParameter>();

            if (this.Parameters != null)
            {
                foreach (IDeviceParameter p in this.Parameters)
                {
                    if (p.DeviceType == deviceType)
                    {
                        result.Add(p.Name, p);
                    }
                }
            }

            return result;
        }

        public List<IDeviceParameter> GetParameters(Type deviceType)
        {
            List<IDeviceParameter> result = new List<IDeviceParameter>();

            if (this.Parameters != null)
            {
                foreach (IDeviceParameter p in this.Parameters)
                {
                    // Matching compares the type's short Name, not its full name, with the
                    // parameter's DeviceType string.
                    if (deviceType.Name == p.DeviceType)
                    {
                        if (p.IsVisible) { result.Add(p); }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first visible parameter of the device type with that name, or null if none
        /// matches.
        /// </summary>
        public IDeviceParameter GetParameter(String name, Type deviceType)
        {
            foreach (IDeviceParameter p in this.GetParameters(deviceType))
            {
                if (p.Name == name)
                {
                    return p;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches the exact runtime type, so a subclass of paramType is not found.
        /// </summary>
        public IDeviceParameter GetParameter(Type paramType, Type deviceType)
        {
            foreach (IDeviceParameter p in this.GetParameters(deviceType))
            {
                if (p.GetType() == paramType)
                {
                    return p;
                }
            }

            return null;
        }

        public void CheckValidity()
        {
            if (Start == null || Start.Magnitude == null)
                throw new InvalidParameterException("Start must be set");

            if (Stop == null || Stop.Magnitude == null)
                throw new InvalidParameterException("Stop must be set");

            decimal? start = this.Start.Magnitude.GetValue(FieldStrengthUnit.OERSTED);
            decimal? stop = this.Stop.Magnitude.GetValue(FieldStrengthUnit.OERSTED);
            // A null value on either side makes this comparison false, so an endpoint that cannot
            // be converted to oersted passes this check. Equal start and stop are allowed.
            if (start > stop)
                throw new InvalidParameterException("Start must be less than Stop");

            if (this.Parameters != null)
            {
                foreach (IDeviceParameter p in this.Parameters)
                {
                    // Read-only and hidden parameters need no value.
                    if (p.IsReadonly || !p.IsVisible)
                        continue;
                    if (String.IsNullOrEmpty(p.ValueAsString))
                        throw new InvalidParameterException(p.Name + " value not set for segment " + this.Id);
                }
            }
        }

        /// <summary>
        /// When all three ranges are set, this walks from start towards stop by step and ends with
        /// stop itself. For example, start 0, stop 10, step 3 gives 0, 3, 6, 9, 10, and start equal
        /// to stop gives only the stop value. Otherwise the list is empty.
        /// </summary>
        public List<decimal> GetFieldStrengths(FieldStrengthUnit unit)
        {
            List<decimal> result = new List<decimal>();

            if (this.Start != null && this.Stop != null && this.Step != null)
            {
                decimal? curr = Start.Magnitude.GetValue(unit);
                decimal? stop = Stop.Magnitude.GetValue(unit);
                decimal? step = Step.Magnitude.GetValue(unit);

                while (curr < stop)
                {
                    result.Add(curr.Value);
                    // A zero or negative step would never reach stop, so after adding start the
                    // loop ends and the list is just start and stop. A null step fails this test
                    // but makes curr null, which also ends the loop.
                    if (step <= 0)
                        break;
                    curr += step;
                }

                result.Add(stop.Value);
            }

            return result;
        }
    }
}
