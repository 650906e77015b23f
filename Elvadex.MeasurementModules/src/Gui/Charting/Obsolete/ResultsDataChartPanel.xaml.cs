/*
 * Draws a measurement's results into the panel's line chart, passes the index of the chosen series
 * for highlighting, and returns the list it drew. In Positions view the marked series is the
 * selected position's active trace among all positions; in Traces or Timeline view it is the
 * selected trace among that position's traces. ChartTitle is kept in its own field and copied to
 * the chart on each Draw.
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
    /// Interaction logic for ResultsDataChartPanel.xaml
    /// </summary>
    public partial class ResultsDataChartPanel : UserControl, IChartDrawing
    {
        string? _chartTitle;
        public string? ChartTitle { get { return _chartTitle; } set { _chartTitle = value; } }
        public LineChart Chart => (LineChart)ChartPanel.Chart;

        public ResultsDataChartPanel()
        {
            InitializeComponent();
        }

        public List<XYDataSeries>? Draw(MeasurementData<XYDataSeries> data, MeasurementControlDataInfo? measurementControlDataInfo, bool refresh = true)
        {
            if (measurementControlDataInfo == null)
            {
                // Missing control info is replaced by one that selects the current position,
                // keeping whatever View the new object starts with.
                measurementControlDataInfo = new();
                measurementControlDataInfo.SelectedPosition = data.CurrentPosition;
            }

            List<XYDataSeries> xyDataSeriesList = new();
            // Stays null when no trace is chosen or the view matches neither branch, so no index
            // is passed for highlighting.
            int[]? highlightIndexes = null;
            string? title = ChartTitle;

            if (measurementControlDataInfo.View == MeasurementDataControlView.Positions)
            {
                xyDataSeriesList = data.GetPositionsActiveTracesResultsData();
                if (measurementControlDataInfo.SelectedPosition.ActiveTrace != null)
                {
                    // IndexOf gives -1 when this ResultData is not in the list, and that -1 is
                    // passed on unchanged.
                    highlightIndexes = new int[] { xyDataSeriesList.IndexOf(measurementControlDataInfo.SelectedPosition.ActiveTrace.ResultData) };
                }
            }
            else if (measurementControlDataInfo.View == MeasurementDataControlView.Traces || measurementControlDataInfo.View == MeasurementDataControlView.Timeline)
            {
                xyDataSeriesList = measurementControlDataInfo.SelectedPosition.GetResultsData();
                if (measurementControlDataInfo.SelectedTrace != null)
                {
                    highlightIndexes = new int[] { xyDataSeriesList.IndexOf(measurementControlDataInfo.SelectedTrace.ResultData) };
                }
                // A null ChartTitle counts as empty, so position "P3" gives the title " - P3".
                title += " - " + measurementControlDataInfo.SelectedPosition.Name;
            }

            Chart.Title = title;
            ModuleController.DisplayDataInChart(Chart, xyDataSeriesList, false, refresh, highlightIndexes);

            return xyDataSeriesList;
        }
    }
}
