using System.IO;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.MeasurementLogic.Data;

namespace Elvadex.MeasurementModules.Report
{
    /// <summary>
    /// Writes the sweeps of the height scans (the traces' intermediate data series) to a workbook:
    /// one sheet per trace, named after position and trace ("H1 T2"), with the frequencies in the
    /// first column and one column per sweep, headed by its height.
    /// </summary>
    public class HeightScanDataExport
    {
        private readonly MeasurementData<XYDataSeries> measurementData;

        public HeightScanDataExport(MeasurementData<XYDataSeries> measurementData)
        {
            this.measurementData = measurementData;
        }

        public void WriteToFile(string file)
        {
            IXlsEditor editor = new XlsEditorGemBox();
            // An empty stream gives a new workbook.
            editor.Load(new MemoryStream(), ExcelFiletype.Xlsx);

            foreach (MeasurementPositionData<XYDataSeries> positionData in measurementData.PositionsData)
            {
                foreach (MeasurementPositionTraceData<XYDataSeries> traceData in positionData.TraceData)
                {
                    if (traceData.IntermediateDataSeries == null || traceData.IntermediateDataSeries.Count == 0)
                        continue;

                    object sheet = editor.AddSheet("Sheet" + (editor.GetSheets().Count + 1));
                    editor.SetSheetName(sheet, Format.FormatTraceName(positionData.Name, traceData.Number));

                    int col = 1;
                    XlsUtils.WriteXData(traceData.IntermediateDataSeries[0], true, sheet, 1, col++, editor);
                    foreach (XYDataSeries sweep in traceData.IntermediateDataSeries)
                    {
                        XlsUtils.WriteYData(sweep, sweep.Name, true, true, sheet, 1, col++, editor);
                    }
                }
            }

            editor.SaveAndQuit(file);
        }
    }
}
