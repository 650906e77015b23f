/*
 * Draws the raw data of one trace of the selected position into the panel's line chart and returns
 * the series it drew. ChartTitle reads and writes the chart's own title, so each title Draw sets
 * replaces any value given through ChartTitle.
 */
#nullable enable
using Elvadex.Common.Data;
using Elvadex.Gui.Charting;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.Gui.MeasurementControl;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Elvadex.MeasurementModules.Gui.Charting.Obsolete
{
    /// <summary>
    /// Interaction logic for MeasurementDataChartPanel.xaml
    /// </summary>
    public partial class MeasurementDataChartPanel : UserControl, IChartDrawing
    {
        public LineChart Chart => (LineChart)ChartPanel.Chart;

        public string? ChartTitle { get { return Chart.Title; } set { Chart.Title = value; } }

        public MeasurementDataChartPanel()
        {
            InitializeComponent();
        }

        public List<XYDataSeries>? Draw(MeasurementData<XYDataSeries> data, MeasurementControlDataInfo? measurementControlDataInfo, bool refresh = true)
        {
            // Unless a position with an active trace is selected, null is returned before anything
            // is drawn, and the chart keeps what it showed before.
            if (measurementControlDataInfo == null || measurementControlDataInfo.SelectedPosition == null || measurementControlDataInfo.SelectedPosition.ActiveTrace == null) return null;

            // A trace selected explicitly wins over the position's active trace.
            MeasurementPositionTraceData<XYDataSeries>? measurementPositionTraceData = measurementControlDataInfo.SelectedTrace != null ? measurementControlDataInfo.SelectedTrace : measurementControlDataInfo.SelectedPosition.ActiveTrace;

            List<XYDataSeries>? xyDataSeriesList = null;

            if (measurementPositionTraceData != null)
            {
                xyDataSeriesList = measurementPositionTraceData.IntermediateDataSeries;
                Chart.Title = measurementControlDataInfo.SelectedPosition.Name + " Height Scan data";
                // A trace without intermediate series shows its single DataSeries instead; for
                // position "P3" and trace number 2 the title becomes "P3 Trace 2".
                if (xyDataSeriesList == null)
                {
                    xyDataSeriesList = new() { measurementPositionTraceData.DataSeries };
                    Chart.Title = measurementControlDataInfo.SelectedPosition.Name + " Trace " + measurementPositionTraceData.Number.ToString();
                }
            }

            ModuleController.DisplayDataInChart(Chart, xyDataSeriesList, false, refresh);

            return xyDataSeriesList;
        }
    }
}
