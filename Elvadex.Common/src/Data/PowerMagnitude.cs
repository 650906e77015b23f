/*
 * Holds a power as a decimal value in a PowerUnit, converting between units by a per-unit scale
 * and to dBm through UnitConversions. Comparison requires both values to be in the same unit.
 */
namespace Elvadex.Common.Data
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    public class PowerMagnitude : DecimalMagnitude<PowerUnit>
	{
        public static readonly decimal MAX = 1e7M;

		public PowerMagnitude(string value)
			: base()
		{
			if (!FromString(ConvertFromInvariantCulture(value)))
			{
				throw new ArgumentException("Invalid value " + value);
			}
		}

		public PowerMagnitude(decimal? value, PowerUnit unit)
		{
			this.Value = value;
			this.Unit = unit;
		}

		public override Array GetUnits()
		{
			return Enum.GetValues(typeof(PowerUnit));
		}

		public override PowerUnit DefaultUnit
		{
			get { return PowerUnit.W; }
		}

		protected override string UnitToString(PowerUnit unit)
		{
			return unit.ToText();
		}

		public override int CompareTo(DecimalMagnitude<PowerUnit> other)
		{
			if (this.Unit != other.Unit)
			{
				throw new ArgumentException("Other instance has to have the same unit as this one.");
			}

			if (this.Value < other.Value)
			{
				return -1;
			}
			else if (this.Value > other.Value)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}

		public override decimal? GetValue(PowerUnit targetUnit)
		{
			decimal mantissa = Scale(this.Unit);
			decimal targetMan = Scale(targetUnit);
			decimal? result = Value * mantissa;
			decimal divisor = targetMan;
			return result / divisor;
		}

		/// <summary>
		/// µW is given the scale 0.001 explicitly, and every other unit uses its enum member's
		/// numeric value as its size.
		/// </summary>
		private static decimal Scale(PowerUnit unit)
		{
			return unit == PowerUnit.uW ? 0.001m : (decimal)unit;
		}

		/// <summary>
		/// Converts to watts first, so 1 W gives 10·log10(1/0.001) = 30 dBm; a value of 0 W gives
		/// 0, and a null Value throws InvalidOperationException.
		/// </summary>
		public double TodBm()
		{
			return UnitConversions.WattTodBm((double)GetValue(PowerUnit.W).Value);
		}

		public PowerMagnitude GetCopy()
		{
			return new PowerMagnitude(this.Value, this.Unit);
		}
	}
}
