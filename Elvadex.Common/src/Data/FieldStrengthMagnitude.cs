/*
 * Represents a field strength in a FieldStrengthUnit, optionally with an imaginary part and a
 * field type tag, and hands unit conversion to FieldStrengthUnitConversion. Comparison works only
 * between values that are already in the same unit.
 */
namespace Elvadex.Common.Data
{
    using System;
    using System.Runtime.Serialization;
    using System.Text;

    [Serializable]
    [DataContract]
	public class FieldStrengthMagnitude : DecimalMagnitude<FieldStrengthUnit>
	{
		[DataMember]
		private FType _fType;

		/// <summary>
		/// Imaginary part of a complex value; it stays zero unless the three-argument constructor
		/// or the ValueIm setter sets it.
		/// </summary>
		[DataMember]
		private decimal _valueIm;

		public FieldStrengthMagnitude(string value)
			: base()
		{
			if (!FromString(ConvertFromInvariantCulture(value)))
			{
				throw new ArgumentException("Invalid value " + value);
			}
		}

		/// <summary>
		/// Copies only the value and unit, so ValueIm and the field type keep their defaults;
		/// GetCopy also copies ValueIm, but not the field type.
		/// </summary>
		public FieldStrengthMagnitude(FieldStrengthMagnitude amp)
			: this(amp.Value, amp.Unit)
		{
		}

		public FieldStrengthMagnitude(decimal? value, FieldStrengthUnit unit)
		{
			this.Value = value;
			this.Unit = unit;
		}

		public FieldStrengthMagnitude(decimal? value, decimal valueIm, FieldStrengthUnit unit) 
			: this(value, unit)
		{
			this._valueIm = valueIm;
		}

		public enum FType
		{
			Electric,
			Magnetic,
			FluxDensity,
			NA,
			PowerDensity
		}

		public decimal ValueIm
		{
			get { return _valueIm; }
			set { _valueIm = value; }
		}

		public FType FieldStrengthFType
		{
			get { return _fType; }
			set { _fType = value; }
		}

		public override FieldStrengthUnit DefaultUnit
		{
			get { return FieldStrengthUnit.Vperm; }
		}

		public override Array GetUnits()
		{
			return Enum.GetValues(typeof(FieldStrengthUnit));
		}

		public override int CompareTo(DecimalMagnitude<FieldStrengthUnit> other)
		{
            // No conversion is attempted here, so callers must bring both values to one unit first
            // or catch the ArgumentException.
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

		/// <summary>
		/// Only the real Value is converted; ValueIm takes no part, and conversion to or from the
		/// percent unit throws.
		/// </summary>
		public override decimal? GetValue(FieldStrengthUnit targetUnit)
		{
			return FieldStrengthUnitConversion.Convert(this, targetUnit);
		}

		public decimal? GetValueICNIRP(FrequencyMagnitude frequency)
		{
			throw new InvalidOperationException("Not implemented yet");
		}

		public FieldStrengthMagnitude GetCopy()
		{
			return new FieldStrengthMagnitude(Value, ValueIm, Unit);
		}

		protected override string UnitToString(FieldStrengthUnit unit)
		{
			return unit.ToText();
		}
	}
}
