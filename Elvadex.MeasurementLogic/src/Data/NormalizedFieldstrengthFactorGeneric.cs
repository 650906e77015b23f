/*
 * Holds normalized field strength factor data on top of FactorDataGeneric as three XY series named
 * normX, normY and normZ. The constructor sets the display name and help text key, disallows
 * series selection and fills in three default series, each with a zero magnitude in dBuAperm. New
 * collections pass through the DataSeriesCollection setter, which rejects a missing series, a
 * series of the wrong type or a series with the wrong unit. ParseDataFromText0 turns parsed table
 * text into FrequencyFieldStrengthDataSeries, and the typed getters cast the series they look up
 * back to that type.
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
    public class NormalizedFieldstrengthFactorGeneric : FactorDataGeneric<XYDataSeries>
    {
        public const string NORMX_NAME = "normX";
        public const string NORMY_NAME = "normY";
        public const string NORMZ_NAME = "normZ";


        public NormalizedFieldstrengthFactorGeneric()
            : base("Normalized Field Strength Factor")
        {
            HowToImportTextKey = "How_import_NormalizedFieldstrengthFactor_factor_file";
            IsSeriesSelectionNotAllowed = true;
            InitDefaults();
            Device = null;
        }

        private void InitDefaults()
        {
            List<XYDataSeries> dataSeriesCollection;
            KeyValuePairList<string, string> dataInfo;

            dataInfo = new KeyValuePairList<string, string>();
            dataInfo.Add("Title", "Normalized Fieldstrength Factor Data");
            dataSeriesCollection = new List<XYDataSeries>();
            dataSeriesCollection.Add(new FrequencyFieldStrengthDataSeries(NORMX_NAME, 0, 1000000, new FieldStrengthMagnitude(0m, FieldStrengthUnit.dBuAperm)));
            dataSeriesCollection.Add(new FrequencyFieldStrengthDataSeries(NORMY_NAME, 0, 1000000, new FieldStrengthMagnitude(0m, FieldStrengthUnit.dBuAperm)));
            dataSeriesCollection.Add(new FrequencyFieldStrengthDataSeries(NORMZ_NAME, 0, 1000000, new FieldStrengthMagnitude(0m, FieldStrengthUnit.dBuAperm)));
            DataInfo = dataInfo;
            // Assigning through base skips the validating override, but the defaults already have
            // the names, the series type and the unit that CheckDataValidity requires.
            base.DataSeriesCollection = dataSeriesCollection;
        }

        [System.Runtime.Serialization.DataMember()]
        public override List<XYDataSeries> DataSeriesCollection
        {
            get { return base.DataSeriesCollection; }
            set
            {
                // A failed check throws before the base assignment, so the previously stored
                // series remain.
                if (!CheckDataValidity(value, new string[] { NORMX_NAME, NORMY_NAME, NORMZ_NAME }))
                    throw new ArgumentException("Invalid " + Name + " data. See help for correct format.");

                base.DataSeriesCollection = value;
            }
        }

        /// <summary>
        /// Data accepted by the setter holds a FrequencyFieldStrengthDataSeries under each norm
        /// name, so this cast succeeds for such data.
        /// </summary>
        public FrequencyFieldStrengthDataSeries GetNormXSeries()
        {
            return (FrequencyFieldStrengthDataSeries)GetSeries(NORMX_NAME);
        }
        public FrequencyFieldStrengthDataSeries GetNormYSeries()
        {
            return (FrequencyFieldStrengthDataSeries)GetSeries(NORMY_NAME);
        }
        public FrequencyFieldStrengthDataSeries GetNormZSeries()
        {
            return (FrequencyFieldStrengthDataSeries)GetSeries(NORMZ_NAME);
        }

        /// <summary>
        /// A missing series or a series of the wrong type throws with a message naming it, while a
        /// unit other than dBuAperm only makes the method return false, which the setter turns into
        /// its generic error. E.g. normX and normY in dBuAperm with normZ in another unit gives a
        /// count of 2, not 3, so the result is false.
        /// </summary>
        private bool CheckDataValidity(List<XYDataSeries> dataSeriesCollection, string[] seriesNames)
        {
            int cntDataOK = 0;
            foreach (string seriesName in seriesNames)
            {
                XYDataSeries o1 = GetSeries(dataSeriesCollection, seriesName);

                if (o1 == null)
                    throw new ArgumentException(seriesName + " series is missing. See help for correct format.");

                // The type pattern tests the series and binds it as o2 in one step, so the unit
                // check below reads the typed AmplitudeUnit directly.
                if (!(o1 is FrequencyFieldStrengthDataSeries o2))
                    throw new ArgumentException("Series " + o1.Name + " must be of type FrequencyFieldStrengthDataSeries.");

                if (o2.AmplitudeUnit == FieldStrengthUnit.dBuAperm)
                    cntDataOK += 1;
            }
            return cntDataOK == seriesNames.Length;
        }


        protected override List<XYDataSeries> ParseDataFromText0(string text)
        {
            // The table parser returns generic XY series that carry their units as text; each one
            // is rebuilt below as a typed series so the result has the type the validity check
            // requires.
            List<XYDataSeries> dss = new MeasurementDataTableParser().ParseXYDataFromText(text);
            List<XYDataSeries> ssc = new List<XYDataSeries>();

            foreach (XYDataSeries xySeries in dss)
            {
                // The unit strings must match enum member names. For example, a header unit of
                // dBµA/m becomes FieldStrengthUnit.dBuAperm.
                FrequencyUnit fu = xySeries.XUnit.ToEnumValue<FrequencyUnit>();
                FieldStrengthUnit fsu = xySeries.YUnit.ToEnumValue<FieldStrengthUnit>();
                // The name is carried over unchanged, so the file's series must be named normX,
                // normY and normZ for the result to pass CheckDataValidity.
                FrequencyFieldStrengthDataSeries ser = new FrequencyFieldStrengthDataSeries(xySeries.Name, fu, fsu);
                ssc.Add(ser);
                // Points are copied by index in their original order; an input series with no
                // points still produces an empty typed series, and that series is kept in the
                // result.
                for (int i = 0; i<xySeries.Count; i++)
                    ser.Add(xySeries.GetX(i), xySeries.GetY(i));
            }
            return ssc;
        }
    }
}
