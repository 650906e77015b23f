/*
 * Draws a measurement's results into the panel's line chart, picking the series by the view in the
 * control info, and returns the list it drew. ChartTitle lives in its own field and reaches the
 * chart only when Draw runs.
 */
#nullable enable
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.Gui.MeasurementControl;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Elvadex.MeasurementModules.Gui.Charting.Obsolete
{
    /// <summary>
    /// Interaction logic for FieldstrengthChartPanel.xaml
    /// </summary>
    public partial class FieldstrengthChartPanel : UserControl, IChartDrawing
    {
        string? _chartTitle;
        public string? ChartTitle { get { return _chartTitle; } set { _chartTitle = value; } }
        public Elvadex.Gui.Charting.LineChart Chart { get { return (Elvadex.Gui.Charting.LineChart)ChartPanel.Chart; } }

        public FieldstrengthChartPanel()
        {
            InitializeComponent();
        }

        public List<XYDataSeries>? Draw(MeasurementData<XYDataSeries> data, MeasurementControlDataInfo? measurementControlDataInfo, bool refresh = true)
        {
            if (measurementControlDataInfo == null)
            {
                // Without control info, a new one is made that selects the measurement's current
                // position; its View is whatever the new object starts with.
                measurementControlDataInfo = new();
                measurementControlDataInfo.SelectedPosition = data.CurrentPosition;
            }

            List<XYDataSeries> xyDataSeriesList = new();
            string? title = ChartTitle;

            // Any other view leaves the list empty and the title plain, and that empty list is
            // still drawn.
            if (measurementControlDataInfo.View == MeasurementDataControlView.Positions)
            {
                xyDataSeriesList = data.GetPositionsActiveTracesResultsData1();
            }
            else if (measurementControlDataInfo.View == MeasurementDataControlView.Traces || measurementControlDataInfo.View == MeasurementDataControlView.Timeline)
            {
                xyDataSeriesList = measurementControlDataInfo.SelectedPosition.GetResultsData1();
                // A null ChartTitle counts as empty here; with "Field" and position "P3" the title
                // becomes "Field - P3".
                title += " - " + measurementControlDataInfo.SelectedPosition.Name;
            }

            Chart.Title = title;
            ModuleController.DisplayDataInChart(Chart, xyDataSeriesList, false, refresh);

            return xyDataSeriesList;
        }
    }
}
