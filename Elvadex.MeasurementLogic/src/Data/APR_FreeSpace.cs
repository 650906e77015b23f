/*
 * Holds APR antenna-factor data as frequency/log-magnitude series plus a list of text fields that
 * describe the measurement. InitDefaults seeds one series named "APR" in MHz, using the magnitude
 * unit from Unit, together with a default set of fields from CreateDataInfo. Later assignments to
 * DataSeriesCollection must still contain an "APR" series. GetTXDistance reads the measurement
 * distance back out of the text fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Data
{
    [Serializable]
    [DataContract]
    public class APR_FreeSpace : FactorData
    {
        public const string APR_POSITION_NAME = "APR";
        public const string TX_MeasurementDistance = "Measurement Distance";

        /// <summary>
        /// Virtual so a derived type can set the magnitude unit that InitDefaults gives the default
        /// series.
        /// </summary>
        protected virtual LogUnit Unit => LogUnit.dBOhm;

        [DataMember]
        public override List<FrequencyLogMagnitudeSeries> DataSeriesCollection
        {
            get => base.DataSeriesCollection;
            set
            {
                // The incoming series are applied first and checked; the previous series are
                // restored and an exception is thrown when no series name starts with "APR".
                List<FrequencyLogMagnitudeSeries> previous = base.DataSeriesCollection;
                base.DataSeriesCollection = value;

                if (GetSeriesStartingWith(APR_POSITION_NAME) == null) // If APR Series does not exist.
                {
                    // The collection is put back before throwing, so a rejected assignment leaves
                    // the object unchanged.
                    base.DataSeriesCollection = previous;
                    throw new ArgumentException("Invalid " + Name + " data. Check Help for proper format.");
                }
            }
        }

        [DataMember]
        public override KeyValuePairList<string, string> DataInfo
        {
            get => base.DataInfo;
            set => base.DataInfo = value;
        }

        protected override void InitDefaults()
        {
            List<FrequencyLogMagnitudeSeries> seriesCollection = new List<FrequencyLogMagnitudeSeries>();
            FrequencyLogMagnitudeSeries s = new FrequencyLogMagnitudeSeries(APR_POSITION_NAME, FrequencyUnit.MHz, Unit);
            seriesCollection.Add(s);

            // Assigns through base to bypass the overriding setter and its check.
            base.DataSeriesCollection = seriesCollection;

            base.DataInfo = CreateDataInfo();
        }

        /// <summary>
        /// Virtual so a derived type can supply its own default fields; keys are added in the order
        /// shown.
        /// </summary>
        protected virtual KeyValuePairList<string, string> CreateDataInfo()
        {
            KeyValuePairList<string, string> dataInfo = new KeyValuePairList<string, string>();
            dataInfo.Add("Title", "APR Antenna Factor");
            dataInfo.Add("Method", "");
            dataInfo.Add("Site", "");
            dataInfo.Add("Frequency Range", "");
            // Empty by default; GetTXDistance passes this value to DistanceMagnitude as is, even
            // while it is still empty.
            dataInfo.Add(TX_MeasurementDistance, "");

            return dataInfo;
        }


        public DistanceMagnitude GetTXDistance()
        {
            WritableKeyValuePair<string, string> distanceParameter = DataInfo.GetPair(TX_MeasurementDistance);

            // Null comes back only when DataInfo has no pair with this key, for example after
            // DataInfo was replaced by a list without it.
            if (distanceParameter != null)
                return new DistanceMagnitude(distanceParameter.Value);

            return null;
        }
    }
}
