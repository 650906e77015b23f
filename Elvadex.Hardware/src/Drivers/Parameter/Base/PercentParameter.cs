/*
 * Holds a percentage as a device parameter, built from a number or a numeric string, with an
 * optional list of predefined values. Both filling constructors copy the predefined list before
 * passing it to FixPredefinedValues, so the caller's array is not touched; the PredefinedValues
 * setter keeps the given array instead. Reads return the special value first, then the percentage,
 * then an empty string. Writes parse text as a PercentValue, fall back to a special value, or
 * clear both on empty input.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Elvadex.Common.Data;

namespace Elvadex.Hardware.Drivers.Parameter.Base
{
    [DataContract]
    [Serializable]
    public class PercentParameter : DeviceParameter<PercentValue>
    {

        public PercentParameter(string name, double val)
            : this(name, val, null)
        {
        }

        public PercentParameter(string name, double val, string[] predefinedValues)
        {

            this.name = name;
            Magnitude = new PercentValue(val);

            if (predefinedValues != null)
            {
                string[] cPredefinedValues = new string[predefinedValues.Length];
                for (int i = 0; i < cPredefinedValues.Length; i++)
                    cPredefinedValues[i] = predefinedValues[i];

                _predefinedValues = cPredefinedValues;

                FixPredefinedValues(_predefinedValues);
            }

        }

        public PercentParameter(string name, string val, string[] predefinedValues)
        {

            // Starting at 0 makes a null string produce 0%.
            decimal? valV = 0;
            decimal max = 100;

            if (val != null)
            {
                // A null result means the text is not numeric, which is reported as not a percent
                // value.
                valV = AbstractMagnitude<decimal?, LogUnit>.GetValue(val);
                if (!valV.HasValue)
                    throw new ArgumentException(val + " is not a percent value");
            }

            // Only the upper bound is checked here: "150" throws, while "100" and "42.5" are
            // accepted.
            if (valV.HasValue && valV.Value > max)
                throw new ArgumentException(val + " is not from <0, 100>");

            this.name = name;
            Magnitude = new PercentValue((double)valV.Value);

            if (predefinedValues != null)
            {
                string[] cPredefinedValues = new string[predefinedValues.Length];
                for (int i = 0; i < cPredefinedValues.Length; i++)
                    cPredefinedValues[i] = predefinedValues[i];

                _predefinedValues = cPredefinedValues;

                FixPredefinedValues(_predefinedValues);
            }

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

                if (Magnitude != null)
                {
                    double v = Magnitude.Value;
                    // Invariant culture keeps a dot as the decimal separator, so 12.5 reads
                    // "12.5%" on any locale.
                    return v.ToString(CultureInfo.InvariantCulture.NumberFormat) + "%";
                }
                return "";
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
                else
                    return "";
            }
            set
            {
                PercentValue v;
                if (string.IsNullOrEmpty(value))
                {
                    Magnitude = null;
                    SpecialValue = null;
                    return;
                }
                v = new PercentValue(0);
                // PercentValue(0) is a container for FromString; it becomes the magnitude only
                // when parsing succeeds.
                if (!v.FromString(value))
                {
                    // Non-numeric text may still name a special value; otherwise it is rejected.
                    if (TrySetSpecialValue(value))
                        return;
                    throw new ArgumentException("Invalid magnitude");
                }
                Magnitude = v;
                // Cleared so the getters, which check the special value first, report the new
                // percentage.
                SpecialValue = null;
            }
        }
    }
}
