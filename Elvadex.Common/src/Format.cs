/*
 * Formats dates, date-times and numbers with the current culture, and parses two-number ranges.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Elvadex.Common
{
    public class Format
    {
        public const int FormattingDecimalPlaces = 3;

        public const string DateFormatString = "dd.MM.yyyy";

        public static string FormatDate(DateTime dateTime)
        {
            return string.Format("{0:" + DateFormatString + "}", dateTime);
        }

        public static string FormatDateTime(DateTime dateTime)
        {
            return string.Format("{0:dd.MM.yyyy HH:mm:ss}", dateTime);
        }

        public static string FormatDateTimeLocal(DateTime dateTimeUTC)
        {
            // Expects a UTC or Unspecified Kind; ConvertTimeFromUtc throws for a Local value.
            var local = TimeZoneInfo.ConvertTimeFromUtc(dateTimeUTC, TimeZoneInfo.Local);
            return string.Format("{0:dd.MM.yyyy HH:mm:ss}", local);
        }

        public static string FormatNumber(double val, int decimalPlaces = FormattingDecimalPlaces, bool fix = false)
        {
            // "G" counts significant digits and "N" fixed decimals with group separators. With 3,
            // 1234.5678 gives "1.23E+03" as G but "1,234.568" as N in an English culture.
            string type = fix ? "N" : "G";
            return string.Format("{0:" + type + decimalPlaces + "}", val);
        }

        public static string FormatNumber(decimal? val, int decimalPlaces = FormattingDecimalPlaces, bool fix = false)
        {
            // Null gives an empty string rather than a formatted zero.
            if (val == null)
                return "";
            string type = fix ? "N" : "G";
            return string.Format("{0:" + type + decimalPlaces + "}", val);
        }

        public static string FormatNumber1(double val)
        {
            // At least one integer digit and up to four decimals: 3.14159 gives "3.1416", and 2.5
            // gives "2.5".
            return string.Format("{0:#0.####}", val);
        }

        public static string FormatTraceName(string positionName, int traceNumber)
        {
            // Example: ("P1", 2) gives "P1 T2".
            return string.Format("{0} T{1}", positionName, traceNumber);
        }

        /// <summary>
        /// Parses a range in the form 1-2 or 1 - 2 e.g.
        /// </summary>
        /// <param name="txt"></param>
        /// <returns>tuple with the from, to entries</returns>
        public static Tuple<decimal, decimal> ParseRange(string txt)
        {
            // The lookbehind stops a match from starting right after a digit. So in "1-2" the dash
            // is not read as a sign, and the matches are 1 and 2, the same as for "1 - 2".
            var floatRegex = @"(?<!\d)[-+]{0,1}(([\d.,]+[E|e][-|+]\d+)|(\d+[.,]\d+)|(\d+))";

            var m = Regex.Match(txt, floatRegex);
            if (m.Success)
            {
                // Parsed with the current culture, so separators follow it; a match the culture
                // can't read makes decimal.Parse throw.
                var from = decimal.Parse(m.Value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, NumberFormatInfo.CurrentInfo);
                m = m.NextMatch();

                if (m.Success)
                {
                    var to = decimal.Parse(m.Value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, NumberFormatInfo.CurrentInfo);

                    return new Tuple<decimal, decimal>(from, to);
                }
            }

            // Null when fewer than two numbers are found; any numbers after the second are
            // ignored.
            return null;
        }
    }
}
