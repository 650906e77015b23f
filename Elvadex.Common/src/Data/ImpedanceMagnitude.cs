/*
 * Holds an impedance as a decimal value in an ImpedanceUnit, converting between units by the enum
 * members' numeric values and comparing values after converting both to ohms.
 */
namespace Elvadex.Common.Data
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
	public class ImpedanceMagnitude : DecimalMagnitude<ImpedanceUnit>
	{
		public ImpedanceMagnitude(string value)
			: base()
		{
			if (!FromString(ConvertFromInvariantCulture(value)))
			{
				throw new ArgumentException("Invalid value " + value);
			}
		}

		public ImpedanceMagnitude(decimal? value, ImpedanceUnit unit)
		{
			this.Value = value;
			this.Unit = unit;
		}

		public override ImpedanceUnit DefaultUnit
		{
			get { return ImpedanceUnit.Ohm; }
		}

		public override Array GetUnits()
		{
			return Enum.GetValues(typeof(ImpedanceUnit));
		}

		protected override string UnitToString(ImpedanceUnit unit)
		{
			return unit.ToText();
		}

		/// <summary>
		/// The value is multiplied by the source unit's number and divided by the target's, and a
		/// null Value stays null.
		/// </summary>
		public override decimal? GetValue(ImpedanceUnit targetUnit)
		{
			decimal mantissa = (decimal)this.Unit;
			decimal targetMan = (decimal)targetUnit;
			decimal? result = this.Value * mantissa;
			decimal divisor = targetMan;
			return result / divisor;
		}

		public override int CompareTo(DecimalMagnitude<ImpedanceUnit> other)
		{
			// Unlike PowerMagnitude, values in different units can be compared, because both are
			// converted to ohms first.
			decimal? val = GetValue(ImpedanceUnit.Ohm);
			decimal? otherVal = other.GetValue(ImpedanceUnit.Ohm);
			if (val < otherVal)
			{
				return -1;
			}
			else if (val > otherVal)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Rounds to four decimal places for display; Value.Value throws InvalidOperationException
		/// when Value is null.
		/// </summary>
		public override string ToString()
		{
			return Math.Round(this.Value.Value, 4).ToString() + " " + this.UnitString;
		}
	}
}
