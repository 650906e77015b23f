using System;
using System.Collections.Generic;
using Elvadex.Common.Data;

namespace Elvadex.Common.IO
{
    /// <summary>
    /// Cell writers for reports over an IXlsEditor. Rows and columns start at 1. A key/value row
    /// returns the next row; a column (a header, if any, then the values downwards) returns the last
    /// row written.
    /// </summary>
    public static class XlsUtils
    {
        public const string YValueNumberFormatExcel = "0.00";

        /// <summary>
        /// Writes the key into col and the value into col + 1 of the row.
        /// </summary>
        public static int Write(string key, string value, object sheet, int row, int col, IXlsEditor editor)
        {
            editor.SetCellValue(sheet, row, col, key);
            editor.SetCellValue(sheet, row, col + 1, value);
            return row + 1;
        }

        public static int Write(string value, object sheet, int row, int col, IXlsEditor editor)
        {
            editor.SetCellValue(sheet, row, col, value);
            return row + 1;
        }

        /// <summary>
        /// Writes the series as an x column at col and a y column at col + 1; given xValues, the y
        /// values are interpolated at those x values.
        /// </summary>
        public static int Write(XYDataSeries series, bool header, object sheet, int row, int col, IXlsEditor editor,
            string numberFormat = null, List<decimal> xValues = null)
        {
            string xHeader = header ? series.XLabel + " [" + series.XUnitDisplay + "]" : null;
            WriteValues(xValues ?? series.XValues, xHeader, sheet, row, col, editor);
            return WriteYData(series, null, header, true, sheet, row, col + 1, editor, numberFormat, xValues);
        }

        public static int WriteXData(XYDataSeries series, bool header, object sheet, int row, int col, IXlsEditor editor, string numberFormat = null)
        {
            string xHeader = header ? series.XLabel + " [" + series.XUnitDisplay + "]" : null;
            return WriteValues(series.XValues, xHeader, sheet, row, col, editor, numberFormat);
        }

        /// <summary>
        /// Writes the y values of the series, under the header "name [unit]" (the name defaults to
        /// the y label) when header is set. formatColumn gives the column the number format (the y
        /// value format when none is given). Given xValues, the values are interpolated at those x
        /// values, one row each; where the series has no value the cell stays empty.
        /// </summary>
        public static int WriteYData(XYDataSeries series, string name, bool header, bool formatColumn, object sheet, int row, int col,
            IXlsEditor editor, string numberFormat = null, List<decimal> xValues = null)
        {
            if (header)
                editor.SetCellValue(sheet, row++, col, (name ?? series.YLabel) + " [" + series.YUnitDisplay + "]");
            if (formatColumn)
                editor.SetColumnNumberFormat(sheet, col, numberFormat ?? YValueNumberFormatExcel);

            if (xValues == null)
                return WriteValues(series.YValues, null, sheet, row, col, editor);

            foreach (decimal x in xValues)
            {
                decimal? y = series.GetYInterpolated(x);
                if (y.HasValue)
                    editor.SetCellValue(sheet, row, col, y.Value);
                row++;
            }
            return row - 1;
        }

        /// <summary>
        /// Writes values such as uncertainties under the header; formatColumn gives the column the
        /// number format, shown after the prefix (e.g. "±"). NaN values leave their cell empty.
        /// </summary>
        public static int WriteData(ValuesList<double> values, string name, bool header, bool formatColumn, object sheet, int row, int col,
            IXlsEditor editor, string prefix = null, string numberFormat = null)
        {
            if (header)
                editor.SetCellValue(sheet, row++, col, name);
            if (formatColumn)
                editor.SetColumnNumberFormat(sheet, col, (prefix == null ? "" : "\"" + prefix + "\"") + (numberFormat ?? YValueNumberFormatExcel));

            foreach (double value in values)
            {
                if (!double.IsNaN(value))
                    editor.SetCellValue(sheet, row, col, value);
                row++;
            }
            return row - 1;
        }

        public static int WriteValues(List<decimal> values, string header, object sheet, int row, int col, IXlsEditor editor, string numberFormat = null)
        {
            if (header != null)
                editor.SetCellValue(sheet, row++, col, header);
            if (numberFormat != null)
                editor.SetColumnNumberFormat(sheet, col, numberFormat);

            foreach (decimal value in values)
            {
                editor.SetCellValue(sheet, row++, col, value);
            }
            return row - 1;
        }

        /// <summary>
        /// The column from startCol on whose cell in the row holds exactly the text; the search ends
        /// at the first empty cell. -1 when there is none.
        /// </summary>
        public static int FindColumn(object sheet, int row, int startCol, string text, IXlsEditor editor)
        {
            foreach (int col in FindColumnsStartingWith(sheet, row, startCol, text, editor))
            {
                if (Convert.ToString(editor.GetCellValue(sheet, row, col)) == text)
                    return col;
            }
            return -1;
        }

        /// <summary>
        /// The columns from startCol on whose cell in the row starts with the text, up to the first
        /// empty cell.
        /// </summary>
        public static List<int> FindColumnsStartingWith(object sheet, int row, int startCol, string text, IXlsEditor editor)
        {
            List<int> columns = new List<int>();
            for (int col = startCol; ; col++)
            {
                string cell = Convert.ToString(editor.GetCellValue(sheet, row, col));
                if (string.IsNullOrEmpty(cell))
                    return columns;
                if (cell.StartsWith(text))
                    columns.Add(col);
            }
        }
    }
}
