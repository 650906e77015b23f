/*
 * Decimal time quantity with a unit, converted between units through a table of factors keyed by
 * TimeUnit and compared after conversion to seconds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{
    [Serializable()]
    [DataContract()]
    public class TimeMagnitude : DecimalMagnitude<TimeUnit>
    {
        private static Dictionary<TimeUnit, decimal> convDict;

        static TimeMagnitude()
        {
            // Factors are milliseconds per unit. A conversion multiplies by the source factor over
            // the target factor, so 2 s in ms is 2 × 1000 / 1 = 2000.
            convDict = new Dictionary<TimeUnit, decimal>
            {
                { TimeUnit.ps, Convert.ToDecimal(1E-9) },
                { TimeUnit.ns, Convert.ToDecimal(1E-6) },
                { TimeUnit.us, Convert.ToDecimal(1E-3) },
                { TimeUnit.ms, 1 },
                { TimeUnit.s, Convert.ToDecimal(1E3) },
                { TimeUnit.min, Convert.ToDecimal(60 * 1E3) },
                { TimeUnit.h, Convert.ToDecimal(3600 * 1E3) }
            };
        }

        public TimeMagnitude(string value)
        {
            // The text is converted from invariant-culture form before parsing; input that does
            // not parse throws.
            if (!FromString(ConvertFromInvariantCulture(value)))
            {
                throw new ArgumentException("Invalid value " + value);
            }
        }

        public TimeMagnitude(decimal? value, TimeUnit unit)
        {
            Value = value;
            Unit = unit;
        }

        public override Array GetUnits()
        {
            return Enum.GetValues(typeof(TimeUnit));
        }

        public override TimeUnit DefaultUnit
        {
            get { return TimeUnit.s; }
        }

        protected override string UnitToString(TimeUnit unit)
        {
            return unit.ToText();
        }

        public override decimal? GetValue(TimeUnit targetUnit)
        {
            // A null value stays null in every unit.
            if (Value == null)
            {
                return null;
            }

            decimal currentValue = (decimal)Value;

            decimal convert = convDict[this.Unit] / convDict[targetUnit];

            return currentValue * convert;
        }

        public override int CompareTo(DecimalMagnitude<TimeUnit> other)
        {
            decimal? thisValue = this.GetValue(TimeUnit.s);
            decimal? thatValue = other.GetValue(TimeUnit.s);

            // Lifted comparisons with a null value are false, so a null on either side compares as
            // equal (0).
            if (thisValue < thatValue)
            {
                return -1;
            }
            else if (thisValue > thatValue)
            {
                return 1;
            }

            return 0;
        }
    }
}
