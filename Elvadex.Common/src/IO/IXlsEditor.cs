using System.Collections.Generic;
using System.IO;

namespace Elvadex.Common.IO
{
    /// <summary>
    /// The spreadsheet format to use when loading from a stream, which has no file extension.
    /// </summary>
    public enum ExcelFiletype
    {
        Xls,
        Xlsx,
        Xlsm

    }
    /// <summary>
    /// Spreadsheet editing behind an implementation-neutral API. Sheets are returned as opaque
    /// objects and must come from the same editor instance.
    /// </summary>
    public interface IXlsEditor
    {
        /// <summary>
        /// Load the excel file
        /// </summary>
        void Load(Stream stream, ExcelFiletype filetype);

        void Load(string filePath);

        /// <summary>
        /// Retrieve a handle to a certain sheet
        /// </summary>
        object GetSheet(string name);

        /// <summary>
        /// Typed overloads write a cell. The object overload accepts loosely typed row, column and
        /// value.
        /// </summary>
        void SetCellValue(object sheet, int row, int col, string value);
        void SetCellValue(object sheet, int row, int col, double value);
        void SetCellValue(object sheet, int row, int col, decimal value);
        void SetCellValue(object sheet, object row, object col, object value);
        object GetCellValue(object sheet, int row, int col);

        string GetSheetName(object sheet);
        /// <summary>
        /// Returns a string, which should hold the resulting sheet name.
        /// </summary>
        string SetSheetName(object sheet, string name);

        /// <summary>
        /// save the excel file and closes excel application
        /// </summary>
        void SaveAndQuit(string fileName);

        /// <summary>
        /// Close the excel file
        /// </summary>
        void Quit();

        object AddSheet(string name);

        /// <summary>
        /// Adds a sheet named name, placed relative to the given sheet.
        /// </summary>
        object AddSheet(string name, object sheet);

        /// <summary>
        /// Copies workSheet, placing it relative to before or after.
        /// </summary>
        void CopySheet(object workSheet, object before, object after);

        void ActivateSheet(object sheet);

        void DeleteSheet(object sheet);

        List<object> GetSheets();

        /// <summary>
        /// Applies a number format string to a whole column.
        /// </summary>
        void SetColumnNumberFormat(object sheet, int col, string formatString);
    }
}
