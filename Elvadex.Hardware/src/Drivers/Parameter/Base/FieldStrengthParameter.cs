/*
 * Wraps a field-strength magnitude as a device parameter and converts it to and from text. Setting
 * ValueAsString clears on empty text; otherwise it parses into a FieldStrengthMagnitude, then
 * tries a special value, and throws ArgumentException if both fail. Both getters give a set
 * SpecialValue priority over Magnitude, and a successful magnitude set clears SpecialValue.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Common.Data;

namespace Elvadex.Hardware.Drivers.Parameter.Base
{
    [Serializable]
    [DataContractAttribute]
    public class FieldStrengthParameter : DeviceParameter<FieldStrengthMagnitude>
    {
        /// <summary>
        /// Conctructor only for deserialization
        /// </summary>
        protected FieldStrengthParameter()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldStrengthParameter"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="magnitude">The magnitude.</param>
        /// <param name="min">The min.</param>
        /// <param name="max">The max.</param>
        public FieldStrengthParameter(string name, string value, string min = null, string max = null, params string[] predefinedValues)
            : base(name, value, min != null ? new FieldStrengthMagnitude(min) : null, max != null ? new FieldStrengthMagnitude(max) : null, predefinedValues)
        {
        }

        public FieldStrengthParameter(string name, FieldStrengthMagnitude magnitude, FieldStrengthMagnitude min, FieldStrengthMagnitude max)
            : base(name, magnitude, min, max)
        {
        }

        public override string[] PredefinedValues
        {
            get
            {
                return _predefinedValues;
            }
            set
            {
                _predefinedValues = value;
                this.FixPredefinedValues(_predefinedValues);
            }
        }

        public override string ValueInDefaultUnitsAsString
        {
            get
            {
                // A set SpecialValue wins even while a magnitude is still held.
                if (SpecialValue != null)
                    return SpecialValue.ToString();
                if (Magnitude != null)
                    return Magnitude.ValueInDefaultUnitsAsString;
                // Returns null when nothing is set, whereas ValueAsString returns an empty string.
                return null;
            }
        }

        public override string ValueAsString
        {
            get
            {
                decimal? val = null;
                if (SpecialValue != null)
                    return SpecialValue.ToString();
                if (Magnitude == null)
                    return "";
                val = Magnitude.Value;
                // The decimal is cast to double for FormatNumber1, and the unit's text follows
                // after one space.
                return Format.FormatNumber1((double)val.Value) + " " + Magnitude.Unit.ToText();
            }
            set
            {
                // Null or empty text clears both the magnitude and any special value.
                if (string.IsNullOrEmpty(value))
                {
                    Magnitude = null;
                    SpecialValue = null;
                    return;
                }
                decimal number_value = 0;
                // A scratch value at 0 dBuVperm that FromString overwrites; the current Magnitude
                // stays unchanged if parsing fails.
                FieldStrengthMagnitude tmp_mag = new FieldStrengthMagnitude(number_value, FieldStrengthUnit.dBuVperm);
                if (!tmp_mag.FromString(value))
                {
                    // Text that is not a magnitude may still name a special value.
                    if (TrySetSpecialValue(value))
                        return;
                    throw new ArgumentException("Invalid value");
                }
                // No Min or Max range check is made here, unlike in PowerParameter.
                Magnitude = tmp_mag;
                SpecialValue = null;
            }
        }
    }
}
