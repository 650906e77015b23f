/*
 * Holds dual antenna factor data: one series named DAF in MHz (dB by default) and an info list
 * whose Measurement Distance entry can be read back as a distance. Both properties are
 * data-contract members. The series setter rejects a collection that has no DAF series and keeps
 * the old collection in that case. InitDefaults writes the base properties directly, so it skips
 * that check.
 */
using Elvadex.Common.Data;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Elvadex.MeasurementLogic.Data
{
    [Serializable, DataContract]
    public class DAF_FreeSpace : FactorData
    {
        public const string DAF_POSITION_NAME = "DAF";
        public const string TX_MeasurementDistance = "Measurement Distance";

        protected virtual LogUnit Unit
        {
            get { return LogUnit.dB; }
        }

        /// <summary>
        /// The new value is stored first and checked with GetSeries; if the DAF series is missing,
        /// the previous collection is restored before throwing.
        /// </summary>
        [DataMember]
        public override List<FrequencyLogMagnitudeSeries> DataSeriesCollection { get => base.DataSeriesCollection; set { List<FrequencyLogMagnitudeSeries> previous = base.DataSeriesCollection; base.DataSeriesCollection = value; if (GetSeries(DAF_POSITION_NAME) == null) { base.DataSeriesCollection = previous; throw new ArgumentException("Invalid " + this.Name + " data. Check Help for proper format."); } } }
        [DataMember]
        public override KeyValuePairList<string, string> DataInfo { get => base.DataInfo; set => base.DataInfo = value; }

        protected override void InitDefaults()
        {
            List<FrequencyLogMagnitudeSeries> seriesCollection = new List<FrequencyLogMagnitudeSeries>();
            seriesCollection.Add(new FrequencyLogMagnitudeSeries(DAF_POSITION_NAME, FrequencyUnit.MHz, Unit));
            base.DataSeriesCollection = seriesCollection;
            base.DataInfo = CreateDataInfo();
        }

        /// <summary>
        /// Virtual, so subclasses can change the info keys. GetTXDistance needs the
        /// TX_MeasurementDistance key to exist.
        /// </summary>
        protected virtual KeyValuePairList<string, string> CreateDataInfo()
        {
            KeyValuePairList<string, string> dataInfo = new KeyValuePairList<string, string>();
            dataInfo.Add("Title", "Dual Antenna Factor");
            dataInfo.Add("Method", "");
            dataInfo.Add("Site", "");
            dataInfo.Add("Frequency Range", "");
            dataInfo.Add(TX_MeasurementDistance, "");
            return dataInfo;
        }

        /// <summary>
        /// Returns null when the info list has no Measurement Distance pair. A pair that still
        /// holds the default empty value is passed to the DistanceMagnitude constructor unchanged.
        /// </summary>
        public Common.Data.DistanceMagnitude GetTXDistance()
        {
            WritableKeyValuePair<string, string> kvp = DataInfo.GetPair(TX_MeasurementDistance);
            if (kvp != null)
            {
                return new Common.Data.DistanceMagnitude(kvp.Value);
            }
            return null;
        }

    }

}
