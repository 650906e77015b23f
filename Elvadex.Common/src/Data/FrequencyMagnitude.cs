/*
 * A frequency whose unit enum numbers act as multipliers in conversions, with MHz as the default
 * and comparisons done in Hz. Besides the inherited parsing, it can check whether a string names a
 * unit and can be built from a unit name. ValueAsString re-expresses values below 1 in a smaller
 * unit picked from the enum.
 */
using Elvadex.Common.IO;
using System;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{

    [Serializable]
    [DataContract()]
    public class FrequencyMagnitude : DecimalMagnitude<FrequencyUnit>
    {

        public static bool IsFrequencyUnit(string str)
        {
            // Compares against the enum member names, ignoring case, not against the display text;
            // null or empty gives false.
            if (string.IsNullOrEmpty(str)) return false;

            foreach (var itm in Enum.GetNames(typeof(FrequencyUnit)))
            {
                if (str.ToUpperInvariant().Equals(itm.ToUpperInvariant()))
                {
                    return true;
                }
            }
            return false;
        }

        public const decimal MIN = 0;
        public const decimal MAX = 1e6m;

        public FrequencyMagnitude(string value)
        {
            if (!FromString(ConvertFromInvariantCulture(value)))
            {
                throw new System.ArgumentException("Invalid value " + value);
            }
        }

        public FrequencyMagnitude(decimal value) : this(value, FrequencyUnit.MHz) { }
        
        public FrequencyMagnitude(decimal value, FrequencyUnit unit)
        {
            this.Value = value;
            this.Unit = unit;
        }


        /// <summary>
        /// The unit string is matched case-insensitively; an unparsable one throws an ArgumentException.
        /// </summary>
        public FrequencyMagnitude(decimal value, string unitString)
        {
            this.Value = value;
            FrequencyUnit frequencyUnit;
            if (!Enum.TryParse(unitString, true, out frequencyUnit))
            {
                throw new System.ArgumentException("Invalid unit " + unitString);
            }
            this.Unit = frequencyUnit;
        }


        public override FrequencyUnit DefaultUnit
        {
            get { return FrequencyUnit.MHz; }
        }

        public FrequencyMagnitude(FrequencyMagnitude o)
        {
            this.Value = o.Value;
            this.Unit = o.Unit;
        }

        public override Array GetUnits()
        {
            return Enum.GetValues(typeof(FrequencyUnit));
        }

        public override decimal? GetValue(FrequencyUnit targetUnit)
        {
            // Converts as Value × source number / target number, with a target numbered 0 taken as
            // 1e6. Example: 2 in a unit numbered 1000 into one numbered 1e6 gives 2 × 0.001 =
            // 0.002.
            var targetVal = (decimal)targetUnit == 0 ? 1e6m : (decimal)targetUnit;

            var unitVal = (decimal)Unit;
            var det = unitVal / targetVal;
            return Value * det;

        }

        protected override string UnitToString(FrequencyUnit unit)
        {
            return unit.ToText();
        }

        public override int CompareTo(DecimalMagnitude<FrequencyUnit> other)
        {
            // Both sides are compared in Hz; a null value makes the result 0.
            decimal? ms1 = GetValue(FrequencyUnit.Hz);
            decimal? ms2 = other.GetValue(FrequencyUnit.Hz);

            if (ms1 < ms2)
            {
                return -1;
            }
            else
            {
                return (ms1 > ms2) ? 1 : 0;
            }
        }

        public FrequencyMagnitude GetCopy()
        {
            return new FrequencyMagnitude(this);
        }


        /// <summary>
        /// This property is declared anew rather than overriding, so a caller holding an
        /// AbstractMagnitude reference gets the base property instead.
        /// </summary>
        public string ValueAsString
        {
            get
            {
                if (Value.HasValue)
                {
                    var s = Math.Log10((double)Value.Value);
                    if (s >= 0)
                    {
                        return ToString();
                    }
                    else
                    {
                        // Rounds the decade up to a multiple of three. For 0.002, log10 ≈ −2.70
                        // and ceil(0.90) × 3 = 3, so valFactor is the unit's number divided by
                        // 1000.
                        var exLog = (int)Math.Ceiling(-s / 3) * 3;
                        var mulTo = Math.Pow(10, exLog);
                        var valFactor = (decimal)Unit / (decimal)(mulTo == 0 ? 1 : mulTo);

                        var values = Enum.GetValues(typeof(FrequencyUnit));
                        // Enum.GetValues is sorted by value, so scanning from the end picks the
                        // largest unit not above valFactor. The number is printed with G29 and the
                        // enum member name rather than the display text; if no unit qualifies,
                        // ToString is used.
                        for (var i = values.Length - 1; i >= 0; i--)
                        {
                            var typedVal = (FrequencyUnit)values.GetValue(i);
                            if ((decimal)typedVal <= valFactor)
                            {
                                return string.Format("{0:G29}", GetValue(typedVal)) + " " + typedVal.ToString();
                            }
                        }

                        return ToString();

                    }
                }
                return ToString();
            }
            set
            {
                if (!FromString(value))
                {
                    throw new ArgumentException("Invalid value");
                }
            }
        }
    }
}
