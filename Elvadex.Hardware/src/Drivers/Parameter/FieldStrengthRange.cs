/*
 * Field strength parameter that builds its range text from its own bounds. Both constructors pass
 * straight to FieldStrengthParameter, and writes to RangeString are handed to the base class
 * unchanged.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.Parameter
{
    /// <summary>
    /// Provides functionality for a field strength range.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FieldStrengthRange : FieldStrengthParameter
    {
        public FieldStrengthRange(string name = null, string value = null, string min = null, string max = null, params string[] predefinedValues)
            : base(name, value, min, max, predefinedValues)
        {
        }

        public FieldStrengthRange(string name, FieldStrengthMagnitude magnitude, FieldStrengthMagnitude min = null, FieldStrengthMagnitude max = null)
            : base(name, magnitude, min, max)
        {
        }

        public override string RangeString
        {
            get
            {
                // Both bounds are needed; if either is null the getter returns null. With bounds
                // showing "1" and "10", it returns "1 - 10".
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
