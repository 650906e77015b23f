/*
 * Picks which result series to plot from the current view and the ResultsToShow string, then hands
 * them to ModuleController.DisplayDataInChart. In the Positions view it takes data gathered across
 * positions and may highlight a selected index. In the Traces or Timeline view it plots the
 * selected position's series, highlights the selected trace and adds the position name to the
 * title. Series from AdditionalDataGetter are appended afterwards.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using System.Windows.Forms;

using Elvadex.Common.Data;
using Elvadex.Gui.Charting;

using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.Gui.MeasurementControl;

namespace Elvadex.MeasurementModules.Gui.Charting
{
    public class PositionResultsDataChartPanel : FrequencySeriesChartPanel
    {
        #region Fields
        /// <summary>
        /// When set, its series are appended after the main data, and the chart refresh waits until
        /// they are added.
        /// </summary>
        private Func<List<ChartSeries>> additionalDataGetter;
        /// <summary>
        /// Recognised values are "AuxiliaryData", "ResultsData1" and "ResultsData2". Any other
        /// value, null included, selects the default result data.
        /// </summary>
        private string resultsToShow;
        #endregion
        #region Props
        public Func<List<ChartSeries>> AdditionalDataGetter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return additionalDataGetter; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { additionalDataGetter = value;  }
        }

        public string ResultsToShow
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return resultsToShow; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { resultsToShow = value; }
        }
        #endregion
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<XYDataSeries> Draw(MeasurementData<XYDataSeries> data, MeasurementControlDataInfo measurementControlDataInfo, bool refresh = true)
        {
            List<XYDataSeries> drawnData = base.Draw(data, measurementControlDataInfo);
            if (ChartDrawing != null) return drawnData;

            // With no control info, a default one is built around the data's current position, so
            // the Traces and Timeline branch can still read SelectedPosition.
            if (measurementControlDataInfo == null)
            {
                measurementControlDataInfo = new MeasurementControlDataInfo();
                measurementControlDataInfo.SelectedPosition = data.CurrentPosition;
            }

            List<XYDataSeries> dataToDraw = new List<XYDataSeries>();
            int[] indexesToHighlight = null;

            string chartTitle = ChartTitle;

            if (measurementControlDataInfo.View == MeasurementDataControlView.Positions)
            {
                if (ResultsToShow == "AuxiliaryData")
                {
                    // Auxiliary data carries no selection, so nothing is highlighted in this case.
                    dataToDraw = GetPositionsAuxiliaryData<XYDataSeries>();
                }
                else
                {
                    DisplayData displayData;
                    if (ResultsToShow == "ResultsData1") displayData = GetPositionsActiveTracesResultsData1();
                    else if (ResultsToShow == "ResultsData2") displayData = GetPositionsActiveTracesResultsData2();
                    else displayData = GetPositionsActiveTracesResultsData();
                    dataToDraw = displayData.DataSeries;
                    // A SelectedIndex of -1 means nothing is selected, so indexesToHighlight stays
                    // null and nothing is highlighted.
                    if (displayData.SelectedIndex != -1) indexesToHighlight = new[] { displayData.SelectedIndex };
                }
            }
            else if (measurementControlDataInfo.View == MeasurementDataControlView.Traces ||
                measurementControlDataInfo.View == MeasurementDataControlView.Timeline)
            {
                if (ResultsToShow == "ResultsData1") dataToDraw = measurementControlDataInfo.SelectedPosition.GetResultsData1();
                else if (ResultsToShow == "ResultsData2") dataToDraw = measurementControlDataInfo.SelectedPosition.GetResultsData2();
                else dataToDraw = measurementControlDataInfo.SelectedPosition.GetResultsData();
                // The selected trace's series, chosen by ResultsToShow, is searched for in the
                // plotted list. If it is not found, IndexOf gives -1 and that value is passed on
                // as the highlight index.
                if(measurementControlDataInfo.SelectedTrace != null) indexesToHighlight = new[] { dataToDraw.IndexOf(SelectedData(measurementControlDataInfo.SelectedTrace)) };
                // For example, a ChartTitle of "Results" and a position named "P1" give the title
                // "Results - P1".
                chartTitle += (" - " + measurementControlDataInfo.SelectedPosition.Name);
            }

            // With extra series coming, the display call must not refresh. The chart is refreshed
            // once after the extra series are added below.
            if (AdditionalDataGetter != null) refresh = false;
            Chart.Title = chartTitle;
            ModuleController.DisplayDataInChart(Chart, dataToDraw, false, refresh, indexesToHighlight);
            if (AdditionalDataGetter != null)
            {
                Chart.Data.AddRange(AdditionalDataGetter());
                Chart.Refresh();
            }
            return dataToDraw;
        }

        /// <summary>
        /// Applies the same ResultsToShow choice as the list lookup above to one trace, so the
        /// highlighted series comes from the same kind of data that is plotted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private XYDataSeries SelectedData(MeasurementPositionTraceData<XYDataSeries> o)
        {
            if (ResultsToShow == "ResultsData1") return o.ResultsData1;
            if (ResultsToShow == "ResultsData2") return o.ResultData2;
            return o.ResultData;
        }
        #endregion

        #region Constructors
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PositionResultsDataChartPanel()
        {
        }
        #endregion
    }

}
