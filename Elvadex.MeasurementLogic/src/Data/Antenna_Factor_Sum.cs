/*
 * Sets default factor data: one series named by FactorData.AF in MHz, using the unit from Unit,
 * plus an info list holding an empty Title.
 */
using Elvadex.Common.Data;
using System.Collections.Generic;

namespace Elvadex.MeasurementLogic.Data
{
    public class Antenna_Factor_Sum : FactorData
    {
        /// <summary>
        /// Virtual, so subclasses can give the default series another log unit.
        /// </summary>
        protected virtual LogUnit Unit
        {
            get { return LogUnit.dBm; }
        }

        protected override void InitDefaults()
        {
            List<FrequencyLogMagnitudeSeries> seriesCollection = new List<FrequencyLogMagnitudeSeries>();
            seriesCollection.Add(new FrequencyLogMagnitudeSeries(FactorData.AF, FrequencyUnit.MHz, Unit));
            base.DataSeriesCollection = seriesCollection;

            KeyValuePairList<string, string> dataInfo = new KeyValuePairList<string, string>();
            dataInfo.Add("Title", "");
            DataInfo = dataInfo;
        }
    }
}
