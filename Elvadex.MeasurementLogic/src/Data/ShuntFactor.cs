/*
 * Defines two forms of a shunt calibration factor, each built around one series named "R".
 * ShuntFactor stores frequency and log-magnitude series, fills its defaults in InitDefaults, and
 * validates every assigned collection by the R series' amplitude unit. ShuntFactorGeneric stores
 * XY series, builds its default in the constructor, and checks units only when data is parsed from
 * text.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.MeasurementLogic.Parameters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Data
{
    [Serializable]
    [DataContract]
    public class ShuntFactor : FactorData
    {
        /// <summary>
        /// Both the setter validation and GetRSeries find the series by this name.
        /// </summary>
        public const string RSERIES_NAME = "R";

        /// <summary>
        /// CheckDataValidity requires the R series' AmplitudeUnit to equal this field.
        /// </summary>
        private LogUnit _amplitudeUnit;

        protected override void InitDefaults()
        {
            Name = "Shunt Factor";
            HowToImportTextKey = "How_import_Shunt_factor_file";

            FrequencyLogMagnitudeSeries series;
            List<FrequencyLogMagnitudeSeries> dataSeriesCollection = new List<FrequencyLogMagnitudeSeries>();

            // The default R series has a magnitude of 20 in Ohm over the MHz frequency unit.
            series = new(RSERIES_NAME, 0, 1000000, new LogMagnitude(20, LogUnit.Ohm))
            {
                FrequencyUnit = FrequencyUnit.MHz,
                AmplitudeUnit = LogUnit.Ohm,
            };
            dataSeriesCollection.Add(series);


            KeyValuePairList<string, string> DataInfo = new KeyValuePairList<string, string>();
            DataInfo.Add("Title", "Shunt Calibration Factor data");
            this.DataInfo = DataInfo;

            // With one series, Count - 1 is 0, so R is the default.
            this.DefaultSeriesIndex = dataSeriesCollection.Count - 1;
            // This assignment goes through the overriding setter below, so the default R series
            // must pass CheckDataValidity or an ArgumentException is thrown.
            this.DataSeriesCollection = dataSeriesCollection;
        }

        [DataMember]
        public override List<FrequencyLogMagnitudeSeries> DataSeriesCollection
        {
            get => base.DataSeriesCollection;
            set
            {
                // Only an R series with the matching amplitude unit is required; extra series are
                // accepted.
                bool result = CheckDataValidity(value, new string[] { RSERIES_NAME});
                if (!result)
                {
                    throw new ArgumentException("Invalid " + Name + " data. See help for correct format.");
                }
                
                base.DataSeriesCollection = value;
            }
        }

        /// <summary>
        /// The lookup is by name only, so the result is whatever the base GetSeries returns for
        /// "R".
        /// </summary>
        public FrequencyLogMagnitudeSeries GetRSeries()
        {
            return GetSeries(RSERIES_NAME);
        }

        /// <summary>
        /// Returns true only when every requested name is found with an amplitude unit equal to
        /// _amplitudeUnit.
        /// </summary>
        private bool CheckDataValidity(List<FrequencyLogMagnitudeSeries> dataSeriesCollection, string[] seriesNames)
        {
            int validSeriesCount = 0;
            foreach (string seriesName in seriesNames)
            {
                FrequencyLogMagnitudeSeries series = GetSeries(dataSeriesCollection, seriesName);
                if (series != null && series.AmplitudeUnit == _amplitudeUnit)
                {
                    validSeriesCount++;
                }
            }
            if (validSeriesCount == seriesNames.Length)
            {
                return true;
            }

            return false;
        }
    }

    public class ShuntFactorGeneric : FactorDataGeneric<XYDataSeries>
    {
        public const string RSERIES_NAME = "R";

        public ShuntFactorGeneric()
        {
            Name = "Shunt Factor";
            IsSeriesSelectionNotAllowed = true;

            // The default is one R series with value 20, X unit "MHz" and Y unit "Ohm".
            XYDataSeries series = new(RSERIES_NAME, 0, 1000000, 20);
            series.XUnit = "MHz";
            series.YUnit = "Ohm";
            List<XYDataSeries> dataSeriesCollection = new List<XYDataSeries>();
            dataSeriesCollection.Add(series);

            // Assigning through base sets the collection directly, so the constructor applies no
            // unit check.
            base.DataSeriesCollection = dataSeriesCollection;
            this.DefaultSeriesIndex = dataSeriesCollection.Count - 1;

            KeyValuePairList<string, string> DataInfo = new KeyValuePairList<string, string>();
            DataInfo.Add("Title", "Shunt Calibration Factor data");
            this.DataInfo = DataInfo;

            HowToImportTextKey = "How_import_Shunt_factor_file";
        }


        /// <summary>
        /// Each series needs an X unit that parses as a FrequencyUnit and a Y unit exactly "Ohm",
        /// compared case-sensitively, so "ohm" is rejected. Names are not checked, so text without
        /// an R series still parses.
        /// </summary>
        protected override List<XYDataSeries> ParseDataFromText0(string text)
        {
            List<XYDataSeries> dataSeriesCollection = new MeasurementDataTableParser().ParseXYDataFromText(text);
            foreach (XYDataSeries item in dataSeriesCollection)
            {
                try
                {
                    item.XUnit.ToEnumValue<FrequencyUnit>();
                }
                catch (Exception)
                {
                    throw new IOException("Unable to parse unit " + item.XUnit + " as frequency unit.");
                }
                if (item.YUnit != "Ohm")
                {
                    throw new IOException("Invalid series unit " + item.YUnit + " should be Ohm.");
                }
            }
            return dataSeriesCollection;
        }

    }

}
