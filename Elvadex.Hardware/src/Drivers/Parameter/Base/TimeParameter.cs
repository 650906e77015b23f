/*
 * Holds a device parameter whose value is a duration, kept as a TimeMagnitude, or else a special
 * value handled by the base class. Text written to ValueAsString is cleared when empty, parsed as
 * a time and checked against Min and Max in milliseconds, or else tried as a special value. A time
 * outside the bounds throws and does not fall through to the special-value path.
 */
using Elvadex.Common.Data;
using System;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.Parameter.Base
{
    [Serializable]
    [DataContract]
    public class TimeParameter : DeviceParameter<TimeMagnitude>
    {
        protected TimeParameter() : base()
        {
        }

        /// <summary>
        /// Min and max texts become TimeMagnitude bounds only when given; a null bound is passed to
        /// the base as null.
        /// </summary>
        public TimeParameter(string name, string value, string min = null, string max = null, params string[] predefinedValues)
            : base(name, value, min != null ? new TimeMagnitude(min) : null, max != null ? new TimeMagnitude(max) : null, predefinedValues)
        {
        }

        public TimeParameter(string name, TimeMagnitude magnitude, TimeMagnitude min, TimeMagnitude max) : base(name, magnitude, min, max)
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
                FixPredefinedValues(_predefinedValues);
            }
        }

        public override string ValueInDefaultUnitsAsString
        {
            get
            {
                if (SpecialValue != null)
                {
                    return SpecialValue.ToString();
                }
                else if (Magnitude != null)
                {
                    return Magnitude.ValueInDefaultUnitsAsString;
                }
                else
                {
                    // Unlike ValueAsString, an unset value gives null here, not an empty string.
                    return null;
                }
            }
        }

        public override string ValueAsString
        {
            get
            {
                if (SpecialValue != null)
                {
                    return SpecialValue.ToString();
                }
                else if (Magnitude != null)
                {
                    return Magnitude.ToString();
                }
                else
                {
                    return "";
                }
            }
            set
            {
                // The steps run in order: empty, then time text, then special value, and an
                // exception is thrown only when all three fail.
                if (string.IsNullOrEmpty(value))
                {
                    Magnitude = null;
                    SpecialValue = null;
                }
                else if (TryConvertTextBoxValue(value))
                {
                }
                else if (!TrySetSpecialValue(value))
                {
                    throw new ArgumentException("Invalid value " + value);
                }
            }

        }
        private bool TryConvertTextBoxValue(string value)
        {
            // Parsing goes into a scratch magnitude, so a failed parse or a range error leaves the
            // current Magnitude untouched.
            TimeMagnitude mag = new TimeMagnitude(0m, TimeUnit.ms);

            if (mag.FromString(value))
            {
                // Bounds are checked only when both Min and Max exist; if GetValue gives null, the
                // lifted decimal? comparison is false and nothing is thrown.
                if (Min != null && Max != null)
                {
                    decimal? min = Min.GetValue(TimeUnit.ms);
                    decimal? magPrecise = mag.GetValue(TimeUnit.ms);
                    // Both sides are compared in milliseconds, so with Min 10 ms and Max 1 s a
                    // text converting to 2000 ms passes this check and fails the next one.
                    if (min > magPrecise)
                    {
                        throw new ArgumentException(String.Concat(value, " is out of valid range <", Min?.ToString(), "; ", Max?.ToString(), ">"));
                    }

                    decimal? max = Max.GetValue(TimeUnit.ms);
                    magPrecise = mag.GetValue(TimeUnit.ms);
                    if (max < magPrecise)
                    {
                        throw new ArgumentException(String.Concat(value, " is out of valid range <", Min?.ToString(), "; ", Max?.ToString(), ">"));
                    }
                }

                Magnitude = mag;

                SpecialValue = null;

                return true;
            }
            else
            {
                // False only when the text does not parse as a time, which lets the setter try it
                // as a special value.
                return false;
            }
        }
    }
}
