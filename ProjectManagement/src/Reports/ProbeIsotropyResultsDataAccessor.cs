/*
 * Writes the probe-isotropy sheet by placing three blocks to the right of the base output, each
 * starting two columns past the previous one: the module's overall result series, its uncertainty
 * data and a filename cell. It then draws every position's series from GetResultsData2 into a
 * polar chart and saves it as an EMF in the order directory under that same filename.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing.Imaging;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Gui.Charting;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules;
using Elvadex.MeasurementModules.Report;
using Elvadex.ProjectManagement.Data;

namespace Elvadex.ProjectManagement.Reports
{
    public class ProbeIsotropyResultsDataAccessor : ResultsDataAccessor
    {
        public ProbeIsotropyResultsDataAccessor(OrderDetailDir orderDetailDir, MeasurementModule module)
            : base(orderDetailDir, module, positionData => (positionData != null && positionData.ActiveTrace != null) ? positionData.ActiveTrace.ResultData : null)
        {
        }

        public override PositionInSheet WriteMeasurementData(IXlsEditor reportEditor, object sheet)
        {
            PositionInSheet nextPos;

            nextPos = base.WriteMeasurementData(reportEditor, sheet);
            nextPos = XlsReportUtils.WriteSeriesData(_module.MeasurementData.ResultData, sheet, 1, nextPos.Col + 2, reportEditor, true, null, null, true);
            // Reset so the uncertainty block starts at the top row instead of below the series
            // data.
            nextPos.Row = 1;

            // Ignores the position passed in and always yields the module-level result series.
            Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> resultDataGetter = (positionData) => _module.MeasurementData.ResultData;
            nextPos = XlsReportUtils.WriteUncertaintyData(sheet, nextPos, reportEditor, _module.MeasurementData, resultDataGetter, null);

            // E.g. a module file probe7.dat gives probe7-Isolog.emf.
            string filename = Path.GetFileNameWithoutExtension(_module.File) + "-Isolog.emf";

            // Label goes in row 1 and name in row 2 of the same column; nextPos is not advanced
            // past them.
            XlsUtils.Write("Filename", sheet, 1, nextPos.Col + 2, reportEditor);
            XlsUtils.Write(filename, sheet, 2, nextPos.Col + 2, reportEditor);

            List<MeasurementPositionData<XYDataSeries>> data = _module.MeasurementData.PositionsData;
            var dataList = new List<XYDataSeries>();

            foreach (MeasurementPositionData<XYDataSeries> d in data)
            {
                foreach (XYDataSeries series in d.GetResultsData2())
                {
                    dataList.Add(series);
                }
            }
            // An 800 by 800 chart with an angle step of 15.
            var polarChart = new PolarChart();
            polarChart.Height = 800;
            polarChart.Width = 800;
            polarChart.Title = "Iso Log";
            polarChart.Draw180LabelOnly = true;
            polarChart.AngleStep = 15;
            polarChart.TickLabelsMaxFontSize = 16;
            ModuleController.DisplayDataInChart(polarChart, dataList, false, true, null);
            var path = Path.Combine(OrderDetailDir.Path, filename);
            polarChart.SaveToFile(path, ImageFormat.Emf);

            return nextPos;
        }
    }
}
