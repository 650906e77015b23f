using System;
using Elvadex.Common.Data;

namespace Elvadex.Common.IO
{
    /// <summary>
    /// Reads key/value pairs such as a factor file description: one pair a line, key and value
    /// separated by a tab or a semicolon, as copied from a spreadsheet. Empty lines are skipped; a
    /// line without a separator gives an empty value.
    /// </summary>
    public class KeyValuePairsParser
    {
        public KeyValuePairList<string, string> Parse(string text)
        {
            KeyValuePairList<string, string> pairs = new KeyValuePairList<string, string>();
            foreach (string line in text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
            {
                if (line.Trim().Length == 0)
                    continue;
                string[] cells = line.Split(new[] { '\t', ';' }, 2);
                pairs.Add(cells[0].Trim(), cells.Length > 1 ? cells[1].Trim() : "");
            }
            return pairs;
        }

        public KeyValuePairList<string, string> ParseFile(string file)
        {
            return Parse(FileIO.ReadTextFromFile(file));
        }
    }
}
