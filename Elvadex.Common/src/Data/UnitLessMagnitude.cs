/*
 * Holds a dimensionless decimal value: the unit is ignored in conversion, printed as an empty
 * string, and comparison uses the plain value.
 */
namespace Elvadex.Common.Data
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
	public class UnitLessMagnitude : DecimalMagnitude<NoUnit>
	{
		public UnitLessMagnitude(string value)
			: base()
		{
			if (!FromString(ConvertFromInvariantCulture(value)))
			{
				throw new ArgumentException("Invalid value " + value);
			}
		}

		public UnitLessMagnitude(decimal value)
		{
			this.Value = value;
		}

		public override NoUnit DefaultUnit
		{
			get { return NoUnit.None; }
		}

		public override Array GetUnits()
		{
			return Enum.GetValues(typeof(NoUnit));
		}

		protected override string UnitToString(NoUnit unit)
		{
			return "";
		}

		public override decimal? GetValue(NoUnit targetUnit)
		{
			return Value;
		}

		public override int CompareTo(DecimalMagnitude<NoUnit> other)
		{
			// With the lifted operators, a null Value compares false both ways, so in this
			// ordering null equals anything.
			if (Value < other.Value)
			{
				return -1;
			}
			if (Value > other.Value)
			{
				return 1;
			}
			return 0;
		}

		public override decimal? GetValueInUnit(string unit)
		{
			// Only null, empty or "1" are accepted as units, which matches the Y unit set by
			// FrequencyUnitLessSeries; any other unit throws.
			if (!String.IsNullOrEmpty(unit) && unit != "1")
			{
				throw new ArgumentException("Unable to convert unit less magnitude to " + unit);
			}
			return Value;
		}
	}
}
