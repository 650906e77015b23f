/*
 * Holds the probe calibration factor as four XY series: one per axis (CFx, CFy, CFz) and a
 * combined "CF Total". The constructor builds default series in MHz with unit "1" and records the
 * reference field strength of a default FieldProbe. Data assigned later is accepted only if it has
 * either all three axis series or the total series, each with unit "1". Text import checks units
 * per series but not series names.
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
    public class ProbeFactorGeneric : FactorDataGeneric<XYDataSeries>
    {
        public const string CFx_NAME = "CFx";//Calibration factor for individual axis, from output "Ax" of isotropic probe.
        public const string CFy_NAME = "CFy";//Calibration factor for individual axis, from output "Ay" of isotropic probe.
        public const string CFz_NAME = "CFz";//Calibration factor for individual axis, from output "Az" of isotropic probe.
        public const string CF_NAME = "CF Total";//Calibration factor of the probe for all three axis.

        public ProbeFactorGeneric()
        {
            Name = "Probe Factor";
            IsSeriesSelectionNotAllowed = true;
            // Device must be set before the DataInfo step below, which casts it to FieldProbe to
            // read its reference field strength.
            this.Device = new FieldProbe(null);
            List<XYDataSeries> dataSeriesCollection = new List<XYDataSeries>();
            string frequencyUnit = "MHz";


            // Every default series gets X unit "MHz" and Y unit "1", the units that both the
            // setter and the text parser require.
            XYDataSeries series = new(CFx_NAME, 0, 1000000, 1)
            {
                XUnit = frequencyUnit,
                YUnit = "1",
            };
            dataSeriesCollection.Add(series);

            series = new XYDataSeries(CFy_NAME, 0, 1000000, 1)
            {
                XUnit = frequencyUnit,
                YUnit = "1",
            };
            dataSeriesCollection.Add(series);

            series = new XYDataSeries(CFz_NAME, 0, 1000000, 1)
            {
                XUnit = frequencyUnit,
                YUnit = "1",
            };
            dataSeriesCollection.Add(series);

            series = new XYDataSeries(CF_NAME, 0, 1000000, 1)
            {
                XUnit = frequencyUnit,
                YUnit = "1",
            };
            dataSeriesCollection.Add(series);

            // Assigning through base skips this class's validating setter; the defaults built here
            // would pass it anyway.
            base.DataSeriesCollection = dataSeriesCollection;
            // Count - 1 is 3, so the last series added, "CF Total", becomes the default.
            this.DefaultSeriesIndex = dataSeriesCollection.Count - 1;

            KeyValuePairList<string, string> DataInfo = new KeyValuePairList<string, string>();
            DataInfo.Add("Title", "Probe factor data");
            DataInfo.Add("Reference Field Strength", ((FieldProbe)Device).ReferenceFieldStrength.ValueAsString);

            this.DataInfo = DataInfo;
            HowToImportTextKey = "How_import_probe_factor_file";
        }

        [DataMember]
        public override List<XYDataSeries> DataSeriesCollection
        {
            get => base.DataSeriesCollection;
            set
            {
                // Either form is enough: a collection holding only CFx and "CF Total" passes
                // through result2, while one holding only CFx and CFy fails both checks and
                // throws.
                bool result = CheckDataValidity(value, new string[] { CFx_NAME, CFy_NAME, CFz_NAME });
                bool result2 = CheckDataValidity(value, new string[] { CF_NAME });
                if (!result && !result2)
                {
                    throw new ArgumentException("Invalid " + Name + " data. See help for correct format.");
                }
                base.DataSeriesCollection = value;
            }
        }

        /// <summary>
        /// Counts the requested names that are found with Y unit exactly "1", and returns true only
        /// when every name matched; an empty name array returns true.
        /// </summary>
        private bool CheckDataValidity(List<XYDataSeries> dataSeriesCollection, string[] seriesNames)
        {
            int validSeriesCount = 0;
            foreach (string seriesName in seriesNames)
            {
                XYDataSeries series = GetSeries(dataSeriesCollection, seriesName);
                if (series != null && series.YUnit == "1")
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

        protected override List<XYDataSeries> ParseDataFromText0(string text)
        {
            // Series names are not checked here, so text without any CF series still parses.
            List<XYDataSeries> dataSeriesCollection = new MeasurementDataTableParser().ParseXYDataFromText(text);
            foreach (XYDataSeries item in dataSeriesCollection)
            {
                try
                {
                    // The result is discarded; the call only serves to throw when the X unit is
                    // not a FrequencyUnit name.
                    item.XUnit.ToEnumValue<FrequencyUnit>();
                }
                catch (Exception)
                {
                    // Any exception from the conversion becomes an IOException that names the
                    // offending unit.
                    throw new IOException("Unable to parse unit " + item.XUnit + " as frequency unit.");
                }
                // This is an exact, case-sensitive string comparison, so a unit such as " 1" is
                // rejected.
                if (item.YUnit != "1")
                {
                    throw new IOException("Invalid series unit " + item.YUnit + " should be 1.");
                }
            }
            return dataSeriesCollection;
        }
    }
}
