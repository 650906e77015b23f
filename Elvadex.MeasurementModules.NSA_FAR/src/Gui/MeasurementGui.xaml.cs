/*
 * Shows a frequency-scan measurement as a set of docked chart tabs and keeps those tabs in step
 * with the measurement logic, the settings controls and the position/trace browser. The
 * constructor subscribes to events from the child controls and, through
 * MeasurementSetup_SetupSelectionChanged, to the logic's measurement and sweep events. Logic
 * events that touch the UI are marshalled onto the control's dispatcher. Live sweep points collect
 * in one series, which OnMeasurementStarted creates and each SweepFinished clears.
 * ShowPositionTracesTab adds or removes the result tabs depending on whether result data exists,
 * then redraws whichever chart tab is selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Elvadex.Common.Data;
using Elvadex.Gui.Charting;
using Elvadex.Hardware;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Modules;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.Charting;
using Elvadex.MeasurementModules.Gui.MeasurementControl;
using Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic.Settings;
using Elvadex.MeasurementModules.NSA_FAR.Measurement_Setup;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;


namespace Elvadex.MeasurementModules.NSA_FAR.Gui
{
	/// <summary>
	/// Interaction logic for MeasurementGui.xaml
	/// </summary>
	public partial class MeasurementGui : UserControl
	{
		#region Private fields

		/// <summary>
		/// These panels are kept so ShowPositionTracesTab can take them out of documentPane while
		/// they have no data and put the same instances back later.
		/// </summary>
		private readonly LayoutContent positionResultsPanel;
		private readonly LayoutContent tracesResultsPanel;
		private readonly LayoutContent nsaResultsPanel;
		private readonly NSA_FARImpl impl;

		/// <summary>
		/// Null until OnMeasurementStarted runs, and replaced at each start. SweepDataAvailable and
		/// SweepFinished use it, so a measurement must have started before sweep events arrive.
		/// </summary>
		private FrequencyLogMagnitudeSeries magnitudeSeries;

		#endregion

		[MethodImpl(MethodImplOptions.NoInlining)]
		public MeasurementGui(NSA_FARImpl impl)
		{
			InitializeComponent();
			// The children are taken by position before any panel is removed, so these indices
			// follow the pane's order as declared in the XAML.
			tracesResultsPanel = documentPane.Children[1];
			nsaResultsPanel = documentPane.Children[2];
			positionResultsPanel = documentPane.Children[3];
			this.impl = impl;

			impl.MeasurementSetups.SetupSelectionChanged += MeasurementSetup_SetupSelectionChanged;
			// Called once directly so the currently selected setup's logic events are hooked
			// before any selection change fires.
			MeasurementSetup_SetupSelectionChanged((MeasurementSetup) impl.MeasurementSetups.Selected);

			MeasurementSettingControl.FrequencyRangeControl.StartFrequencyValueChanged +=
				FrequencyValueChanged;
			MeasurementSettingControl.FrequencyRangeControl.StopFrequencyValueChanged +=
				StopFrequencyValueChanged;
			MeasurementSettingControl.ParameterValueChanged += ParameterValueChanged;
			MeasurementSettingControl.MeasurementSetupChanged += MeasurementSetupChanged;

			// One handler instance is shared by the positions control and the traces control.
			var handler = new DataHandler(impl);
			MeasurementControlComponent.MeasurementPositionsControl.MeasurementControlDataChanged +=
				MeasurementBrowser_SelectedPositionChanged;
			MeasurementControlComponent.MeasurementPositionsControl.DataHandler = handler;
			MeasurementControlComponent.MeasurementTracesControl.MeasurementControlDataChanged +=
				MeasurementBrowser_SelectedPositionChanged;
			MeasurementControlComponent.MeasurementTracesControl.DataHandler = handler;
			MeasurementControlComponent.MeasurementTracesControl.ActiveTraceChanged += ActiveTraceChanged;
			MeasurementControlComponent.MeasurementTimelineControl.MeasurementControlDataChanged +=
				MeasurementBrowser_SelectedPositionChanged;
			// The chart's data table can be edited only in advanced mode.
			ChartControlComponent.IsDataTableReadOnly = impl.IsAdvancedMode == false;
			ChartControlComponent.MeasurementDataChaged += ChartControlComponent_MeasurementDataChaged;

			UpdateUI();

			// The cast requires the logic's settings to be FrequencyScanMeasurementSettings,
			// otherwise it throws InvalidCastException. Both range ends are read in MHz and then
			// converted to the global unit for the axis.
			var fs = (FrequencyScanMeasurementSettings) impl.MeasurementLogic.MeasurementSettings;
			var startFrequency =
				fs.FrequencyRange.Start.Magnitude.GetValue(FrequencyUnit.MHz);
			var stopFrequency =
				fs.FrequencyRange.Stop.Magnitude.GetValue(FrequencyUnit.MHz);

			MeasurementChart.Chart.XAxisMin = impl.GetFrequencyInGlobalUnit((decimal) startFrequency, FrequencyUnit.MHz);
			MeasurementChart.Chart.XAxisMax = impl.GetFrequencyInGlobalUnit((decimal) stopFrequency, FrequencyUnit.MHz);
			MeasurementChart.Chart.XAxisLabel = "Frequency";
			MeasurementChart.Chart.XAxisUnit = impl.UiState.FrequencyUnit.ToString();

			// Add Data changed event handlers
			MeasurementChart.DataRefresh += ChartDataProviderAdapter_DataAvailable;
			// Every chart tab sends its refreshed series to the same handler, so the data table
			// always shows the data of the chart that refreshed last.
			TracesDataChart.DataRefresh += ChartDataProviderAdapter_DataAvailable;
			NSADataChart.DataRefresh += ChartDataProviderAdapter_DataAvailable;
			DSADataChart.DataRefresh += ChartDataProviderAdapter_DataAvailable;
		}

		#region Private Methods

		/// <summary>
		/// Measurement Setup has changed
		/// </summary>
		/// <param name="o"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void MeasurementSetup_SetupSelectionChanged(MeasurementSetup o)
		{
			// Each handler is removed before it is added, so repeated selection changes and the
			// direct call from the constructor leave one subscription per event on the logic.
			MeasurementControlComponent.Measurement = impl;

			// Add Data changed event handlers
			impl.MeasurementLogic.MeasurementStarted -= Results_MeasurementStarted;
			impl.MeasurementLogic.MeasurementStarted += Results_MeasurementStarted;
			impl.MeasurementLogic.MeasurementFinished -= Results_MeasurementFinished;
			impl.MeasurementLogic.MeasurementFinished += Results_MeasurementFinished;
			impl.MeasurementLogic.SweepDataAvailable -= MeasurementLogic_SweepDataAvailable;
			impl.MeasurementLogic.SweepDataAvailable += MeasurementLogic_SweepDataAvailable;
			impl.MeasurementLogic.SweepFinished -= MeasurementLogic_SweepFinished;
			impl.MeasurementLogic.SweepFinished += MeasurementLogic_SweepFinished;
			impl.MeasurementLogic.ResultsCalculated -= OnResultsCalculated;
			impl.MeasurementLogic.ResultsCalculated += OnResultsCalculated;
			impl.MeasurementLogic.MeasurementStopped -= Results_MeasurementStopped;
			impl.MeasurementLogic.MeasurementStopped += Results_MeasurementStopped;
		}

		/// <summary>
		/// Recalculates with a new DataHandler and then re-runs the tab update through
		/// OnResultsCalculated, so result tabs appear or disappear to match the new results.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RecalculateResults()
		{
			var handler = new DataHandler(impl);
			handler.RecalculateResults(true);
			OnResultsCalculated();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ActiveTraceChanged()
		{
			RecalculateResults();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void MeasurementSetupChanged(int o)
		{
			RecalculateResults();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ParameterValueChanged(IDeviceParameter o)
		{
			// A null parameter means a full redraw. An "S-Parameter" change only refreshes the
			// Y-axis label, and any other parameter is ignored.
			if (o == null)
			{
				DisplayCurrentData();
			}
			else if (o.Name == "S-Parameter")
			{
				UpdateYAxisLabel();
			}
		}

		private MeasurementData<XYDataSeries> Results { get { return impl.MeasurementLogic.MeasurementData; } }

		private Measurement_Logic.Settings.MeasurementSettings MeasurementSettings { get { return impl.MeasurementLogic.MeasurementSettings; } }

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void FrequencyValueChanged(IDeviceParameter o)
		{
			// Only frequency parameters trigger a redraw, and DisplayCurrentData then reads the
			// X-axis range back from the settings.
			if (o is FrequencyParameter)
			{
				DisplayCurrentData();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void StopFrequencyValueChanged(IDeviceParameter o)
		{
			if (o is FrequencyParameter)
			{
				DisplayCurrentData();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ChartControlComponent_MeasurementDataChaged()
		{
			// The visible chart is redrawn before the recalculation. OnResultsCalculated is not
			// called afterwards, so the set of tabs is not re-evaluated here.
			RedisplayCurrentTraces();
			var handler = new DataHandler(impl);
			handler.RecalculateResults(true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void MeasurementBrowser_SelectedPositionChanged(MeasurementControlDataInfo o)
		{
			ShowPositionTracesTab();
		}

		/// <summary>
		/// Results were calculated.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnResultsCalculated()
		{
			// Dispatcher.Invoke is synchronous, so the caller waits until the tabs are updated on
			// the UI thread.
			Dispatcher.Invoke(new Action(OnResultsCalculated2));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnResultsCalculated2()
		{
			ShowPositionTracesTab();
			// The position results panel is missing while it has no data. IndexOf then returns -1
			// and the current selection is kept.
			var index = documentPane.Children.IndexOf(positionResultsPanel);
			if (index >= 0)
			{
				documentPane.SelectedContentIndex = index;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Results_MeasurementStopped(Exception obj)
		{
			// Max-hold is turned off on the calling thread, and only the UI refresh is marshalled
			// to the dispatcher.
			MeasurementChart.Chart.YAxisRangeMaxHold = false;
			Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(UpdateUI), Array.Empty<object>());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UpdateUI()
		{
			// Passes the measurement object, its settings and its instruments to the child
			// controls, then rebuilds the tabs. The constructor and every measurement start or
			// stop go through here.
			MeasurementSettingControl.MeasurementImpl = impl;
			DevicesControl.DeviceParameterGetter = MeasurementSettings;
			DevicesControl.Instruments = impl.Instruments;
			ShowPositionTracesTab();
		}

		/// <summary>
		/// The selected position's Id is turned into text and parsed as NSAFARPositions. The text
		/// must match a member name or a numeric value, otherwise Enum.Parse throws
		/// ArgumentException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowPositionTracesTab()
		{
			((NSAMeasurementLayoutPanel) MeasurementControlComponent.MeasurementLayout).SelectedPosition =
				(NSAFARPositions) Enum.Parse(typeof(NSAFARPositions),
					MeasurementControlComponent.MeasurementPositionsControl.MeasurementControlDataInfo
						.SelectedPosition.Id.ToString());

			UpdateYAxisLabel();
			RevisePositionData();

			// The traces tab exists only while results are not empty. It is reinserted at index 1,
			// the NSA tab at index 2, and the position results tab is appended at the end, which
			// restores the declared order.
			if (documentPane.Children.Contains(tracesResultsPanel) == false)
			{
				if (!Results.IsEmpty())
				{
					documentPane.Children.Insert(1, tracesResultsPanel);
				}
			}
			else
			{
				if (Results.IsEmpty())
				{
					documentPane.Children.Remove(tracesResultsPanel);
				}
			}

			if (documentPane.Children.Contains(nsaResultsPanel) == false)
			{
				if (Results.GetPositionsActiveTracesResultsData().Count > 0)
				{
					documentPane.Children.Insert(2, nsaResultsPanel);
				}
			}
			else
			{
				if (Results.GetPositionsActiveTracesResultsData().Count <= 0)
				{
					documentPane.Children.Remove(nsaResultsPanel);
				}
			}

			if (documentPane.Children.Contains(positionResultsPanel) == false)
			{
				if (Results.GetPositionsActiveTracesResultsData1().Count > 0)
				{
					documentPane.Children.Add(positionResultsPanel);
				}
			}
			else
			{
				if (Results.GetPositionsActiveTracesResultsData1().Count <= 0)
				{
					documentPane.Children.Remove(positionResultsPanel);
				}
			}

			// Redraws after the tab set changes, because adding or removing tabs may have changed
			// the selected content.
			DisplayCurrentData();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateYAxisLabel()
		{
			KeyValuePair<string, string> nameAndUnit =
				Elvadex.MeasurementModules.Gui.Utils.GetMagnitudeNameAndUnit((DevicesCombination) impl.Instruments,
					MeasurementSettings);
			MeasurementChart.Chart.YAxisLabel = nameAndUnit.Key;
			MeasurementChart.Chart.YAxisLabel = "Level";
			// The unit comes from GetMagnitudeNameAndUnit, which derives it from the instrument
			// combination and the current settings.
			MeasurementChart.Chart.YAxisUnit = nameAndUnit.Value;
			MeasurementChart.Chart.Refresh();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RevisePositionData()
		{

		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Results_MeasurementStarted()
		{
			// Synchronous marshalling: the new series exists before this handler returns and
			// before the logic delivers sweep data.
			Dispatcher.Invoke(new Action(OnMeasurementStarted));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Results_MeasurementFinished()
		{
			// Releases the Y-axis max-hold but does not refresh the UI, unlike the stopped
			// handler.
			MeasurementChart.Chart.YAxisRangeMaxHold = false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void MeasurementLogic_SweepDataAvailable(FrequencyLogMagnitudeItem[] magnitudeItems)
		{
			// Points are appended to the series collected since the current sweep began.
			// SweepFinished empties it, so each sweep is drawn from scratch.
			for (int idx = 0; idx < magnitudeItems.Length; idx++)
			{
				var item = magnitudeItems[idx];
				magnitudeSeries.Add(item);
			}

			var seriesList = new List<XYDataSeries>();
			// The reference curve is drawn only when the current position is not the reference and
			// the reference already has at least one trace. Otherwise only the live series is
			// shown.
			if (!Results.CurrentPosition.IsReference && Results.ReferencePosition.TraceCount > 0)
			{
				var selectedSetup = (MeasurementSetup) impl.MeasurementSetups.Selected;
				// The selected setup's results calculator builds the ideal curve for the current
				// position from the reference's active trace. That curve is listed in blue ahead
				// of the black live series.
				var sourceData = (XYDataSeries) selectedSetup
					.GetResultsCalculator(Results.CurrentPosition.Id,
						Results.ReferencePosition.ActiveTrace.DataSeries,
						null)
					.GetIdealMeasurementData();
				sourceData.Color = Color.Blue;
				seriesList.Add(sourceData);
			}

			seriesList.Add(magnitudeSeries);

			ModuleController.DisplayDataInChart(MeasurementChart.Chart, seriesList);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void MeasurementLogic_SweepFinished()
		{
			magnitudeSeries.Clear();
		}

		/// <summary>
		/// Save the current layout to file
		/// </summary>
		/// <param name="file"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SaveLayout(string file)
		{
			// AvalonDock writes the docking manager's current layout as XML to the given path.
			XmlLayoutSerializer layoutSerializer = new XmlLayoutSerializer(DockingManager);
			layoutSerializer.Serialize(file);
		}

		/// <summary>
		/// Load the saved layout from file
		/// </summary>
		/// <param name="file"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LoadLayout(string file)
		{
			// Replaces the docking manager's layout with the XML read from the given path.
			XmlLayoutSerializer layoutSerializer = new XmlLayoutSerializer(DockingManager);
			layoutSerializer.Deserialize(file);
		}

		/// <summary>
		/// Restores the selected chart tab and its axis log settings from the module's GUI state. A
		/// saved tab index beyond the current tabs (result tabs are removed while empty) selects the
		/// first tab.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LoadGUIState()
		{
			if (impl.UiState.ChartViewIndex >= documentPane.ChildrenCount)
			{
				documentPane.SelectedContentIndex = 0;
				return;
			}
			documentPane.SelectedContentIndex = impl.UiState.ChartViewIndex;
			// The tab's document content must be an IChartDrawing whose chart is a LineChart. The
			// early return above skips these axis settings.
			IChartDrawing chartDrawing = (IChartDrawing)((LayoutDocument)documentPane.SelectedContent).Content;
			((LineChart)chartDrawing.Chart).XAxisLog = impl.UiState.XLogChart;
			((LineChart)chartDrawing.Chart).YAxisLog = impl.UiState.YLogChart;
			((LineChart)chartDrawing.Chart).Refresh();
		}

		/// <summary>
		/// Stores the selected chart tab and its axis log settings in the module's GUI state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SaveGUIState()
		{
			if (impl == null)
			{
				return;
			}
			impl.UiState.ChartViewIndex = documentPane.SelectedContentIndex;
			LayoutDocument document = (LayoutDocument)documentPane.SelectedContent;
			// When no document is selected, only the index is stored and the saved log settings
			// stay as they were.
			if (document != null)
			{
				IChartDrawing chartDrawing = (IChartDrawing)document.Content;
				impl.UiState.XLogChart = ((LineChart)chartDrawing.Chart).XAxisLog;
				impl.UiState.YLogChart = ((LineChart)chartDrawing.Chart).YAxisLog;
			}
		}

		#endregion

		#region Chart Display

		/// <summary>
		/// DataChart property changed
		/// </summary>
		/// <param name="o">sender</param>
		/// <param name="args">Parameters of the properties</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DataChart_PropertyChanged(object o, PropertyChangedEventArgs args)
		{
			IChartDrawing dc = null;
			switch (args.PropertyName)
			{
				// Only tab selection is handled. The NSA and DSA tabs both map to the Results view
				// of the control panel.
				case "SelectedContentIndex":
					if (documentPane.SelectedContent == null)
					{
						return;
					}

					dc = GetChartControl();
					if (dc == null)
					{
						return;
					}

					if (dc == MeasurementChart)
					{
						MeasurementControlComponent.SetDataView(MeasurementDataChartViewEnum.Measurement);
					}
					else if (dc == TracesDataChart)
					{
						MeasurementControlComponent.SetDataView(MeasurementDataChartViewEnum.Traces);
					}
					else if (dc == NSADataChart)
					{
						MeasurementControlComponent.SetDataView(MeasurementDataChartViewEnum.Results);
					}
					else if (dc == DSADataChart)
					{
						MeasurementControlComponent.SetDataView(MeasurementDataChartViewEnum.Results);
					}

					// The newly selected chart is redrawn with the current results and browser
					// selection.
					DisplayCurrentData();
					break;
			}
		}

		/// <summary>
		/// Display the current data result
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void DisplayCurrentData()
		{
			var cc = GetChartControl();
			if (cc == null || impl == null)
			{
				return;
			}

			// The data table component is pointed at the visible chart, so its edits and data
			// apply to that chart.
			ChartControlComponent.Chart = cc.Chart;
			// The X range is re-read from the settings on every draw, so frequency edits take
			// effect on the next redraw.
			cc.Chart.XAxisMin = impl.GetFrequencyInGlobalUnit(MeasurementSettings.FrequencyRange.Start.Magnitude);
			cc.Chart.XAxisMax = impl.GetFrequencyInGlobalUnit(MeasurementSettings.FrequencyRange.Stop.Magnitude);

			if (cc == DSADataChart)
			{
				// The DSA chart is drawn with refresh off and then receives limit lines built from
				// the frequency range, its segments and the configured limits. Every other chart
				// is drawn with refresh on.
				ChartControlComponent.Data = DSADataChart.Draw(Results,
					MeasurementControlComponent.MeasurementControlDataInfo, refresh: false);

				ModuleController.DisplayLimitsInChart(cc.Chart, MeasurementSettings.FrequencyRange,
					((FrequencyScanMeasurementSettings) impl.MeasurementLogic.MeasurementSettings).FrequencySegments,
					MeasurementSettings.Limits);
			}
			else
			{
				ChartControlComponent.Data = cc.Draw(Results,
					MeasurementControlComponent.MeasurementControlDataInfo, refresh: true);
			}
		}

		/// <summary>
		/// Get the current visible chart available.
		/// </summary>
		/// <returns>Current chart</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private IChartDrawing GetChartControl()
		{
			if (documentPane.SelectedContent == null || impl == null)
			{
				return null;
			}

			// Returns null for a tab whose content is not a chart drawing, and callers then skip
			// drawing.
			return documentPane.SelectedContent.Content as IChartDrawing;
		}

		/// <summary>
		/// Recompute the current traces
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RedisplayCurrentTraces()
		{
			var cc = GetChartControl();
			if (cc != null)
			{
				// The series returned by Draw is discarded here, so the data table is not updated,
				// unlike in DisplayCurrentData.
				cc.Draw(Results, MeasurementControlComponent.MeasurementControlDataInfo, refresh: true);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ChartDataProviderAdapter_DataAvailable(List<XYDataSeries> data)
		{
			// Shows the series from whichever chart raised DataRefresh in the data table
			// component.
			ChartControlComponent.Data = data;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnMeasurementStarted()
		{
			// The live chart is titled after the selected position and brought to the front.
			// Max-hold stays on until the measurement finishes or stops.
			MeasurementChart.Chart.Title =
				MeasurementControlComponent.MeasurementControlDataInfo.SelectedPosition.Name;
			documentPane.SelectedContentIndex = 0;
			MeasurementChart.Chart.YAxisRangeMaxHold = true;
			// A fresh series replaces the previous one, so points from an earlier measurement
			// never mix with the new sweeps.
			magnitudeSeries = new FrequencyLogMagnitudeSeries("Measurement Data");
			magnitudeSeries.Color = Color.Black;
			UpdateUI();
		}

		#endregion
	}
}
