/*
 * A frequency series whose Y values are field strengths in a single FieldStrengthUnit. Changing
 * AmplitudeUnit rewrites every stored Y value into the new unit, while GetConverted builds a new
 * series in other units and leaves this one unchanged. The factory methods build flat two-point
 * series spanning 0 to 100000 MHz.
 */
namespace Elvadex.Common.Data
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [Serializable]
    [DataContract]
	public class FrequencyFieldStrengthDataSeries : FrequencyDataSeriesAdapter<FieldStrengthMagnitude>
	{
		[DataMember]
		private FieldStrengthUnit _amplitudeUnit;
    
		public FrequencyFieldStrengthDataSeries()
			: this(null)
		{ 
		}

		public FrequencyFieldStrengthDataSeries(string name)
			: this(name, FrequencyUnit.MHz, FieldStrengthUnit.Vperm)
		{
		}

		public FrequencyFieldStrengthDataSeries(FrequencyUnit frequencyUnit, FieldStrengthUnit amplitudeUnit)
			: this(null, frequencyUnit, amplitudeUnit)
		{
		}

		public FrequencyFieldStrengthDataSeries(string name, FrequencyUnit frequencyUnit, FieldStrengthUnit amplitudeUnit)
			: base(name)
		{
			this.FrequencyUnit = frequencyUnit;
			this.AmplitudeUnit = amplitudeUnit;
			this.XLabel = "f";
			this.YLabel = "Field Strength";
		}

		/// <summary>
		/// Builds a flat line: both end points get their own copy of amp, with frequencies in MHz
		/// and amplitudes in amp's unit.
		/// </summary>
		public FrequencyFieldStrengthDataSeries(string name, decimal minFrequencyMhz, decimal maxFrequencyMhz, FieldStrengthMagnitude amp)
			:this(name, FrequencyUnit.MHz, amp.Unit)
		{
			Add(new FrequencyFieldStrengthItem(new FrequencyMagnitude(minFrequencyMhz, FrequencyUnit.MHz), new FieldStrengthMagnitude(amp)));
			Add(new FrequencyFieldStrengthItem(new FrequencyMagnitude(maxFrequencyMhz, FrequencyUnit.MHz), new FieldStrengthMagnitude(amp)));
        }

		public override string YUnit
		{
			set { this.AmplitudeUnit = value.ToEnumValue<FieldStrengthUnit>(); }
		}

		public FieldStrengthUnit AmplitudeUnit
		{
			get { return _amplitudeUnit; }
			set 
			{
				if (_amplitudeUnit == value)
				{
					return;
				}
				// Each stored Y is wrapped in a magnitude in the old unit and converted, so the
				// series keeps its physical values; for example, 1 A/m becomes about 376.73 V/m.
				// The old unit must still be in _amplitudeUnit during the loop, which is why the
				// new one is assigned only afterwards.
				if (_amplitudeUnit != value)
				{
					for (int i = 0; i < YValues.Count; i++)
					{
						YValues[i] = new FieldStrengthMagnitude(YValues[i], this._amplitudeUnit).GetValue(value).Value;
					}
				}
				_amplitudeUnit = value; 
				base.YUnit = _amplitudeUnit.ToText();
			}
		}

		/// <summary>
		/// The amplitude is fixed at 10000 V/m over the whole span, while CreateMinSeries uses 0
		/// V/m.
		/// </summary>
		public static FrequencyFieldStrengthDataSeries CreateMaxSeries(string name)
		{
			return new FrequencyFieldStrengthDataSeries(name, 0, 100000, new FieldStrengthMagnitude(10000, FieldStrengthUnit.Vperm));
		}

		public static FrequencyFieldStrengthDataSeries CreateMinSeries(string name)
		{
			return new FrequencyFieldStrengthDataSeries(name, 0, 100000, new FieldStrengthMagnitude(0, FieldStrengthUnit.Vperm));
		}

		public FrequencyFieldStrengthDataSeries GetConverted(FrequencyUnit frequencyUnit, FieldStrengthUnit amplitudeUnit)
		{
			// The object initializer runs after the constructor chain has set MHz and V/m on an
			// empty series, so setting the units here converts nothing.
			FrequencyFieldStrengthDataSeries result = new FrequencyFieldStrengthDataSeries(this.Name)
			{
				FrequencyUnit = frequencyUnit,
				AmplitudeUnit = amplitudeUnit
			};

			for (int i = 0; i < Count; i++)
			{
				result.Add(GetFrequency(i, frequencyUnit), GetAmplitude(i, amplitudeUnit));
			}
			return result;
		}

		public FrequencyFieldStrengthDataSeries GetConverted(FrequencyUnit frequencyUnit)
		{
			FrequencyFieldStrengthDataSeries result = new FrequencyFieldStrengthDataSeries(this.Name)
			{
				FrequencyUnit = frequencyUnit,
				AmplitudeUnit = this.AmplitudeUnit
			};

			for (int i = 0; i < Count; i++)
			{
				// Y values are copied as they are, because the amplitude unit stays the same.
				result.Add(GetFrequency(i, frequencyUnit), GetY(i));
			}
			return result;
		}

		public FieldStrengthMagnitude GetAmplitudeMagnitude(int i)
		{
			return new FieldStrengthMagnitude(GetY(i), AmplitudeUnit);
		}

		public decimal GetAmplitude(int i, FieldStrengthUnit unit)
		{
			if (unit == AmplitudeUnit)
			{
				return GetY(i);
			}
			else
			{
				return new FieldStrengthMagnitude(GetY(i), AmplitudeUnit).GetValue(unit).Value;
			}
		}

		public FieldStrengthMagnitude GetMinAmplitude()
		{
			// On an empty series this returns Decimal.MaxValue in the current unit, and
			// GetMaxAmplitude likewise returns Decimal.MinValue.
			decimal min = Decimal.MaxValue;
			for (int i = 0; i < Count; i++)
			{
				min = Math.Min(GetY(i), min);
			}
			return new FieldStrengthMagnitude(min, AmplitudeUnit);
		}

		public FieldStrengthMagnitude GetMaxAmplitude()
		{
			decimal max = Decimal.MinValue;
			for (int i = 0; i < Count; i++)
			{
				max = Math.Max(GetY(i), max);
			}
			return new FieldStrengthMagnitude(max, AmplitudeUnit);
		}
	}
}
