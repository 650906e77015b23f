/*
 * A distance whose unit enum values serve as scale factors, with micrometre mapped to 0.001.
 * Values convert by the ratio of the two scales, default to centimetres and compare in
 * millimetres. The text constructor parses through ConvertFromInvariantCulture and FromString and
 * throws ArgumentException on failure.
 */
using Elvadex.Common.IO;
using System;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{

    [Serializable]
    [DataContract()]
    public class DistanceMagnitude : DecimalMagnitude<DistanceUnit>
    {
        public DistanceMagnitude(string value)
        {

            if (!FromString(ConvertFromInvariantCulture(value)))
            {
                throw new System.ArgumentException("Invalid value " + value);
            }
        }
        
        public DistanceMagnitude(decimal? value, DistanceUnit unit)
        {
            this.Value = value;
            this.Unit = unit;
        }

        public DistanceMagnitude(DistanceMagnitude mag)
        {
            this.Value = mag.Value;
            this.Unit = mag.Unit;
        }

        public override DistanceUnit DefaultUnit
        {
            get { return DistanceUnit.cm; }
        }

        public override Array GetUnits()
        {
            return Enum.GetValues(typeof(DistanceUnit));
        }

        protected override string UnitToString(DistanceUnit unit)
        {
            return unit.ToText();
        }

        public override decimal? GetValue(DistanceUnit targetUnit)
        {
            decimal unit = Scale(Unit);
            decimal targetU = Scale(targetUnit);

            // Value times the source scale over the target scale: 3 in a unit of scale 10 into a
            // unit of scale 1 gives 30. A null Value stays null.
            decimal? mult = (Value * unit);
            decimal dec = targetU;
            return mult / dec;
        }

        private static decimal Scale(DistanceUnit unit)
        {
            return unit == DistanceUnit.micrometer ? 0.001m : (decimal)unit;
        }

        public override int CompareTo(DecimalMagnitude<DistanceUnit> other)
        {
            // Both sides are converted to millimetres first, so mixed units compare correctly; a
            // null value makes the result 0.
            decimal? ms1 = GetValue(DistanceUnit.mm);
            decimal? ms2 = other.GetValue(DistanceUnit.mm);

            if (ms1 < ms2)
            {
                return -1;
            }
            else
            {
                return (ms1 > ms2) ? 1 : 0;
            }
        }
    }
}
