/*
 * A user control that picks which measurement series to chart based on the view in the control
 * info, titles the chart, and passes the series to ModuleController.DisplayDataInChart. Draw
 * builds a default info from the data's current position when none is given.
 */
using Elvadex.Common.Data;
using Elvadex.Gui.Charting;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.Gui.MeasurementControl;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Elvadex.MeasurementModules.Gui.Charting.Obsolete
{
    public partial class TracesDataChartPanel : UserControl, IChartDrawing
    {
        /// <summary>
        /// This is the base title. Draw appends the selected position's name in the Traces and
        /// Timeline views.
        /// </summary>
        public string ChartTitle { get; set; }

        public TracesDataChartPanel()
        {
            InitializeComponent();
        }

        public LineChart Chart => ChartPanel.Chart;

        public List<XYDataSeries> Draw(MeasurementData<XYDataSeries> data, MeasurementControlDataInfo measurementControlDataInfo, bool refresh = true)
        {
            // Without info, the data's current position becomes the selection, so data must not be
            // null in that case.
            if (measurementControlDataInfo == null)
            {
                measurementControlDataInfo = new MeasurementControlDataInfo();
                measurementControlDataInfo.SelectedPosition = data.CurrentPosition;
            }

            var positionsTraces = new List<XYDataSeries>();

            int[] showedIndex = null;

            string chartTitle = this.ChartTitle;

            // In the Positions view, one active trace per position is charted and the selected
            // position's active trace is highlighted. If it is missing from the list, IndexOf
            // gives -1, so showedIndex is {-1}.
            if (measurementControlDataInfo.View == MeasurementDataControlView.Positions)
            {
                positionsTraces = data.GetPositionsActiveTracesData();

                if (measurementControlDataInfo.SelectedPosition.ActiveTrace != null)
                {
                    showedIndex = new int[] { positionsTraces.IndexOf(measurementControlDataInfo.SelectedPosition.ActiveTrace.DataSeries) };
                }
            }
            else if (measurementControlDataInfo.View == MeasurementDataControlView.Traces ||
                     measurementControlDataInfo.View == MeasurementDataControlView.Timeline)
            {
                // The Traces and Timeline views chart every trace of the selected position. For
                // example, a selected trace at list index 2 yields showedIndex {2}.
                positionsTraces = measurementControlDataInfo.SelectedPosition.GetTracesData();

                if (measurementControlDataInfo.SelectedTrace != null)
                {
                    showedIndex = new int[] { positionsTraces.IndexOf(measurementControlDataInfo.SelectedTrace.DataSeries) };
                }

                chartTitle += " - " + measurementControlDataInfo.SelectedPosition.Name;
            }

            Chart.Title = chartTitle;

            ModuleController.DisplayDataInChart(Chart, positionsTraces, false, refresh, showedIndex);

            return positionsTraces;
        }
    }
}
