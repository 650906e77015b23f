/*
 * Holds an angle as a decimal value with an AngleUnit. Units are converted by using each enum
 * member's numeric value as that unit's size, and angles are compared after both are converted to
 * degrees.
 */
namespace Elvadex.Common.Data
{
	using System;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;

	[Serializable]
	[DataContract]
	public class AngleMagnitude : DecimalMagnitude<AngleUnit>
	{
		[DataMember]
		public DateTime Timestamp { get; set; }

		public static readonly decimal MIN = 0;
		public static readonly decimal MAX = 1000000;

		public AngleMagnitude(string value)
		{
			// The text is first converted from invariant-culture form before FromString parses it,
			// and a failed parse throws instead of leaving a half-set instance.
			if (!FromString(ConvertFromInvariantCulture(value)))
			{
				throw new ArgumentException("Invalid value " + value);
			}
		}

		public AngleMagnitude(decimal value)
			: this(value, AngleUnit.Degree)
		{
		}

		public AngleMagnitude(decimal value, AngleUnit unit)
		{
			Value = value;
			Unit = unit;
		}

		public override AngleUnit DefaultUnit
		{
			get { return AngleUnit.Degree; }
		}

		public AngleMagnitude(AngleMagnitude o)
			: base()
		{
			this.Value = o.Value;
			this.Unit = o.Unit;
		}

		public override Array GetUnits()
		{
			return Enum.GetValues(typeof(AngleUnit));
		}

		public override decimal? GetValue(AngleUnit targetUnit)
		{
			// A target unit whose numeric value is zero is divided by as 1, so the result is then
			// Value times the source unit's number.
			decimal dividor = ((decimal)targetUnit == 0) ? 1 : (decimal)targetUnit;
			return Value * ((decimal)Unit / dividor);
		}

		protected override string UnitToString(AngleUnit unit)
		{
			return unit.ToText();
		}

		public override int CompareTo(DecimalMagnitude<AngleUnit> other)
		{
			decimal? val = GetValue(AngleUnit.Degree);
			decimal? otherVal = other.GetValue(AngleUnit.Degree);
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

		public AngleMagnitude GetCopy()
		{
			return new AngleMagnitude(this);
		}

		public string ValueAsString
		{
			get { return ToString(); }
			set
			{
				// Unlike the string constructor, this setter hands the text to FromString without
				// the invariant-culture conversion.
				if (!FromString(value))
				{
					throw new ArgumentException("Invalid value");
				}
			}
		}
	}
}
