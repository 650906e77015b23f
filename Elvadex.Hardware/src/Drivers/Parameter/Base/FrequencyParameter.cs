/*
 * Represents a frequency-valued device parameter whose value is either a FrequencyMagnitude or a
 * special value. Text bounds and values are parsed into magnitudes. When both Min and Max exist,
 * assignments are range-checked in hertz. Whichever form was set last is cleared from the other,
 * and the getters report the special value first.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.Parameter.Base
{
    [Serializable]
    [DataContract]
    public class FrequencyParameter: DeviceParameter<FrequencyMagnitude>
    {
        /// <summary>
        /// Min and max strings become FrequencyMagnitude bounds only when supplied, so omitted
        /// bounds stay null and turn off range checking.
        /// </summary>
        public FrequencyParameter(string name, string value, string min = null, string max = null, params string[] predefinedValues)
            : base(name, value, min != null ? new FrequencyMagnitude(min) : null, max != null ? new FrequencyMagnitude(max) : null, predefinedValues)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FrequencyParameter(string name, FrequencyMagnitude magnitude, FrequencyMagnitude min, FrequencyMagnitude max)
            : base(name, magnitude, min, max)
        {
        }

        /// <summary>
        /// The setter stores the array first and then passes that same array to
        /// FixPredefinedValues.
        /// </summary>
        public override string[] PredefinedValues { [MethodImpl(MethodImplOptions.NoInlining)] get => _predefinedValues; [MethodImpl(MethodImplOptions.NoInlining)] set { _predefinedValues = value; FixPredefinedValues(_predefinedValues); } }

        public const decimal MIN = 0;

        public const decimal MAX = 100000;

        public override string ValueInDefaultUnitsAsString
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Gives null when neither a special value nor a magnitude is set.
                return SpecialValue != null ? SpecialValue.ToString() : Magnitude?.ValueInDefaultUnitsAsString;
            }
        }

        public override string ValueAsString
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Unlike the default-units getter, this returns an empty string rather than null
                // when nothing is set.
                return SpecialValue != null ? SpecialValue.ToString() : Magnitude != null ? Magnitude.ToString() : "";
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                FrequencyMagnitude newValue;
                decimal? _min;
                decimal? _max;

                // Null or empty text clears both the magnitude and the special value instead of
                // throwing.
                if (string.IsNullOrEmpty(value))
                {
                    Magnitude = null;
                    SpecialValue = null;
                    return;
                }

                newValue = new FrequencyMagnitude(0);

                // Magnitude parsing is tried first, and special-value text is the fallback. Text
                // that fits neither throws, and the special-value path does not clear Magnitude
                // here.
                if (!newValue.FromString(value))
                {
                    if (!TrySetSpecialValue(value))
                        throw new ArgumentException("Invalid value " + value);

                    return;
                }

                // The check runs only when both bounds exist. Bounds are inclusive, so with Min
                // 1000 Hz and Max 10000 Hz a value of 500 Hz throws while 1000 Hz passes. If any
                // GetValue result is null, both lifted comparisons are false and nothing throws.
                if (Min != null && Max != null)
                {
                    _min = Min.GetValue(FrequencyUnit.Hz);
                    _max = Max.GetValue(FrequencyUnit.Hz);
                    decimal? current = newValue.GetValue(FrequencyUnit.Hz);

                    if (_min > current || _max < current)
                        throw new ArgumentException(value + " is out of valid range <" + Min + "; " + Max + ">");
                }

                Magnitude = newValue;
                // Clearing the special value lets the getters report the new magnitude instead of
                // the old special value.
                SpecialValue = null;
            }
        }

    }
}
