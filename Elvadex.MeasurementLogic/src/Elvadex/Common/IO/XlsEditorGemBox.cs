using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using OfficeOpenXml;

namespace Elvadex.Common.IO
{
    /// <summary>
    /// Spreadsheet editor for xlsx and xlsm workbooks (EPPlus). Rows and columns of the IXlsEditor
    /// members start at 1, as in Excel (row 1, column 1 is cell A1); GetColumnRows counts its column
    /// and first row from 0. Sheets are EPPlus worksheets.
    /// </summary>
    public class XlsEditorGemBox : IXlsEditor
    {
        private ExcelPackage _package;

        public static ExcelPackage CreateFile()
        {
            return new ExcelPackage();
        }

        /// <summary>
        /// Parses the rows from startIndex on as numbers, up to the first cell that is no number.
        /// </summary>
        public static List<double> ParseValuesFromRows(List<string> rows, int startIndex)
        {
            List<double> values = new List<double>();
            double value = 0;
            for (int i = startIndex; i < rows.Count && Utils.StringToDouble(rows[i], ref value); i++)
            {
                values.Add(value);
            }
            return values;
        }

        /// <summary>
        /// Texts of the cells of a column from firstRow down; reading ends after maxEmptyRows empty
        /// cells in a row, and empty cells at the end are dropped, so an empty column gives no rows.
        /// </summary>
        public List<string> GetColumnRows(int column, string sheetName, int firstRow, int maxEmptyRows)
        {
            ExcelWorksheet sheet = (ExcelWorksheet)GetSheet(sheetName);
            List<string> rows = new List<string>();
            int emptyRows = 0;
            for (int row = firstRow + 1; emptyRows < maxEmptyRows; row++)
            {
                string text = Convert.ToString(sheet.Cells[row, column + 1].Value, CultureInfo.InvariantCulture);
                emptyRows = string.IsNullOrEmpty(text) ? emptyRows + 1 : 0;
                rows.Add(text);
            }
            rows.RemoveRange(rows.Count - emptyRows, emptyRows);
            return rows;
        }

        public void Load(Stream stream, ExcelFiletype filetype)
        {
            if (filetype == ExcelFiletype.Xls)
            {
                throw new NotSupportedException("Only xlsx and xlsm workbooks can be loaded.");
            }
            _package = new ExcelPackage(stream);
        }

        public void Load(string filePath)
        {
            _package = new ExcelPackage(new FileInfo(filePath));
        }

        public object GetSheet(string name)
        {
            return _package.Workbook.Worksheets[name];
        }

        public void SetCellValue(object sheet, int row, int col, string value)
        {
            ((ExcelWorksheet)sheet).Cells[row, col].Value = value;
        }

        public void SetCellValue(object sheet, int row, int col, double value)
        {
            ((ExcelWorksheet)sheet).Cells[row, col].Value = value;
        }

        public void SetCellValue(object sheet, int row, int col, decimal value)
        {
            ((ExcelWorksheet)sheet).Cells[row, col].Value = value;
        }

        public void SetCellValue(object sheet, object row, object col, object value)
        {
            ((ExcelWorksheet)sheet).Cells[Convert.ToInt32(row), Convert.ToInt32(col)].Value = value;
        }

        public object GetCellValue(object sheet, int row, int col)
        {
            return ((ExcelWorksheet)sheet).Cells[row, col].Value;
        }

        public string GetSheetName(object sheet)
        {
            return ((ExcelWorksheet)sheet).Name;
        }

        /// <summary>
        /// Excel allows 31 characters in a sheet name, so a longer name is cut.
        /// </summary>
        public string SetSheetName(object sheet, string name)
        {
            ((ExcelWorksheet)sheet).Name = name.Length > 31 ? name.Substring(0, 31) : name;
            return ((ExcelWorksheet)sheet).Name;
        }

        public void SaveAndQuit(string fileName)
        {
            _package.SaveAs(new FileInfo(fileName));
            Quit();
        }

        public void Quit()
        {
            _package?.Dispose();
            _package = null;
        }

        public object AddSheet(string name)
        {
            return _package.Workbook.Worksheets.Add(name);
        }

        /// <summary>
        /// The new sheet is placed after the given one.
        /// </summary>
        public object AddSheet(string name, object sheet)
        {
            ExcelWorksheet newSheet = _package.Workbook.Worksheets.Add(name);
            _package.Workbook.Worksheets.MoveAfter(newSheet.Name, ((ExcelWorksheet)sheet).Name);
            return newSheet;
        }

        /// <summary>
        /// The copy is named as Excel names it, e.g. "Data (2)", and placed before "before" or, when
        /// that is null, after "after".
        /// </summary>
        public void CopySheet(object workSheet, object before, object after)
        {
            ExcelWorksheet source = (ExcelWorksheet)workSheet;
            string name = source.Name;
            for (int i = 2; _package.Workbook.Worksheets[name] != null; i++)
            {
                name = source.Name + " (" + i + ")";
            }
            ExcelWorksheet copy = _package.Workbook.Worksheets.Add(name, source);
            if (before != null)
            {
                _package.Workbook.Worksheets.MoveBefore(copy.Name, ((ExcelWorksheet)before).Name);
            }
            else if (after != null)
            {
                _package.Workbook.Worksheets.MoveAfter(copy.Name, ((ExcelWorksheet)after).Name);
            }
        }

        public void ActivateSheet(object sheet)
        {
            ((ExcelWorksheet)sheet).Select();
        }

        public void DeleteSheet(object sheet)
        {
            _package.Workbook.Worksheets.Delete((ExcelWorksheet)sheet);
        }

        public List<object> GetSheets()
        {
            List<object> sheets = new List<object>();
            foreach (ExcelWorksheet sheet in _package.Workbook.Worksheets)
            {
                sheets.Add(sheet);
            }
            return sheets;
        }

        public void SetColumnNumberFormat(object sheet, int col, string formatString)
        {
            ((ExcelWorksheet)sheet).Column(col).Style.Numberformat.Format = formatString;
        }
    }
}
