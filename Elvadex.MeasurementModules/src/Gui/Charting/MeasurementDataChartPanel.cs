/*
 * Charts the intermediate series of one trace of the selected position, or the trace's own data
 * series when it has no intermediate series. As in the sibling panels, a non-null ChartDrawing
 * after the base draw ends the method with the base result. The chart is cleared and null is
 * returned when no position or active trace is selected.
 */
using System.Collections.Generic;
using Elvadex.Common.Data;
using Elvadex.Gui.Charting;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.Gui.MeasurementControl;

namespace Elvadex.MeasurementModules.Gui.Charting
{
    public class MeasurementDataChartPanel : FrequencySeriesChartPanel
    {
        /// <summary>
        /// Appended after the position name in the title when intermediate series are shown.
        /// </summary>
        public string DataTitle { get; set; }

        public override List<XYDataSeries> Draw(MeasurementData<XYDataSeries> data, MeasurementControlDataInfo measurementControlDataInfo, bool refresh = true)
        {
            List<XYDataSeries> result = base.Draw(data, measurementControlDataInfo, true);

            if (ChartDrawing != null)
            {
                return result;
            }

            // This clears the chart when the first position has no traces, but it does not return,
            // so the selection check below still runs.
            if ((data == null) || (data.PositionsData[0] == null) || (data.PositionsData[0].TraceCount == 0))
            {
                ModuleController.DisplayDataInChart(Chart, (List<XYDataSeries>)null, (int[])null);
            }

            if ((measurementControlDataInfo == null) || (measurementControlDataInfo.SelectedPosition == null) || (measurementControlDataInfo.SelectedPosition.ActiveTrace == null))
            {
                ModuleController.DisplayDataInChart(Chart, (List<XYDataSeries>)null, (int[])null);
                return null;
            }

            // An explicitly selected trace takes precedence over the position's active trace.
            MeasurementPositionTraceData<XYDataSeries> trace = measurementControlDataInfo.SelectedTrace ?? measurementControlDataInfo.SelectedPosition.ActiveTrace;

            List<XYDataSeries> seriesData = null;

            if (trace != null)
            {
                seriesData = trace.IntermediateDataSeries;
                Chart.Title = measurementControlDataInfo.SelectedPosition.Name + " " + DataTitle;

                // For example, position "P1" with trace number 3 gives the title "P1 Trace 3".
                if (seriesData == null)
                {
                    seriesData = new List<XYDataSeries>() { trace.DataSeries };
                    Chart.Title = measurementControlDataInfo.SelectedPosition.Name + " Trace " + trace.Number;
                }
            }

            // The empty index array means no series is highlighted.
            ModuleController.DisplayDataInChart(Chart, seriesData, false, refresh, new int[] {});

            return seriesData;
        }
    }
}
