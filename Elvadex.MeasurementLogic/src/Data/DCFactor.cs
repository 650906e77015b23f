/*
 * Holds DC factor data as three frequency series, Fwd, Thru and Rev. By default each is a flat
 * value over 0 to 1000000 in the amplitudeUnit field, and the info list records the coupler's max
 * power. Assigning the series collection checks that Fwd and Thru exist in that unit; Rev is not
 * checked. InitDefaults writes the base collection directly, so it skips the check.
 */
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Parameters;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Data
{
    [Serializable, DataContract]
    public class DCFactor : FactorData
    {
        public const string FWD_NAME = "Fwd"; //DC Factor series name
        public const string THRU_NAME = "Thru"; //Cal Receiver series name
        public const string REV_NAME = "Rev";

        /// <summary>
        /// The one unit used both by the default series and by CheckDataValidity, so the defaults
        /// and any accepted data share a unit.
        /// </summary>
        private LogUnit amplitudeUnit;

        protected override void InitDefaults()
        {
            List<FrequencyLogMagnitudeSeries> seriesCollection = new List<FrequencyLogMagnitudeSeries>();
            seriesCollection.Add(new FrequencyLogMagnitudeSeries(FWD_NAME, 0, 1000000, new LogMagnitude(20, amplitudeUnit)));
            seriesCollection.Add(new FrequencyLogMagnitudeSeries(THRU_NAME, 0, 1000000, new LogMagnitude(0, amplitudeUnit)));
            seriesCollection.Add(new FrequencyLogMagnitudeSeries(REV_NAME, 0, 1000000, new LogMagnitude(20, amplitudeUnit)));
            base.DataSeriesCollection = seriesCollection;

            KeyValuePairList<string, string> _dataInfo = new KeyValuePairList<string, string>();
            _dataInfo.Add("Title", "DC Factor data");
            if (Device == null)
            {
                // A missing device is replaced by a coupler before its max power is read. The cast
                // below throws if Device holds any other type.
                Device = new Coupler("Attenuation");
            }
            if (Device != null)
            {
                _dataInfo.Add("Max Power", ((Coupler)Device).MaxPower.ValueAsString);
            }
            DataInfo = _dataInfo;
        }

        [DataMember]
        public override System.Collections.Generic.List<FrequencyLogMagnitudeSeries> DataSeriesCollection
        {
            get
            {
                return base.DataSeriesCollection;
            }

            set
            {
                // Only Fwd and Thru are required here. A collection without Rev is accepted, and
                // GetRevSeries then returns whatever GetSeries gives for a missing name.
                if (!CheckDataValidity(value, new[] { FWD_NAME, THRU_NAME }))
                {
                    throw new ArgumentException("Invalid " + this.Name + " data. See help for correct format.");
                }
                base.DataSeriesCollection = value;
            }
        }

        public FrequencyLogMagnitudeSeries GetFwdSeries()
        {
            return GetSeries(FWD_NAME);
        }

        public FrequencyLogMagnitudeSeries GetThruSeries()
        {
            return GetSeries(THRU_NAME);
        }

        public FrequencyLogMagnitudeSeries GetRevSeries()
        {
            return GetSeries(REV_NAME);
        }

        /// <summary>
        /// Counts the names whose series exists in the expected unit and passes only if every name
        /// was counted. For example, Fwd in the right unit with Thru missing gives 1 of 2, so the
        /// check fails.
        /// </summary>
        private bool CheckDataValidity(System.Collections.Generic.List<FrequencyLogMagnitudeSeries> dataSeriesCollection, string[] seriesNames)
        {
            int passed = 0;
            foreach (string seriesName in seriesNames)
            {
                FrequencyLogMagnitudeSeries series = GetSeries(dataSeriesCollection, seriesName);
                if (series != null && series.AmplitudeUnit == amplitudeUnit)
                {
                    passed++;
                }
            }
            return (passed == seriesNames.Length);
        }
    }
}
