/*
 * Draws raw trace series, rather than result series, on a frequency-series chart panel after the
 * base panel has drawn. If the base sets ChartDrawing, its result stands and nothing more is
 * drawn. Otherwise series are picked by view, the selected one is drawn bold, and
 * AdditionalDataGetter's series are appended before one final refresh.
 */
using System;
using System.Collections.Generic;
using Elvadex.Common.Data;
using Elvadex.Gui.Charting;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.Gui.MeasurementControl;

namespace Elvadex.MeasurementModules.Gui.Charting
{
	public class TraceDataChartPanel : FrequencySeriesChartPanel
	{
		public Func<List<ChartSeries>> AdditionalDataGetter { get; set; }

		public override List<XYDataSeries> Draw(MeasurementData<XYDataSeries> data,
		                                        MeasurementControlDataInfo measurementControlDataInfo,
		                                        bool refresh = true)
		{
			// The base draw always runs with its default refresh, whatever value was passed in.
			List<XYDataSeries> series = base.Draw(data, measurementControlDataInfo);
			if (ChartDrawing != null)
			{
				return series;
			}

			if (measurementControlDataInfo == null)
			{
				measurementControlDataInfo = new MeasurementControlDataInfo();
				measurementControlDataInfo.SelectedPosition = data.CurrentPosition;
			}

			List<XYDataSeries> serie = new List<XYDataSeries>();
			int[] selectedSerieIndices=null;

			string title = ChartTitle;
			// With null data the list stays empty and the title unchanged, so the chart is drawn
			// with no main series.
			if (data != null)
			{
				if (measurementControlDataInfo.View == MeasurementDataControlView.Positions)
				{
					DisplayData displayData = GetPositionsActiveTracesData();
					serie = displayData.DataSeries;
					if (displayData.SelectedIndex != -1)
					{
						selectedSerieIndices = new[] { displayData.SelectedIndex };
					}
				}
				else if (measurementControlDataInfo.View == MeasurementDataControlView.Traces ||
				         measurementControlDataInfo.View == MeasurementDataControlView.Timeline)
				{
					serie = measurementControlDataInfo.SelectedPosition.GetTracesData();
					if (measurementControlDataInfo.SelectedTrace != null)
					{
						// The selected trace's raw DataSeries is looked up in the position's trace
						// list to find its bold index.
						selectedSerieIndices = new[] { serie.IndexOf(measurementControlDataInfo.SelectedTrace.DataSeries) };
					}

					title = title + " - " + measurementControlDataInfo.SelectedPosition.Name;
				}
			}

			// The refresh is deferred so the chart redraws once, after the extra series are added.
			if (AdditionalDataGetter != null)
			{
				refresh = false;
			}

			Chart.Title = title;

			ModuleController.DisplayDataInChart(Chart, serie, false, refresh,
			                                    drawBoldIndexes: selectedSerieIndices);
			if (AdditionalDataGetter != null)
			{
				Chart.Data.AddRange(AdditionalDataGetter.Invoke());
				Chart.Refresh();
			}

			return serie;
		}
	}
}
