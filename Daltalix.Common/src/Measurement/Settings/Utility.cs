using System;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// Number formatting for device commands and description values. Numbers are written with the
    /// invariant culture; when read, a ',' is accepted as decimal separator and a unit after the
    /// number (as in "10kHz") is ignored.
    /// </summary>
    public static class Utility
    {
        private static readonly Regex numberWithUnit = new Regex(@"^\s*([-+]?(\d+([.,]\d*)?|[.,]\d+)([eE][-+]?\d+)?)\s*(.*?)\s*$");

        public static double StringToDouble(string text)
        {
            double value;
            string unit;
            if (!SplitValue(text, out value, out unit))
                throw new FormatException("Not a number: " + text);
            return value;
        }

        public static string DoubleToString(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Rounds to the given number of decimals, e.g. a level of -23.4567 becomes -23.46.
        /// </summary>
        public static double RoundNicely(double value, int digits = 2)
        {
            return Math.Round(value, digits, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Splits "10kHz" into 10 and "kHz". False when the text does not start with a number.
        /// </summary>
        internal static bool SplitValue(string text, out double value, out string unit)
        {
            value = 0;
            unit = null;
            Match m = text == null ? Match.Empty : numberWithUnit.Match(text);
            if (!m.Success)
                return false;
            value = double.Parse(m.Groups[1].Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
            unit = m.Groups[5].Value;
            return true;
        }

        /// <summary>
        /// The trimmed text of the child element of that name, or null when there is none.
        /// </summary>
        internal static string ChildText(XmlElement element, string name)
        {
            XmlElement child = element[name];
            return child == null ? null : child.InnerText.Trim();
        }

        /// <summary>
        /// Reads the DataSet kept in an element: its first child element is a DataSet as written
        /// by DataSet.WriteXml (with its schema, so that columns keep their types). Null when
        /// there is no element.
        /// </summary>
        internal static DataSet ReadDataSet(XmlElement element)
        {
            if (element == null)
                return null;
            DataSet data = new DataSet();
            foreach (XmlNode child in element.ChildNodes)
                if (child is XmlElement)
                {
                    data.ReadXml(new XmlNodeReader(child));
                    break;
                }
            return data;
        }
    }
}
