using System.Collections.Generic;
using System.IO;
using Elvadex.Common.Data;

namespace Elvadex.Common.IO
{
    /// <summary>
    /// Reads series from a text table (see TableParser): the first row holds the headers as
    /// "name [unit]", the first column the X values and every further column the Y values of one
    /// series, e.g. "f [MHz]	AF [dB/m]" over rows "30	18.5". An empty Y cell skips that point.
    /// </summary>
    public class MeasurementDataTableParser
    {
        /// <summary>
        /// Returns the unit in brackets of a header and leaves the name in header, e.g. "f [MHz]"
        /// gives "MHz" and header "f". A header without brackets gives an empty unit.
        /// </summary>
        public static string GetUnitString(ref string header)
        {
            int start = header.IndexOf('[');
            int end = header.LastIndexOf(']');
            if (start < 0 || end < start)
            {
                header = header.Trim();
                return string.Empty;
            }
            string unit = header.Substring(start + 1, end - start - 1).Trim();
            header = header.Substring(0, start).Trim();
            return unit;
        }

        public List<XYDataSeries> ParseXYDataFromFile(string file)
        {
            return ParseXYDataFromText(File.ReadAllText(file));
        }

        public List<XYDataSeries> ParseXYDataFromText(string text)
        {
            List<string[]> rows = TableParser.ParseRows(text);
            if (rows.Count == 0 || rows[0].Length < 2)
            {
                throw new InvalidDataException("Invalid import format: a header row with the X column and at least one series column is needed.");
            }

            string xName = rows[0][0];
            string xUnit = GetUnitString(ref xName);
            List<XYDataSeries> dataSeriesCollection = new List<XYDataSeries>();
            for (int column = 1; column < rows[0].Length; column++)
            {
                string name = rows[0][column];
                string yUnit = GetUnitString(ref name);
                XYDataSeries series = new XYDataSeries(name) { XLabel = xName, XUnit = xUnit, YUnit = yUnit };
                for (int row = 1; row < rows.Count; row++)
                {
                    if (column < rows[row].Length && rows[row][column].Length > 0)
                    {
                        series.Add(Utils.StringToDecimal(rows[row][0]), Utils.StringToDecimal(rows[row][column]));
                    }
                }
                dataSeriesCollection.Add(series);
            }
            return dataSeriesCollection;
        }

        public List<FrequencyLogMagnitudeSeries> ParseFrequencyLogMagnitudeDataFromFile(string file)
        {
            return ParseFrequencyLogMagnitudeDataFromText(File.ReadAllText(file));
        }

        /// <summary>
        /// The X unit must name a frequency unit and each Y unit a log unit, e.g. "MHz" and "dB".
        /// </summary>
        public List<FrequencyLogMagnitudeSeries> ParseFrequencyLogMagnitudeDataFromText(string text)
        {
            List<FrequencyLogMagnitudeSeries> dataSeriesCollection = new List<FrequencyLogMagnitudeSeries>();
            foreach (XYDataSeries xySeries in ParseXYDataFromText(text))
            {
                FrequencyLogMagnitudeSeries series = new FrequencyLogMagnitudeSeries(xySeries.Name,
                    xySeries.XUnit.ToEnumValue<FrequencyUnit>(), xySeries.YUnit.ToEnumValue<LogUnit>());
                for (int i = 0; i < xySeries.Count; i++)
                {
                    series.Add(xySeries.GetX(i), xySeries.GetY(i));
                }
                dataSeriesCollection.Add(series);
            }
            return dataSeriesCollection;
        }
    }
}
