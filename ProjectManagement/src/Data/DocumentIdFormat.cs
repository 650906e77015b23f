/*
 * Pulls integers out of identifier strings with a digit-run regex: one method returns the first
 * number or null, the other returns a pair only when exactly two numbers appear.
 */
using System.Text.RegularExpressions;

namespace Elvadex.ProjectManagement.Data
{
    public static class DocumentIdFormat
    {
        /// <summary>
        /// Parses the wo number.
        /// </summary>
        /// <param name="auftragID">The auftrag ID.</param>
        /// <returns></returns>
        public static int? ParseNumber(string auftragID)
        {
            Regex reg = new Regex(@"\d+");
            // Only the first digit run counts, so "A12-7" yields 12.
            Match result = reg.Match(auftragID);
            if (result.Success)
            {
                // A run too long for int, such as eleven digits, throws OverflowException.
                return int.Parse(result.Value);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the order number range.
        /// </summary>
        /// <param name="val">The val.</param>
        /// <returns></returns>
        public static int[] GetOrderRange(string val)
        {
            Regex reg = new Regex(@"\d+");
            var matches = reg.Matches(val);
            // "100-250" gives {100, 250}; one or three runs give null.
            if (matches.Count == 2)
            {
                return new int[]
                {
                    int.Parse(matches[0].Value),
                    int.Parse(matches[1].Value),
                };
            }
            return null;
        }
    }
}
