using System;
using System.Globalization;

namespace Elvadex.Common.IO
{
    /// <summary>
    /// Culture-independent conversions between numbers and text. Text may use ',' or '.' as the
    /// decimal separator; numbers are written with '.'.
    /// </summary>
    public static class Utils
    {
        public static double StringToDouble(this string value)
        {
            return double.Parse(FixDecimalSeparatorInTheString(value.Trim()), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gives false, leaving result as it is, when the text is no number.
        /// </summary>
        public static bool StringToDouble(string value, ref double result)
        {
            double parsed;
            if (value == null || !double.TryParse(FixDecimalSeparatorInTheString(value.Trim()), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                return false;
            result = parsed;
            return true;
        }

        public static decimal StringToDecimal(this string value)
        {
            return decimal.Parse(FixDecimalSeparatorInTheString(value.Trim()), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static string DoubleToString(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string ValueToString(double? value)
        {
            return value?.ToString(CultureInfo.InvariantCulture) ?? "";
        }

        public static string ValueToString(decimal? value)
        {
            return value?.ToString(CultureInfo.InvariantCulture) ?? "";
        }

        /// <summary>
        /// The value of a "key=value" line, e.g. "build.number=90" gives "90".
        /// </summary>
        public static string GetPropertyValue(string line)
        {
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }

        public static string FixDecimalSeparatorInTheString(string value)
        {
            return value.Replace(',', '.');
        }

        /// <summary>
        /// Splits "start - stop" at the dash between the two values; a sign or an exponent dash
        /// does not split, e.g. "-10 dBm - 1e-3 dBm" gives "-10 dBm " and " 1e-3 dBm". Text that
        /// is not such a range gives null.
        /// </summary>
        public static string[] ParseRange(this string range)
        {
            string[] parts = System.Text.RegularExpressions.Regex.Split(range, @"(?<=[^\s\-+]\s*)(?<![\d.][eE])-(?=\s*[-+]?[\d.,])");
            return parts.Length == 2 ? parts : null;
        }

        /// <summary>
        /// Appends value to text, joined by separator, unless text already holds it.
        /// </summary>
        public static string AppendIfNotContains(string text, string value, string separator)
        {
            if (string.IsNullOrEmpty(value) || (text != null && text.Contains(value))) return text;
            return string.IsNullOrEmpty(text) ? value : text + separator + value;
        }
    }
}
