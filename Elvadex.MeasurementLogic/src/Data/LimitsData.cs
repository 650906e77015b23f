/*
 * Holds limit curves as factor data whose series collection must contain series named Min and Max.
 * The collection setter checks this on every assignment, including assignment through the
 * DataMember. The default initializer builds an empty Min/Max pair in MHz and dB with a blank
 * Title entry, and YUnit reads or sets one amplitude unit for the series.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elvadex.Hardware;
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Data
{
    /// <summary>
    /// This class holds limits data used to evaluate output of the measurement.
    /// Limits data contains 2 series - max and min.
    /// </summary>
    [Serializable]
    [DataContract]
    public class LimitsData : FactorData
    {
        [DataMember]
        public override List<FrequencyLogMagnitudeSeries> DataSeriesCollection
        {
            get
            {
                return base.DataSeriesCollection;
            }
            // The new list is installed before the check so that the GetSeries lookups run against
            // it; if Min or Max is missing, the previous list is put back, so the object is
            // unchanged when the ArgumentException propagates.
            set
            {
                List<FrequencyLogMagnitudeSeries> prev = base.DataSeriesCollection;
                base.DataSeriesCollection = value;
                
                FrequencyLogMagnitudeSeries min = GetSeries("Min");
                FrequencyLogMagnitudeSeries max = GetSeries("Max");
                if (min == null || max == null)
                {
                    base.DataSeriesCollection = prev;
                    throw new ArgumentException("Min or Max series doesn't exist in the limit.");
                }
            }
        }

        protected override void InitDefaults()
        {
            DefaultSeriesIndex = 0;

            List<FrequencyLogMagnitudeSeries> list = new List<FrequencyLogMagnitudeSeries>();
            list.Add(new FrequencyLogMagnitudeSeries("Min", FrequencyUnit.MHz, LogUnit.dB));
            list.Add(new FrequencyLogMagnitudeSeries("Max", FrequencyUnit.MHz, LogUnit.dB));
            // Goes through the validating setter, which passes because both required series are
            // present.
            DataSeriesCollection = list;

            KeyValuePairList<string, string> kvList = new KeyValuePairList<string, string>();
            kvList.Add("Title", "");
            DataInfo = kvList;
        }

        public LogUnit YUnit
        {
            // Reads only the first series; since the setter writes every series, all series report
            // the same unit after a set.
            get { return DataSeriesCollection[0].AmplitudeUnit; }
            set { foreach (FrequencyLogMagnitudeSeries series in DataSeriesCollection) series.AmplitudeUnit = value; }
        }
    }
}
