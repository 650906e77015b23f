/*
 * Wraps a LogMagnitude as a device parameter whose value can be set from text, set to a named
 * special value, or cleared. Text is parsed into a LogMagnitude. When both bounds exist, the
 * parsed value must match their unit and lie in their inclusive range before it replaces the
 * stored magnitude. On reading, a set special value takes precedence over the magnitude.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.Parameter.Base
{
    [DataContract]
    [Serializable]
    public class LogMagnitudeParameter : DeviceParameter<LogMagnitude>
    {
        protected LogMagnitudeParameter()
        {
        }

        /// <summary>
        /// String bounds become LogMagnitude objects only when given, so a missing min or max stays
        /// null and switches off the range check in the ValueAsString setter.
        /// </summary>
        public LogMagnitudeParameter(string name, string value, string min = null, string max = null, params string[] predefinedValues)
            : base(name, value, min != null ? new LogMagnitude(min) : null, max != null ? new LogMagnitude(max) : null, predefinedValues)
        {
        }

        public LogMagnitudeParameter(string name, LogMagnitude magnitude, LogMagnitude min, LogMagnitude max)
            : base(name, magnitude, min, max)
        {
        }

        public override string[] PredefinedValues
        {
            get { return _predefinedValues; }
            set
            {
                // Unlike the PercentParameter constructors, no copy is made, so
                // FixPredefinedValues works on the caller's own array.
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
                if (Magnitude != null)
                    return Magnitude.ValueInDefaultUnitsAsString;
                // Returns null when neither value is set, whereas ValueAsString returns an empty
                // string in that case.
                return null;
            }
        }
        public override string ValueAsString
        {
            get
            {
                if (SpecialValue != null)
                    return SpecialValue.ToString();
                else if (Magnitude != null)
                    return Magnitude.ToString();
                return "";
            }
            set
            {
                LogMagnitude md;
                if (string.IsNullOrEmpty(value))
                {
                    Magnitude = null;
                    SpecialValue = null;
                    return;
                }

                decimal d = new decimal();
                // Seeded as 0 dB so FromString has an instance to fill; it becomes the stored
                // magnitude only if parsing succeeds.
                md = new LogMagnitude(d, LogUnit.dB);
                if (!md.FromString(value))
                {
                    // Text that is not a magnitude may still name a special value; only when that
                    // also fails is the input rejected.
                    if (TrySetSpecialValue(value))
                        return;
                    throw new ArgumentException("Invalid value: " + value);
                }

                // With Min -10 dB and Max 0 dB, "-5 dB" passes and "-20 dB" throws; the bounds are
                // inclusive and the unit must equal both bounds' units.
                if (Min != null && Max != null)
                {
                    if (md.Unit != Min.Unit || md.Unit != Max.Unit)
                        throw new ArgumentException("Invalid value unit");

                    if (Min.Value > md.Value || Max.Value < md.Value)
                        throw new ArgumentException(value + " is out of valid range <" + Min + "; " + Max + ">");
                }

                Magnitude = md;
                // Clearing the special value is needed because both getters return it ahead of the
                // magnitude.
                SpecialValue = null;

            }
        }

    }




}
