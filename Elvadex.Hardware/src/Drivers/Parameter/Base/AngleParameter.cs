/*
 * Holds an angle-valued device parameter whose value is either an AngleMagnitude or a special
 * value, and converts text to and from these. Setting ValueAsString parses the text as an angle
 * and falls back to TrySetSpecialValue when parsing fails. It then checks the result against Min
 * and Max in degrees before storing it. Both getters read SpecialValue first, so a stored special
 * value hides any magnitude.
 */
using System;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.Parameter.Base
{
    [Serializable(), DataContract()]
    public class AngleParameter : DeviceParameter<AngleMagnitude>
    {
        public const decimal MIN = 0;
        public const decimal MAX = 360;

        /// <summary>
        /// String bounds are parsed into AngleMagnitude only when given; a null min or max stays
        /// null, which turns off the range check in the ValueAsString setter.
        /// </summary>
        public AngleParameter(string name, string value, string min = null, string max = null, params string[] predefinedValues)
            : base(name, value, min != null ? new AngleMagnitude(min) : null, max != null ? new AngleMagnitude(max) : null, predefinedValues)
        {
        }

        public AngleParameter(string name, AngleMagnitude magnitude, AngleMagnitude min, AngleMagnitude max)
            : base(name, magnitude, min, max)
        {
        }



        public override string[] PredefinedValues
        {
            get { return _predefinedValues; }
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
                    return SpecialValue.ToString();

                // With no magnitude this getter yields null, whereas ValueAsString yields an empty
                // string.
                if (Magnitude != null)
                    return Magnitude.ValueInDefaultUnitsAsString;
                else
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
                else
                    return "";
            }
            set
            {
                // Null or empty text clears both the magnitude and the special value rather than
                // failing.
                if (string.IsNullOrEmpty(value))
                {
                    Magnitude = null;
                    SpecialValue = null;
                    return;
                }

                AngleMagnitude magnitude = new AngleMagnitude(0);

                // Text that does not parse as an angle is tried as a special value; only if that
                // also fails is ArgumentException thrown, and Magnitude is left as it was.
                if (!magnitude.FromString(value))
                {
                    if (TrySetSpecialValue(value))
                        return;

                    throw new ArgumentException("Invalid value");
                }

                // The range is checked only when both bounds exist, and both ends are inclusive:
                // with Min 0 and Max 360 degrees, 360 is accepted and 400 throws. Converting the
                // bounds and the value to degrees before comparing lets them be given in different
                // angle units.
                if ((Min != null) && (Max != null))
                {
                    decimal? min = Min.GetValue(AngleUnit.Degree);
                    decimal? val = magnitude.GetValue(AngleUnit.Degree);
                    if ((min != null) && (val != null) && (min.Value > val.Value))
                        throw new ArgumentException($"{value} is out of valid range <{Min}; {Max}>");

                    decimal? max = Max.GetValue(AngleUnit.Degree);
                    val = magnitude.GetValue(AngleUnit.Degree);
                    if ((max != null) && (val != null) && (max.Value < val.Value))
                        throw new ArgumentException($"{value} is out of valid range <{Min}; {Max}>");
                }

                Magnitude = magnitude;
                SpecialValue = null;
            }
        }
    }
}
