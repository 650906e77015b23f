/*
 * Describes a distance sweep by its start, stop and step magnitudes, each wrapped in a
 * DistanceRange labelled with one of the START, STOP and STEP constants, plus an optional list of
 * device parameters; the type is serializable through data contracts. The equality methods compare
 * the three ranges and then the parameters by their string values, in list order. The lookup
 * helpers filter parameters by device type name, and some also by visibility. CheckValidity
 * enforces the bounds and the required values before use, and GetDistances expands the range into
 * concrete points in a chosen unit.
 */
using Elvadex.Common.Data;
using Elvadex.Common.Exceptions;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Elvadex.Hardware.Drivers.Parameter
{
    [Serializable]
    [DataContract]
    public class DistanceSegment
    {
        private UInt32 id;
        private DistanceRange start;
        private DistanceRange stop;
        private DistanceRange step;
        private List<IDeviceParameter> parameters;

        public const string START   = "Start";
        public const string STOP    = "Stop";
        public const string STEP    = "Step";

        /// <summary>
        /// Parameters is not set here and stays null until a caller assigns a list; every method
        /// below treats a null list as having no parameters.
        /// </summary>
        public DistanceSegment(UInt32 id, DistanceMagnitude distanceStart, DistanceMagnitude distanceStop, DistanceMagnitude distanceStep)
        {
            Id = id;
            Start = new DistanceRange(START, distanceStart);
            Stop = new DistanceRange(STOP, distanceStop);
            Step = new DistanceRange(STEP, distanceStep);
        }

        [DataMember]
        public UInt32 Id
        {
            get { return id; }
            set { id = value; }
        }

        [DataMember]
        public DistanceRange Start
        {
            get { return start; }
            set { start = value; }
        }

        [DataMember]
        public DistanceRange Stop
        {
            get { return stop; }
            set { stop = value; }
        }

        [DataMember]
        public DistanceRange Step
        {
            get { return step; }
            set { step = value; }
        }

        [DataMember]
        public List<IDeviceParameter> Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }

        /// <summary>
        /// Builds one string in which each non-null parameter ends with a newline, so the ranges
        /// share a line with the first parameter, and writes it to the console in a single call.
        /// </summary>
        public void Print()
        {
            string s;

            s = "";

            s = s + "Start: " + Start.ValueAsString;

            s = s + "  Stop: " + Stop.ValueAsString;

            s = s + "  Step: " + Step.ValueAsString;

            if (Parameters != null)
            {
                foreach (var p in Parameters)
                {
                    if (p != null)
                        s = s + " " + p.DeviceType + " " + p.Name + ": " + p.ValueAsString + "\n";
                }
            }

            Console.WriteLine(s);
        }

        /// <summary>
        /// Compares Start, Stop, Step and all parameters by their string values.
        /// </summary>
        public bool IsEqual(DistanceSegment other)
        {
            int i;

            if (other != null)
            {
                if (Start.ValueAsString.Equals(other.Start.ValueAsString))
                {
                    if (Step.ValueAsString.Equals(other.Step.ValueAsString) && Stop.ValueAsString.Equals(other.Stop.ValueAsString))
                    {
                        // If either segment has no parameter list, the segments count as equal
                        // once Start, Stop and Step match.
                        if (Parameters == null || other.Parameters == null)
                            return true;

                        // The comparison is positional, so lists holding the same values in a
                        // different order, such as [A, B] and [B, A], count as unequal.
                        if (Parameters.Count != other.Parameters.Count)
                            return false;

                        for (i = 0; i < Parameters.Count; i++)
                        {
                            if (!Parameters[i].ValueAsString.Equals(other.Parameters[i].ValueAsString))
                                return false;
                        }

                        return true;
                    }

                    return false;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Compares Start, Stop, Step and the visible parameters of one device kind, matching them
        /// by their string values.
        /// </summary>
        public bool IsEqual(DistanceSegment other, Type deviceType)
        {
            List<IDeviceParameter> parms, otherParams;
            int ix;

            if (other != null)
            {
                if (Start.ValueAsString.Equals(other.Start.ValueAsString))
                {
                    if (Step.ValueAsString.Equals(other.Step.ValueAsString) && Stop.ValueAsString.Equals(other.Stop.ValueAsString))
                    {
                        // Only visible parameters whose DeviceType equals deviceType.Name take
                        // part, so hidden parameters and those of other devices are ignored.
                        // GetParameters returns an empty list for a null Parameters, so unlike the
                        // other overload, a missing list still has to match the other segment's
                        // visible parameters of that type.
                        parms = GetParameters(deviceType);
                        otherParams = other.GetParameters(deviceType);

                        if (parms.Count != otherParams.Count)
                            return false;

                        for (ix = 0; ix < parms.Count; ix++)
                        {
                            if (!parms[ix].ValueAsString.Equals(otherParams[ix].ValueAsString))
                                return false;
                        }

                        return true;
                    }
                    
                    return false;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Keys are parameter Ids and hidden parameters are included; Dictionary.Add throws
        /// ArgumentException if two parameters share an Id.
        /// </summary>
        public Dictionary<string, IDeviceParameter> GetParameterIdsDictionary()
        {
            Dictionary<string, IDeviceParameter> dic;

            dic = new Dictionary<string, IDeviceParameter>();

            if (Parameters != null)
            {
                foreach (var p in Parameters)
                {
                    dic.Add(p.Id, p);
                }
            }

            return dic;
        }

        /// <summary>
        /// Filters by comparing DeviceType with the given string, ignoring visibility; two
        /// parameters of that device type with the same Name make Add throw.
        /// </summary>
        public Dictionary<string, IDeviceParameter> GetParameterNamesDictionary(string deviceType)
        {
            Dictionary<string, IDeviceParameter> dic;

            dic = new Dictionary<string, IDeviceParameter>();

            if (Parameters != null)
            {
                foreach (var p in Parameters)
                {
                    if (p.DeviceType == deviceType)
                        dic.Add(p.Name, p);
                }
            }

            return dic;
        }

        /// <summary>
        /// Type.Name is the simple name without namespace, and that name is what gets compared with
        /// each parameter's DeviceType string. The result is always a new list, which is empty when
        /// nothing matches.
        /// </summary>
        public List<IDeviceParameter> GetParameters(Type deviceType)
        {
            List<IDeviceParameter> list;

            list = new List<IDeviceParameter>();

            if (Parameters != null)
            {
                foreach (var p in Parameters)
                {
                    if (deviceType.Name == p.DeviceType && p.IsVisible)
                        list.Add(p);
                }
            }

            return list;
        }

        /// <summary>
        /// Returns the first visible parameter of the device type whose Name matches, or null.
        /// </summary>
        public IDeviceParameter GetParameter(string name, Type deviceType)
        {
            foreach (var p in GetParameters(deviceType))
            {
                if (p.Name == name)
                    return p;
            }

            return null;
        }


        /// <summary>
        /// GetType() == paramType is an exact runtime type match, so an instance of a subclass of
        /// paramType is not returned.
        /// </summary>
        public IDeviceParameter GetParameter(Type paramType, Type deviceType)
        {
            foreach (var p in GetParameters(deviceType))
            {
                if (p.GetType() == paramType)
                    return p;
            }

            return null;
        }


        public void CheckValidity()
        {
            decimal? start, stop;
            
            if (Start == null)
                throw new InvalidParameterException("Start must be set");

            if (Start.Magnitude == null)
                throw new InvalidParameterException("Start must be set");

            if (Stop == null)
                throw new InvalidParameterException("Stop must be set");

            if (Stop.Magnitude == null)
                throw new InvalidParameterException("Stop must be set");

            // Both bounds are converted to metres so that ranges entered in different units
            // compare correctly. Equal bounds, such as 5 m and 5 m, also throw. If a conversion
            // yields null, the lifted >= comparison is false and no exception follows.
            start = Start.Magnitude.GetValue(DistanceUnit.m);
            stop = Stop.Magnitude.GetValue(DistanceUnit.m);

            if (start >= stop)
                throw new InvalidParameterException("Start must be less than Stop");

            if (Parameters != null)
            {
                foreach (var p in Parameters)
                {
                    // Only parameters that are both visible and editable must carry a value;
                    // read-only or hidden ones may stay empty.
                    if (p.IsVisible && !p.IsReadonly)
                    {
                        if (string.IsNullOrEmpty(p.ValueAsString))
                            throw new InvalidParameterException(p.Name + " value not set.");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the points from Start up to Stop in the requested unit, with Stop itself added
        /// last. For example, start 0, stop 1 and step 0.3 give 0, 0.3, 0.6, 0.9, 1. If Start, Stop
        /// or Step is null, the result is an empty list.
        /// </summary>
        public List<decimal> GetDistances(DistanceUnit unit)
        {
            List<decimal> list;
            decimal? start, stop, step, accum;

            list = new List<decimal>();

            if (Start != null && Stop != null && Step != null)
            {
                start = Start.Magnitude.GetValue(unit);
                stop = Stop.Magnitude.GetValue(unit);
                step = Step.Magnitude.GetValue(unit);

                accum = start;

                // The strict less-than keeps Stop from appearing twice when the steps land on it
                // exactly. Start 0, stop 1 and step 0.5 give 0, 0.5 here, then 1 is appended.
                while (accum < stop)
                {
                    list.Add((decimal)accum);
                    // A step of zero or less would never advance accum, so the loop stops after
                    // the first point and the result is just start and stop.
                    if (step <= 0)
                        break;
                    accum = accum + step;
                }

                // Stop is appended even when the loop adds nothing, so start 2 and stop 1 yield
                // only [1].
                list.Add((decimal)stop);
            }

            return list;
        }
    }
}
