/*
 * Charts result series for the measurement, but returns the base result untouched whenever the
 * base draw has set ChartDrawing. In Positions view it shows the active-trace results of the
 * positions through GetPositionsActiveTracesResultsData1. In Traces and Timeline views it shows
 * all results of the selected position and appends that position's name to the title. Any selected
 * series index is passed to ModuleController.DisplayDataInChart as the highlighted series.
 */
using System;
using System.Collections.Generic;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.Gui.MeasurementControl;

namespace Elvadex.MeasurementModules.Gui.Charting
{
    public class FieldstrengthDataChartPanel : FrequencySeriesChartPanel
    {
        public override List<XYDataSeries> Draw(MeasurementData<XYDataSeries> data, MeasurementControlDataInfo measurementControlDataInfo, bool refresh = true)
        {
            List<XYDataSeries> res = base.Draw(data, measurementControlDataInfo, true);

            // A non-null ChartDrawing means the base panel has already drawn the chart, so this
            // panel adds nothing.
            if (ChartDrawing != null)
            {
                return res;
            }

            if (measurementControlDataInfo == null)
            {
                measurementControlDataInfo = new MeasurementControlDataInfo {SelectedPosition = data.CurrentPosition};
            }

            List<XYDataSeries> seriesData = new List<XYDataSeries>();
            int[] selectedSeriesIndex = null;

            string title = ChartTitle;

            if (measurementControlDataInfo.View == MeasurementDataControlView.Positions)
            {
                DisplayData activeTracesData = GetPositionsActiveTracesResultsData1();

                seriesData = activeTracesData.DataSeries;
                // SelectedIndex of -1 means no series is selected, so the highlight array stays
                // null.
                if (activeTracesData.SelectedIndex != -1)
                {
                    selectedSeriesIndex = new int[] {activeTracesData.SelectedIndex};
                }
            }
            else if ((measurementControlDataInfo.View == MeasurementDataControlView.Traces) ||
                     (measurementControlDataInfo.View == MeasurementDataControlView.Timeline))
            {
                seriesData = measurementControlDataInfo.SelectedPosition.GetResultsData1();
                if (measurementControlDataInfo.SelectedTrace != null)
                {
                    selectedSeriesIndex = new int[] {seriesData.IndexOf(measurementControlDataInfo.SelectedTrace.ResultsData1)};
                }

                // For example, a ChartTitle of "Field" and a position named "Pos 1" give the title
                // "Field - Pos 1".
                title = title + " - " + measurementControlDataInfo.SelectedPosition.Name;
            }

            // In any other view, an empty series list is drawn under the plain ChartTitle.
            Chart.Title = title;
            ModuleController.DisplayDataInChart(Chart, seriesData, false, refresh, selectedSeriesIndex);

            return seriesData;
        }
    }
}
