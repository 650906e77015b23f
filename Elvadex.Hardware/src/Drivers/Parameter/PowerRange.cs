/*
 * Power parameter on a logarithmic magnitude that builds its range text from Min and Max. Both
 * constructors forward to LogMagnitudeParameter, and writes to RangeString go to the base setter
 * unchanged.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.Parameter
{
    /// <summary>
    /// Provides functionality for a power range.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PowerRange : LogMagnitudeParameter
    {
        public PowerRange(string name = null, string value = null, string min = null, string max = null, params string[] predefinedValues)
            : base(name, value, min, max, predefinedValues)
        {
        }

        public PowerRange(string name, LogMagnitude magnitude, LogMagnitude min = null, LogMagnitude max = null)
            : base(name, magnitude, min, max)
        {
        }

        public override string RangeString
        {
            get
            {
                // Returns the "min - max" text only when both bounds exist, for example "-10 - 20"
                // for bounds showing "-10" and "20"; otherwise it returns null.
                if (Min != null && Max != null)
                {
                    return Min.ValueAsString + " - " + Max.ValueAsString;
                }
                return null;
            }
            set
            {
                base.RangeString = value;
            }
        }
    }
}
