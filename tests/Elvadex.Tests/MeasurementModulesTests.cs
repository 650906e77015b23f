/*
 * Tests MeasurementInfo, which holds parameters grouped into named categories, and its writing
 * into a spreadsheet report. OrderInfo builds the one shared sample: an order category with order
 * and report numbers. The first test reads and changes values by key. The second writes the sample
 * through XlsEditorGemBox to a temporary .xlsx file and reopens it with a new editor to find the
 * cells.
 */
using System;
using System.IO;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementModules;
using Elvadex.MeasurementModules.Report;
using Xunit;

namespace Elvadex.Tests
{
    public class MeasurementModulesTests
    {
        static MeasurementInfo OrderInfo()
        {
            var info = new MeasurementInfo();
            var order = new MeasurementInfoCategoryData(MeasurementInfo.ORDER_CATEGORY);
            order.Add(new StringParameter(MeasurementInfo.ORDERNO_KEY, "4711", true));
            order.Add(new StringParameter(MeasurementInfo.REPORTNO_KEY, "R-1", true));
            info.Add(order);
            return info;
        }

        [Fact]
        public void MeasurementInfoIsReadAndListed()
        {
            MeasurementInfo info = OrderInfo();
            // Set by key alone, without naming the category, which is then found from the key.
            info.SetParameterValue(MeasurementInfo.REPORTNO_KEY, "R-2");

            Assert.Equal("4711", info.GetCategoryData(MeasurementInfo.ORDER_CATEGORY).GetParameterValue(MeasurementInfo.ORDERNO_KEY));
            Assert.Equal("R-2", info.GetParameterValue(MeasurementInfo.REPORTNO_KEY));
            Assert.Equal(2, info.ToKeyValuePairList().Count);
            // An unknown parameter key gives null, while an unknown category name throws
            // ArgumentException.
            Assert.Null(info.GetParameterValue("Unknown"));
            Assert.Throws<ArgumentException>(() => info.GetCategoryData("Unknown"));
        }

        [Fact]
        public void ReportSheetIsWrittenAndReadBack()
        {
            IXlsEditor editor = new XlsEditorGemBox();
            editor.Load(new MemoryStream(), ExcelFiletype.Xlsx);
            object sheet = editor.AddSheet(XlsReportUtils.MeasurementInfoSheet);
            // Writing starts at row 1, column 1: the heading "Order" lands in column 1 and the
            // first parameter's label and value in row 2, as the read-back asserts show; Write
            // returns 4 here.
            Assert.Equal(4, OrderInfo().Write(sheet, 1, 1, editor));
            string file = Path.Combine(Path.GetTempPath(), "elvadex-" + Guid.NewGuid().ToString("N") + ".xlsx");
            editor.SaveAndQuit(file);

            var reader = new XlsEditorGemBox();
            reader.Load(file);
            object readSheet = reader.GetSheet(XlsReportUtils.MeasurementInfoSheet);
            Assert.Equal("Order No", reader.GetCellValue(readSheet, 2, 1));
            Assert.Equal("4711", reader.GetCellValue(readSheet, 2, 2));
            Assert.Equal(1, XlsUtils.FindColumn(readSheet, 1, 1, "Order", reader));
        }
    }
}
