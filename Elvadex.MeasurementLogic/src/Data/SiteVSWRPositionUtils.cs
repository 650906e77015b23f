/*
 * Reads position ids character by character. The second character marks a top ('U') or 'L'
 * position, the last character gives F, C, L or R, and the first character is H or V.
 */
using System;

namespace Elvadex.MeasurementLogic.Data
{
    public class SiteVSWRPositionUtils
    {
        /// <summary>
        /// 'L' ids become the third character followed by the first, e.g. "HLF" → "FH". 'U' ids
        /// become "T" plus the first character, e.g. "VU" → "TV". Any other id gives null. The id
        /// needs at least two characters, and three for 'L'.
        /// </summary>
        public static string To2CH(string posId)
        {
            char c;
            if (posId[1] == 'L')
            {
                c = posId[2];
                string str = c.ToString();
                c = posId[0];
                return str + c.ToString();
            }
            if (posId[1] == 'U')
            {
                c = posId[0];
                return "T" + c.ToString();
            }
            return null;
        }

        public static bool IsFront(string id)
        {
            return id != null && id.EndsWith("F");
        }

        public static bool IsTop(string id)
        {
            if (id != null)
            {
                return id[1] == 'U';
            }
            return false;
        }

        public static bool IsCenter(string id)
        {
            return id != null && id.EndsWith("C");
        }

        public static bool IsLeft(string id)
        {
            return id != null && id.EndsWith("L");
        }

        public static bool IsRight(string id)
        {
            return id != null && id.EndsWith("R");
        }

        public static bool IsHorizontal(string id)
        {
            return id.StartsWith("H");
        }

        public static bool IsVertical(string id)
        {
            return id.StartsWith("V");
        }
    }
}
