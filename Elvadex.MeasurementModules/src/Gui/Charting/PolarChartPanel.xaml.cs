/*
 * Draws polar charts of measurement series, choosing which series to show from the control's view
 * and the ResultsToShow string. Draw keeps its data and control info in fields. Refresh reuses
 * them to redraw, and the GetPositions helpers read them to build one series per position. The
 * selected series is passed to the chart as a bold index. Extra series from AdditionalDataGetter
 * are appended after the main ones, followed by a single refresh.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Gui.Charting;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.Gui.MeasurementControl;

namespace Elvadex.MeasurementModules.Gui.Charting
{
	/// <summary>
	/// PolarChartPanel.xaml 的交互逻辑
	/// </summary>
	public partial class PolarChartPanel
	{
		/// <summary>
		/// Raised by Refresh with the series list that Draw returned.
		/// </summary>
		public event DataChangedHandler<List<XYDataSeries>> DataRefresh;

		/// <summary>
		/// Data from the last Draw call, which Refresh draws again.
		/// </summary>
		protected MeasurementData<XYDataSeries> _data;
		/// <summary>
		/// Stored exactly as passed, even when null, so in that case the GetPositions helpers find
		/// no selected position and report no selected index.
		/// </summary>
		protected MeasurementControlDataInfo _measurementControlDataInfo;

		public PolarChartPanel()
		{
			InitializeComponent();
		}

		public PolarChart Chart => (PolarChart)PolarChart.Child;

		/// <summary>
		/// When set, overrides the colour of each active position's series, but only for positions
		/// whose TracesColor is not empty.
		/// </summary>
		public Func<MeasurementPositionData<XYDataSeries>, Color> PositionSerieColorGetter { get; set; }

		public string ChartTitle { get; set; }

		public Func<List<ChartSeries>> AdditionalDataGetter { get; set; }

		/// <summary>
		/// Accepts "ResultsData1", "ResultsData2" and, in the Positions view only, "AuxiliaryData".
		/// Any other value, null included, falls back to the default result data.
		/// </summary>
		public string ResultsToShow { get; set; }

		public List<XYDataSeries> Draw(MeasurementData<XYDataSeries> data,
		                               MeasurementControlDataInfo measurementControlDataInfo, bool refresh = true)
		{
			_data                     = data;
			_measurementControlDataInfo = measurementControlDataInfo;
			if (measurementControlDataInfo == null)
			{
				// The default info lives only for this call and selects the data's current
				// position.
				measurementControlDataInfo = new MeasurementControlDataInfo();
				measurementControlDataInfo.SelectedPosition = data.CurrentPosition;
			}

			List<XYDataSeries> series = new List<XYDataSeries>();
			int[] selectedSerieIndices=null;

			string title = ChartTitle;
			
			if (measurementControlDataInfo.View == MeasurementDataControlView.Positions)
			{
				// Auxiliary data carries no selected index, so nothing is drawn bold on this path.
				if (ResultsToShow == "AuxiliaryData")
				{
					series = GetPositionsAuxiliaryData<XYDataSeries>();
				}
				else
				{
					var displayData = ResultsToShow switch
					                  {
						                  "ResultsData1" => GetPositionsActiveTracesResultsData1(),
						                  "ResultsData2" => GetPositionsActiveTracesResultsData2(),
						                  _              => GetPositionsActiveTracesResultsData()
					                  };
					series = displayData.DataSeries;
					if (displayData.SelectedIndex != -1)
					{
						selectedSerieIndices = new[] { displayData.SelectedIndex };
					}
				}
			}
			else if (measurementControlDataInfo.View == MeasurementDataControlView.Traces ||
			         measurementControlDataInfo.View == MeasurementDataControlView.Timeline)
			{
				series = ResultsToShow switch
				         {
					         "ResultsData1" => measurementControlDataInfo.SelectedPosition.GetResultsData1(),
					         "ResultsData2" => measurementControlDataInfo.SelectedPosition.GetResultsData2(),
					         _              => measurementControlDataInfo.SelectedPosition.GetResultsData()
				         };
				if (measurementControlDataInfo.SelectedTrace != null)
				{
					// ResultsDataFor picks the same kind of result from the selected trace that
					// the switch above took from the position, so IndexOf searches like for like.
					selectedSerieIndices = new[] { series.IndexOf(ResultsDataFor(measurementControlDataInfo.SelectedTrace)) };
				}

				// For example, title "Phase" and position "P1" give "Phase - P1".
				title = title + " - " + measurementControlDataInfo.SelectedPosition.Name;
			}

			// With extra series, the chart's own refresh is skipped so that it refreshes once,
			// after they are appended below.
			if (AdditionalDataGetter != null)
			{
				refresh = false;
			}

			Chart.Title = title;

			ModuleController.DisplayDataInChart(Chart, series, false, refresh,
			                                    drawBoldIndexes: selectedSerieIndices);
			if (AdditionalDataGetter != null)
			{
				Chart.Data.AddRange(AdditionalDataGetter.Invoke());
				Chart.Refresh();
			}

			return series;
		}

		/// <summary>
		/// Keep these cases in step with the switch in Draw, or the selected trace will not be
		/// found in the series list.
		/// </summary>
		private XYDataSeries ResultsDataFor(MeasurementPositionTraceData<XYDataSeries> o) => ResultsToShow switch
		                                                                                     {
			                                                                                     "ResultsData1" =>
				                                                                                     o.ResultsData1,
			                                                                                     "ResultsData2" =>
				                                                                                     o.ResultData2,
			                                                                                     _ =>
				                                                                                     o.ResultData
		                                                                                     };

		/// <summary>
		/// Redraws from the stored arguments with the default refresh, then passes the resulting
		/// series to DataRefresh subscribers.
		/// </summary>
		public void Refresh()
		{
			List<XYDataSeries> series = Draw(_data, _measurementControlDataInfo);
			DataRefresh?.Invoke(series);
		}

		/// <summary>
		/// Walks the positions in order and keeps only active positions whose getter returns a
		/// series. The selected index is the list count just before the add. For example, with A
		/// active, B inactive and C active and selected, C gets index 1.
		/// </summary>
		protected DisplayData GetPositionsActiveTracesData(Func<MeasurementPositionData<XYDataSeries>,XYDataSeries> seriesGetter)
		{
			List<XYDataSeries> series = new List<XYDataSeries>();
			int selectedSerieIndex = -1;
			foreach (MeasurementPositionData<XYDataSeries> position in _data.PositionsData)
			{
				XYDataSeries serie = seriesGetter(position);
				if (position.Active && serie != null)
				{
					if (position == _measurementControlDataInfo?.SelectedPosition)
					{
						selectedSerieIndex = series.Count;
					}

					XYDataSeries xyDataSeries = serie;
					series.Add(xyDataSeries);
					// An empty TracesColor leaves the series' own colour untouched, even when
					// PositionSerieColorGetter is set.
					if (!position.TracesColor.IsEmpty)
					{
						if (PositionSerieColorGetter != null)
						{
							xyDataSeries.Color = PositionSerieColorGetter(position);
						}
						else
						{
							xyDataSeries.Color = position.TracesColor;
						}
					}
				}
			}

			return new DisplayData(series, selectedSerieIndex);
		}

		protected DisplayData GetPositionsActiveTracesData()
		{
			return GetPositionsActiveTracesData(position => position.ActiveTrace?.DataSeries);
		}

		protected DisplayData GetPositionsActiveTracesResultsData()
		{
			return GetPositionsActiveTracesData(position => position.ActiveTrace?.ResultData);
		}

		protected DisplayData GetPositionsActiveTracesResultsData1()
		{
			return GetPositionsActiveTracesData(position => position.ActiveTrace?.ResultsData1);
		}

		protected DisplayData GetPositionsActiveTracesResultsData2()
		{
			return GetPositionsActiveTracesData(position => position.ActiveTrace?.ResultData2);
		}

		/// <summary>
		/// SelectedIndex is -1 when the selected position added no series.
		/// </summary>
		protected class DisplayData
		{
			public readonly List<XYDataSeries> DataSeries;
			public readonly int SelectedIndex;

			public DisplayData(List<XYDataSeries> dataSeries, int selectedIndex)
			{
				DataSeries    = dataSeries;
				SelectedIndex = selectedIndex;
			}
		}
		
		/// <summary>
		/// Includes every position with auxiliary data, whether active or not. The cast through
		/// object allows any TV to be requested, but it throws InvalidCastException when the stored
		/// object is not a TV.
		/// </summary>
		public List<TV> GetPositionsAuxiliaryData<TV>()
		{
			List<TV> dataSeries = [ ];
			foreach (MeasurementPositionData<XYDataSeries> position in _data.PositionsData)
			{
				if (position.AuxiliaryData != null)
				{
					dataSeries.Add((TV)(object)position.AuxiliaryData);
				}
			}

			return dataSeries;
		}
	}
}
