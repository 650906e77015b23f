/*
 * Holds a distance parameter whose value is a DistanceMagnitude, with optional bounds built from
 * min and max strings. Text written to ValueAsString is parsed into a new magnitude. If parsing
 * fails, the text may still be taken as a special value. Otherwise the magnitude is checked
 * against the bounds in metres, and only then replaces Magnitude and clears SpecialValue. Both
 * getters report a set SpecialValue ahead of the magnitude.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elvadex.Common.Data;

namespace Elvadex.Hardware.Drivers.Parameter.Base
{
  [Serializable]
	[DataContract]
	public class DistanceParameter : DeviceParameter<DistanceMagnitude>
	{
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		protected DistanceParameter() 
		{
			PredefinedValues = null;
		}

		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public DistanceParameter(string name, string value, string min = null, string max = null, params string[] predefinedValues)
			: base(name, value, min != null ? new DistanceMagnitude(min) : null, max != null ? new DistanceMagnitude(max) : null, predefinedValues)
		{
		}

		public DistanceParameter(string name, DistanceMagnitude magnitude, DistanceMagnitude min,
			DistanceMagnitude max) : base(name, magnitude, min, max)
		{
		}
    
		public override string[] PredefinedValues
		{
			get
			{
				return _predefinedValues;
			}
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
				if(SpecialValue != null)
					return SpecialValue.ToString();
				if (Magnitude != null)
					return Magnitude.ValueInDefaultUnitsAsString;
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
        return "";
			}
      set
      {
        // Null or empty text clears both values, after which ValueAsString reads "" and
        // ValueInDefaultUnitsAsString reads null.
        if (string.IsNullOrEmpty(value))
        {
          Magnitude = null;
          SpecialValue = null;
          return;
        }

        decimal valueDecimal = 0;
        // The 0 m value is only the object FromString parses into, and it is kept only when
        // FromString reports success.
        DistanceMagnitude magnitude = new DistanceMagnitude(valueDecimal, DistanceUnit.m);
        if (!magnitude.FromString(value))
        {
          if (TrySetSpecialValue(value))
            return;
          throw new ArgumentException("Invalid distance magnitude " + value);
        }

        if (Min != null && Max != null)
        {
          // The check runs only when both bounds exist and compares all three in metres, so the
          // bounds and the value may be in different units. A value equal to a bound passes, while
          // a value converting to 6 against a maximum converting to 5 throws and leaves the
          // previous value untouched.
          decimal? minValue = Min.GetValue(DistanceUnit.m);
          decimal? maxValue = Max.GetValue(DistanceUnit.m);
	        decimal? valueMagnitude = magnitude.GetValue(DistanceUnit.m);

	        if (valueMagnitude < minValue)
	          throw new ArgumentOutOfRangeException(value + " is out of valid range <" + Min + "; " + Max + ">");
	        if (valueMagnitude > maxValue)
	          throw new ArgumentOutOfRangeException(value + " is out of valid range <" + Min + "; " + Max + ">");
        }

	      Magnitude = magnitude;
        SpecialValue = null;
      }
		}
	}
}
