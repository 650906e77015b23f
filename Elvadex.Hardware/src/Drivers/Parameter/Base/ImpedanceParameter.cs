/*
 * Holds an impedance-valued device parameter whose value is either an ImpedanceMagnitude or a
 * special value. Setting ValueAsString parses the text, falls back to TrySetSpecialValue,
 * range-checks against Min and Max, then stores the result. Each path that changes the value,
 * including clearing it, ends by calling NotifyValueChangeListeners. As in the getters, a set
 * SpecialValue takes precedence over Magnitude.
 */
using Elvadex.Common.Data;
using System;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.Parameter.Base
{
    [Serializable(), DataContract()]
    public class ImpedanceParameter : DeviceParameter<ImpedanceMagnitude>
    {

        protected ImpedanceParameter()
        {
        }

        /// <summary>
        /// Bounds given as strings become ImpedanceMagnitude only when non-null, so leaving either
        /// out disables the range check in the ValueAsString setter.
        /// </summary>
        public ImpedanceParameter(string name, string value, string min = null, string max = null, params string[] predefinedValues)
            : base(name, value, min != null ? new ImpedanceMagnitude(min) : null, max != null ? new ImpedanceMagnitude(max) : null, predefinedValues)
        {
        }

        public ImpedanceParameter(string name, ImpedanceMagnitude magnitude, ImpedanceMagnitude min, ImpedanceMagnitude max)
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

                // Yields null when nothing is set, while ValueAsString yields an empty string.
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
                if (string.IsNullOrEmpty(value))
                {
                    Magnitude = null;
                    SpecialValue = null;
                    NotifyValueChangeListeners();
                    return;
                }

                ImpedanceMagnitude magnitude = new ImpedanceMagnitude(0, ImpedanceUnit.MegaOhm);
                decimal? val;
                decimal? max;
                decimal? min;

                // Text that does not parse as an impedance is tried as a special value; only if
                // that also fails is ArgumentException thrown, and Magnitude is left as it was.
                if (!magnitude.FromString(value))
                {
                    if (TrySetSpecialValue(value))
                    {
                        NotifyValueChangeListeners();
                        return;
                    }

                    throw new ArgumentException("Invalid value");
                }

                if ((Min != null) && (Max != null))
                {
                    // Value is compared without unit conversion, so the parsed unit must equal the
                    // unit of both bounds; a value in another unit is rejected as invalid even if
                    // it would fall in range. Bounds are inclusive: with Min 1 and Max 10 in the
                    // same unit, 10 passes and 11 throws.
                    if (magnitude.Unit != Min.Unit || magnitude.Unit != Max.Unit)
                        throw new ArgumentException("Invalid value");

                    min = Min.Value;
                    val = magnitude.Value;
                    if ((min != null) && (val != null) && (min.Value > val.Value))
                    {
                        throw new ArgumentException($"{value} is out of valid range <{Min}; {Max}>");
                    }

                    max = Max.Value;
                    val = magnitude.Value;
                    if ((max != null) && (val != null) && (max.Value < val.Value))
                    {
                        throw new ArgumentException($"{value} is out of valid range <{Min}; {Max}>");
                    }
                }

                Magnitude = magnitude;
                SpecialValue = null;
                NotifyValueChangeListeners();
            }
        }
    }
}
