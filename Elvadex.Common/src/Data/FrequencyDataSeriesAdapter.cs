/*
 * Base for X/Y series whose X axis is frequency. It keeps a FrequencyUnit enum in step with the
 * text XUnit of XYDataSeries and reads X values back as FrequencyMagnitude or as converted
 * decimals. Items are added by converting both of their magnitudes into the series' current X and
 * Y unit text.
 */
namespace Elvadex.Common.Data
{
    using System;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;

    [Serializable]
    [DataContract]
	public abstract class FrequencyDataSeriesAdapter<T> : XYDataSeries, IFrequencyDataSeries where T : IMagnitude
    {
        [DataMember]
		private FrequencyUnit _frequencyUnit;

        public FrequencyDataSeriesAdapter(string name)
            : base(name)
		{
			this.FrequencyUnit = FrequencyUnit.MHz;
            this.XLabel = "f";
        }

		public override string XUnit 
		{
			set
			{
				this.FrequencyUnit = value.ToEnumValue<FrequencyUnit>();
			}
		}

		public FrequencyUnit FrequencyUnit
		{
			get
			{
				return _frequencyUnit;
			}
			// Setting the unit only relabels the axis; stored X values are not converted, unlike
			// the amplitude setter in the field strength series.
			set
			{
				_frequencyUnit = value;
				base.XUnit = _frequencyUnit.ToText();
			}
		}

		public decimal GetFrequency(int i, FrequencyUnit unit)
		{
			if (unit == this.FrequencyUnit)
			{
				return GetX(i);
			}
			else
			{
				return new FrequencyMagnitude(GetX(i), this.FrequencyUnit).GetValue(unit).Value;
			}
		}

		public FrequencyMagnitude GetFrequencyMagnitude(int i)
		{
			return new FrequencyMagnitude(GetX(i), this.FrequencyUnit);
		}

		public void Add(FrequencyDataItemAdapter<T> item)
		{
			// The trailing .Value throws if either conversion yields null.
			Add(item.Magnitude1.GetValueInUnit(XUnit).Value, item.Magnitude2.GetValueInUnit(YUnit).Value);
		}

		public decimal MinFrequencyValue
		{
			get
			{
				// Reads the first X, so it is the lowest frequency only while points are kept in
				// ascending order; MaxFrequencyValue likewise reads the last.
				if (Count == 0)
				{
					throw new ArgumentOutOfRangeException("Series is empty");
				}
				return GetX(0);
			}
		}

		public decimal MaxFrequencyValue
		{
			get
			{
				if (Count == 0)
				{
					throw new ArgumentOutOfRangeException("Series is empty");
				}
				return GetX(Count - 1);
			}
		}

		public FrequencyMagnitude MinFrequency
		{
			get
			{
				return new FrequencyMagnitude(MinFrequencyValue, this.FrequencyUnit);
			}
		}

		public FrequencyMagnitude MaxFrequency
		{
			get
			{
				return new FrequencyMagnitude(MaxFrequencyValue, this.FrequencyUnit);
			}
		}
    }
}
