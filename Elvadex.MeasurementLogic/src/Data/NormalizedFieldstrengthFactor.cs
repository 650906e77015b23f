/*
 * Holds normalized field strength factor data on top of FactorData as three frequency series named
 * normX, normY and normZ, all in dBuAperm log units. Any collection assigned through the
 * overridden DataSeriesCollection setter is checked first, and the setter throws ArgumentException
 * when the check fails. The three getters then look up their series by name through the base
 * GetSeries. The class is marked Obsolete, and NormalizedFieldstrengthFactorGeneric uses the same
 * series names.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.MeasurementLogic.Parameters;
using System;
using System.Collections.Generic;

namespace Elvadex.MeasurementLogic.Data
{
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [Obsolete]
    public class NormalizedFieldstrengthFactor : FactorData
    {
        /// <summary>
        /// These three names are the keys used by the getters and by the validity check; a
        /// collection must contain each of them, and any other series in it is not examined.
        /// </summary>
        public const string NORMX_NAME = "normX";
        public const string NORMY_NAME = "normY";
        public const string NORMZ_NAME = "normZ";

        private void InitDefaults()
        {
            List<FrequencyLogMagnitudeSeries> dataSeriesCollection = new List<FrequencyLogMagnitudeSeries>();
            KeyValuePairList<string, string> dataInfo = new KeyValuePairList<string, string>();
            dataInfo.Add("Title", "Normalized Fieldstrength Factor Data");
            dataSeriesCollection.Add(new FrequencyLogMagnitudeSeries(NORMX_NAME, 0, 1000000, new LogMagnitude(0m, LogUnit.dBuAperm)));
            dataSeriesCollection.Add(new FrequencyLogMagnitudeSeries(NORMY_NAME, 0, 1000000, new LogMagnitude(0m, LogUnit.dBuAperm)));
            dataSeriesCollection.Add(new FrequencyLogMagnitudeSeries(NORMZ_NAME, 0, 1000000, new LogMagnitude(0m, LogUnit.dBuAperm)));
            DataInfo = dataInfo;
            base.DataSeriesCollection = dataSeriesCollection;
        }

        [System.Runtime.Serialization.DataMember()]
        public override List<FrequencyLogMagnitudeSeries> DataSeriesCollection
        {
            get { return base.DataSeriesCollection; }
            set
            {
                // The check runs before the base assignment, so a rejected collection throws and
                // the previously stored series stay in place.
                if (!CheckDataValidity(value, new string[] { NORMX_NAME, NORMY_NAME, NORMZ_NAME }))
                    throw new ArgumentException("Invalid " + Name + " data. See help for correct format.");

                base.DataSeriesCollection = value;
            }
        }

        public FrequencyLogMagnitudeSeries GetNormXSeries()
        {
            return GetSeries(NORMX_NAME);
        }
        public FrequencyLogMagnitudeSeries GetNormYSeries()
        {
            return GetSeries(NORMY_NAME);
        }
        public FrequencyLogMagnitudeSeries GetNormZSeries()
        {
            return GetSeries(NORMZ_NAME);
        }

        /// <summary>
        /// Counts the required names whose series exists and uses dBuAperm, and returns true only
        /// when every name passes. E.g. normX and normY in dBuAperm with normZ absent gives a count
        /// of 2 against a length of 3, so the result is false.
        /// </summary>
        private bool CheckDataValidity(List<FrequencyLogMagnitudeSeries> dataSeriesCollection, string[] seriesNames)
        {
            int cntDataOK = 0;
            foreach (string seriesName in seriesNames)
            {
                // A missing series only lowers the count here and does not throw, so every failure
                // reaches the caller as the setter's single generic error message.
                FrequencyLogMagnitudeSeries series = GetSeries(dataSeriesCollection, seriesName);
                if (series != null)
                    if (series.AmplitudeUnit == LogUnit.dBuAperm)
                        cntDataOK += 1;
            }
            return cntDataOK == seriesNames.Length;
        }
    }
}
