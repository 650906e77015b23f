/*
 * Angle parameter that builds its range text from its own bounds. Both constructors pass straight
 * to AngleParameter, RangeString reads Min and Max, and writes to RangeString go to the base class
 * unchanged.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.Parameter
{
    /// <summary>
    /// Provides functionality for a input angle range.
    /// </summary>
    [Serializable]
    [DataContract]
    public class AngleRange : AngleParameter
    {
        public AngleRange(string name = null, string value = null, string min = null, string max = null, params string[] predefinedValues)
            : base(name, value, min, max, predefinedValues)
        {
        }

        public AngleRange(string name, AngleMagnitude magnitude, AngleMagnitude min = null, AngleMagnitude max = null)
            : base(name, magnitude, min, max)
        {
        }

        public override string RangeString
        {
            get
            {
                // Both bounds must be set, otherwise the getter returns null, not a half range.
                // With Min showing "0" and Max showing "90", the result is "0 - 90".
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
