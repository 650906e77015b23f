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
        /// Derived classes override this to set the magnitude unit of the default APR series.
        /// </summary>
        protected virtual LogUnit Unit => LogUnit.dBOhm;

        [DataMember]
        public override List<FrequencyLogMagnitudeSeries> DataSeriesCollection
        {
            get => base.DataSeriesCollection;
            set
            {
                // This check looks at the series already held, not at the incoming value, and
                // throws when no series name starts with "APR".
                if (GetSeriesStartingWith(APR_POSITION_NAME) == null) // If APR Series does not exist.
                    throw new ArgumentException("Invalid " + Name + " data. Check Help for proper format.");

                base.DataSeriesCollection = value;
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

            // Assigns through base to bypass the overriding setter, whose check would run before
            // any series exists.
            base.DataSeriesCollection = seriesCollection;

            base.DataInfo = CreateDataInfo();
        }

        protected virtual KeyValuePairList<string, string> CreateDataInfo()
        {
            KeyValuePairList<string, string> dataInfo = new KeyValuePairList<string, string>();
            // The measurement distance entry starts empty and is filled in later through DataInfo.
            dataInfo.Add("Title", "APR Antenna Factor");
            dataInfo.Add("Method", "");
            dataInfo.Add("Site", "");
            dataInfo.Add("Frequency Range", "");
            dataInfo.Add(TX_MeasurementDistance, "");

            return dataInfo;
        }


        /// <summary>
        /// Returns null when the distance entry is absent; an empty entry is still passed to
        /// DistanceMagnitude.
        /// </summary>
        public DistanceMagnitude GetTXDistance()
        {
            WritableKeyValuePair<string, string> distanceParameter = DataInfo.GetPair(TX_MeasurementDistance);

            if (distanceParameter != null)
                return new DistanceMagnitude(distanceParameter.Value);

            return null;
        }
    }
}
