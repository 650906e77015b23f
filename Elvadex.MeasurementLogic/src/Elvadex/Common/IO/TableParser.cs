using System;
using System.Collections.Generic;

namespace Elvadex.Common.IO
{
    /// <summary>
    /// Splits a text table, as copied from a spreadsheet or read from a text file, into rows of
    /// cells: one row per line, cells separated by tabs or semicolons. Empty lines are skipped and
    /// empty cells at the end of a row are dropped, so a row holding only its first value has one
    /// cell.
    /// </summary>
    public static class TableParser
    {
        public static List<string[]> ParseRows(string text)
        {
            List<string[]> rows = new List<string[]>();
            foreach (string line in text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
            {
                List<string> cells = new List<string>();
                foreach (string cell in line.Split('\t', ';'))
                {
                    cells.Add(cell.Trim());
                }
                while (cells.Count > 0 && cells[cells.Count - 1].Length == 0)
                {
                    cells.RemoveAt(cells.Count - 1);
                }
                if (cells.Count > 0)
                {
                    rows.Add(cells.ToArray());
                }
            }
            return rows;
        }
    }
}
