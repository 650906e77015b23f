/*
 * Wraps an electrical power magnitude as a device parameter and converts it to and from text.
 * Setting ValueAsString clears on empty text; otherwise it parses into a temporary PowerMagnitude,
 * falls back to a special value, and throws ArgumentException if neither applies. A parsed
 * magnitude is range-checked and must share the unit of Min and Max, but only when both bounds are
 * set. Each setter path that changes state ends with NotifyValueChangeListeners, after Magnitude
 * and SpecialValue are updated.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common.Data;

namespace Elvadex.Hardware.Drivers.Parameter.Base
{
    [Serializable]
    [DataContractAttribute]
    public class PowerParameter : DeviceParameter<PowerMagnitude>
    {
        /// <summary>
        /// Conctructor only for deserialization
        /// </summary>
        protected PowerParameter()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PowerParameter"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="magnitude">The magnitude.</param>
        /// <param name="min">The min.</param>
        /// <param name="max">The max.</param>
        public PowerParameter(string name, string value, string min = null, string max = null, params string[] predefinedValues)
            : base(name, value, min != null ? new PowerMagnitude(min) : null, max != null ? new PowerMagnitude(max) : null, predefinedValues)
        {
        }

        public PowerParameter(string name, PowerMagnitude magnitude, PowerMagnitude min, PowerMagnitude max)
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
                // Runs on each assignment and is given the array just stored.
                this.FixPredefinedValues(_predefinedValues);
            }
        }

        public override string ValueInDefaultUnitsAsString
        {
            get
            {
                // SpecialValue takes priority over Magnitude in both getters.
                if (SpecialValue != null)
                    return SpecialValue.ToString();
                if (Magnitude != null)
                    return Magnitude.ValueInDefaultUnitsAsString;
                // Null when nothing is set, whereas ValueAsString gives an empty string.
                return null;
            }
        }

        public override string ValueAsString
        {
            get
            {
                if (SpecialValue != null)
                    return SpecialValue.ToString();
                if (Magnitude != null)
                    return Magnitude.ToString();
                return "";
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    Magnitude = null;
                    SpecialValue = null;
                    // Listeners are told only after both fields are cleared, so they see the empty
                    // state.
                    NotifyValueChangeListeners();
                    return;
                }
                decimal number_value = 0;
                // A scratch value at 0 W; the real Magnitude changes only after parsing and the
                // range check succeed.
                PowerMagnitude tmp_mag = new PowerMagnitude(number_value, PowerUnit.W);
                if (!tmp_mag.FromString(value))
                {
                    // Text that is not a magnitude is accepted and announced if it matches a
                    // special value; otherwise it is rejected.
                    if (TrySetSpecialValue(value))
                    {
                        NotifyValueChangeListeners();
                        return;
                    }
                    throw new ArgumentException("Invalid value");
                }
                else
                {
                    // The check is skipped unless both bounds exist, so a single bound on its own
                    // is not enforced.
                    if (Min != null && Max != null)
                    {
                        // Units are compared with no conversion, so a value in another unit is
                        // rejected even if it would fall within the range.
                        if ((tmp_mag.Unit != Max.Unit) || (tmp_mag.Unit != Min.Unit))
                        {
                            throw new ArgumentException("Invalid value");
                        }
                        Decimal? new_value = tmp_mag.Value;
                        Decimal? new_min = Min.Value;
                        Decimal? new_max = Max.Value;
                        // Bounds are inclusive: with Min 0 and Max 10, a value of 10 passes and
                        // 10.5 throws. A bound whose Value is null skips that side.
                        if ((new_min.HasValue && (new_value < new_min)) ||
                            (new_max.HasValue && (new_value > new_max)))
                        {
                            throw new ArgumentException(value + " is out of valid range <" + Min + "; " + Max + ">");
                        }
                    }
                    Magnitude = tmp_mag;
                    SpecialValue = null;
                    NotifyValueChangeListeners();
                }
            }
        }
    }
}
