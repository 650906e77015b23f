/*
 * Distance parameter with bounds that checks whether a start and a stop distance both lie within
 * its Min and Max, comparing every value in the default unit so mixed units compare correctly.
 */
using Elvadex.Common.Data;
using System;
using Elvadex.Common;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.Parameter
{
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class DistanceRange : DistanceParameter
    {
        public DistanceRange(string name = null, string value = null, string min = null, string max = null, params string[] predefinedValues)
            : base(name, value, min, max, predefinedValues)
        {
        }

        public DistanceRange(string name, DistanceMagnitude magnitude, DistanceMagnitude min = null, DistanceMagnitude max = null)
            : base(name, magnitude, min, max)
        {
        }

        /// <summary>
        /// Bounds are inclusive, and both ends must pass: with Min 1 and Max 10, start 1 with stop
        /// 10 gives true, while start 1 with stop 11 gives false.
        /// </summary>
        public bool CheckInside(DistanceMagnitude start, DistanceMagnitude stop)
        {
            var inside = true;

            var start_unit = start.ValueInDefaultUnit;
            if (start_unit < Min.ValueInDefaultUnit || start_unit > Max.ValueInDefaultUnit)
                inside = false;

            var stop_unit = stop.ValueInDefaultUnit;
            if (stop_unit < Min.ValueInDefaultUnit || stop_unit > Max.ValueInDefaultUnit)
                inside = false;

            return inside;
        }
    }
}
