/*
 * Drives the site VSWR measurement view: the constructor wires the settings, control and
 * chart-control components to one SiteVSWRImpl and subscribes to its measurement logic's start,
 * sweep, result and stop events. During a run, each sweep's points accumulate in a live series
 * drawn on the measurement chart, and a finished sweep starts a new series, so each sweep stays a
 * separate curve. Trace and setup changes go through RecalculateResults, position changes through
 * UpdateMeasurementTableData, and frequency and parameter changes through DisplayCurrentData, and
 * all of these redraw whichever chart tab is selected. The tab found at layout index 1 at
 * construction is kept in the layout only while measurement data exists, as checked on each table
 * update. Layout and chart view state are saved to and restored from XML files and the
 * measurement's UiState.
 */
using Xceed.Wpf.AvalonDock.Layout;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Elvadex.Common.Data;
using Elvadex.Gui.Charting;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.Charting;
using Elvadex.MeasurementModules.Gui.MeasurementControl;
using Elvadex.MeasurementModules.Gui.Settings;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using System.Windows.Controls.Primitives;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementModules.SiteVSWR.Measurement_Logic;
using Elvadex.MeasurementModules.SiteVSWR.Measurement_Setup;
using Elvadex.MeasurementModules.SiteVSWR.Measurement_Logic.Settings;

namespace Elvadex.MeasurementModules.SiteVSWR.Gui
{
	/// <inheritdoc cref="UserControl" />
	/// <summary>
	/// Interaction logic for MeasurementGui.xaml
	/// </summary>
	public partial class MeasurementGui : UserControl
	{
	#region Properties

		/// <summary>
		/// Tab taken from layout index 1 at construction and kept here, so it can be removed while
		/// there is no data and re-inserted at the same index later.
		/// </summary>
		private readonly LayoutContent displayTableTabItem;
		/// <summary>
		/// Measurement whose logic, settings, instruments and UiState back every handler, and which
		/// is handed to the child controls.
		/// </summary>
		private readonly SiteVSWRImpl Measurement;
		/// <summary>
		/// Series that receives the points of the sweep in progress; it is replaced after each
		/// finished sweep.
		/// </summary>
		private FrequencyLogMagnitudeSeries photonotDisplaySeries;
		/// <summary>
		/// Every sweep series of the current run, in sweep order; created anew when a measurement
		/// starts.
		/// </summary>
		private List<XYDataSeries> chartSeriesList;

		#endregion

		#region Constructor		

		public MeasurementGui( SiteVSWRImpl impl )
		{
			InitializeComponent();

			// Captured before any data check runs, so the same tab object can later be removed and
			// re-inserted.
			displayTableTabItem = MeasurementDisplayLayout.Children[1];

			MeasurementChart.Chart.YAxisRangeMaxHold = true;

			Measurement = impl;

			// The handler also runs once for the current selection, so the measurement events are
			// hooked before any setup change happens.
			impl.MeasurementSetups.SetupSelectionChanged += OnSetupSelectionChanged;

			OnSetupSelectionChanged( impl.MeasurementSetups.Selected );

			this.MeasurementSettingControl.FrequencyRangeControl.StartFrequencyValueChanged += this.OnStartFrequencyValueChanged;

			this.MeasurementSettingControl.FrequencyRangeControl.StopFrequencyValueChanged += this.OnStopFrequencyValueChanged;

			this.MeasurementSettingControl.ParameterValueChanged += this.OnParameterChanged;

			this.MeasurementSettingControl.MeasurementSetupChanged += this.OnMeasurementSetupChanged;

			// One handler instance is shared by the positions and traces controls.
			var handleer = new DataHandler( Measurement );

			MeasurementControlComponent.MeasurementPositionsControl.MeasurementControlDataChanged += OnMeasurementPositionChanged;

			MeasurementControlComponent.MeasurementPositionsControl.DataHandler = handleer;			

			MeasurementControlComponent.MeasurementTracesControl.MeasurementControlDataChanged += OnMeasurementPositionChanged;

			MeasurementControlComponent.MeasurementTracesControl.DataHandler = handleer;			

			MeasurementControlComponent.MeasurementTracesControl.ActiveTraceChanged += OnTraceChanged;

			MeasurementControlComponent.MeasurementTimelineControl.MeasurementControlDataChanged += OnMeasurementPositionChanged;

			// Table edits are allowed only in advanced mode.
			ChartControlComponent.IsDataTableReadOnly = !Measurement.IsAdvancedMode;

			ChartControlComponent.MeasurementDataChaged += OnChartMeasurementDataChanged;

			UpdateUI();

			// Start and stop are read in MHz and converted to the measurement's global frequency
			// unit, which the axis unit label below also shows.
			decimal frequencystart = MeasurementSettings.FrequencyRange.Start.Magnitude.GetValue( FrequencyUnit.MHz ).Value;

			decimal frequencyStop = MeasurementSettings.FrequencyRange.Stop.Magnitude.GetValue( FrequencyUnit.MHz ).Value;

			MeasurementChart.Chart.XAxisMin = Measurement.GetFrequencyInGlobalUnit( frequencystart, FrequencyUnit.MHz );

			MeasurementChart.Chart.XAxisMax = Measurement.GetFrequencyInGlobalUnit( frequencyStop, FrequencyUnit.MHz );

			MeasurementChart.Chart.XAxisLabel = "Frequency";

			MeasurementChart.Chart.XAxisUnit = Measurement.UiState.FrequencyUnit.ToString();

			TracesDataChart.Chart.YAxisMin = 0.0;

			( MeasurementChart ).DataRefresh += OnChartDataRefresh;

			( TracesDataChart ).DataRefresh += OnChartDataRefresh;
		}

		/// <summary>
		/// Each event is unsubscribed before it is subscribed, so repeated calls leave exactly one
		/// handler per event instead of adding duplicates.
		/// </summary>
		private void OnSetupSelectionChanged( MeasurementSetup setup )
		{
			MeasurementControlComponent.Measurement = Measurement;

			Measurement.MeasurementLogic.MeasurementStarted -= OnMeasurementStarted;
			Measurement.MeasurementLogic.MeasurementStarted += OnMeasurementStarted;

			// ScanLogic casts the measurement logic to FrequencyScanLogic; a logic of another type
			// throws here.
			ScanLogic.SweepDataAvailable -= OnSweepDataAvailable;
			ScanLogic.SweepDataAvailable += OnSweepDataAvailable;

			ScanLogic.SweepFinished -= OnSweepFinished;
			ScanLogic.SweepFinished += OnSweepFinished;

			Measurement.MeasurementLogic.ResultsCalculated -= OnResultsCalculated;
			Measurement.MeasurementLogic.ResultsCalculated += OnResultsCalculated;

			Measurement.MeasurementLogic.MeasurementStopped -= OnMeasurementStopped;
			Measurement.MeasurementLogic.MeasurementStopped += OnMeasurementStopped;
		}

		/// <summary>
		/// Recalculates with a fresh DataHandler and then shows the results table on the UI thread.
		/// </summary>
		private void RecalculateResults()
		{
			DataHandler dataHandler = new DataHandler( this.Measurement );

			dataHandler.RecalculateResults( true );

			this.OnResultsCalculated();
		}

		private void OnTraceChanged()
		{
			RecalculateResults();
		}

		private void OnMeasurementSetupChanged( int setupIndex )
		{
			RecalculateResults();
		}

		private void OnStartFrequencyValueChanged( IDeviceParameter parameter )
		{
			if (parameter is FrequencyParameter)
			{
				this.DisplayCurrentData();
			}
		}

		private void OnStopFrequencyValueChanged( IDeviceParameter parameter )
		{
			if (parameter is FrequencyParameter)
			{
				this.DisplayCurrentData();
			}
		}

		/// <summary>
		/// A null parameter triggers a full redraw; an "S-Parameter" change only needs new Y-axis
		/// naming.
		/// </summary>
		private void OnParameterChanged( IDeviceParameter parameter )
		{
			if (parameter == null)
			{
				this.DisplayCurrentData();
			}
			else if (parameter.Name == "S-Parameter")
			{
				this.UpdateChartMagnitudeName();
			}
		}

	#endregion

	#region Members

		#region Measurement

		private MeasurementData<XYDataSeries> MeasurementData => ScanLogic.MeasurementData;

		private FrequencyScanLogic<MeasurementSettings> ScanLogic => (FrequencyScanLogic<MeasurementSettings>)Measurement.MeasurementLogic;

		private MeasurementSettings MeasurementSettings => Measurement.MeasurementLogic.MeasurementSettings;

		/// <summary>
		/// Invoke is synchronous, so the calling thread waits until the table has been updated on
		/// the UI thread.
		/// </summary>
		public void OnResultsCalculated()
		{
			var dispatcher = this.Dispatcher;

			if ( dispatcher != null )
			{
				dispatcher.Invoke( new Action( ShowResultsTable ) );
			}
		}

		private void ShowResultsTable()
		{
			UpdateMeasurementTableData();

			// IndexOf gives -1 while the tab has been removed for lack of data, and the selection
			// is then left unchanged.
			int tableIndex = this.MeasurementDisplayLayout.Children.IndexOf( this.displayTableTabItem );

			if ( tableIndex >= 0 )
			{
				this.MeasurementDisplayLayout.SelectedContentIndex = tableIndex;
			}
		}

		private void OnMeasurementStarted()
		{
			var dispatcher = this.Dispatcher;
			
			if ( dispatcher != null )
			{
				dispatcher.Invoke( new Action( PrepareMeasurementDisplay ) );
			}
		}

		/// <summary>
		/// Resets the sweep list and live series for a new run, titles the chart after the selected
		/// position and brings the measurement chart to the front with Y-axis max hold.
		/// </summary>
		private void PrepareMeasurementDisplay()
		{
			chartSeriesList = new List<XYDataSeries>();
			photonotDisplaySeries = CreateMeasurementDisplaySeries();
			UpdateUI();

			MeasurementChart.Chart.Title = MeasurementControlComponent.MeasurementControlDataInfo.SelectedPosition.Name;

			MeasurementDisplayLayout.SelectedContentIndex = 0;
			MeasurementChart.Chart.YAxisRangeMaxHold = true;
		}

		private void OnChartDataRefresh( List<XYDataSeries> dataseries )
		{
			ChartControlComponent.Data = dataseries;
		}

		/// <summary>
		/// Appends the batch to the live series; on the first batch of a sweep the series gets the
		/// current antenna distance as its name and joins the list, so later batches of the same
		/// sweep only extend it. All series are then redrawn together.
		/// </summary>
		private void OnSweepDataAvailable( FrequencyLogMagnitudeItem[] data )
		{
			foreach ( FrequencyLogMagnitudeItem item in data )

			{
				photonotDisplaySeries.Add( item );
			}

			if ( !chartSeriesList.Contains( photonotDisplaySeries ) )
			{
				photonotDisplaySeries.Name = FrequencyDistanceScanLogic<MeasurementSettings>.FormatDistance( MeasurementControlComponent.CurrentAntennaDistance );

				chartSeriesList.Add( photonotDisplaySeries );
			}

			MeasurementChart.Chart.Title = "Distance Sweeps";

			ModuleController.DisplayDataInChart( MeasurementChart.Chart, chartSeriesList );
		}
		

		/// <summary>
		/// Hands the accumulated series to the chart control, then starts a fresh series so the
		/// next sweep is added as a new curve; after three sweeps the list holds three series.
		/// </summary>
		private void OnSweepFinished()
		{
			Dispatcher?.Invoke( () => ChartControlComponent.Data = chartSeriesList );

			photonotDisplaySeries = CreateMeasurementDisplaySeries();
		}

		private void OnMeasurementStopped( Exception exc )
		{
			// Releasing max hold lets the Y axis rescale to the data again once the run has ended.
			MeasurementChart.Chart.YAxisRangeMaxHold = false;

			Dispatcher?.Invoke( new System.Windows.Forms.MethodInvoker( UpdateUI ) );
		}

		public void UpdateUI()
		{
			MeasurementSettingControl.MeasurementImpl = Measurement;

			DevicesControl.DeviceParameterGetter = MeasurementSettings;

			DevicesControl.Instruments = Measurement.Instruments;

			UpdateMeasurementTableData();
		}
		
		/// <summary>
		/// Serializes the docking manager's current layout to the given file.
		/// </summary>
		public void SaveLayout(string file)
		{
			var serializer = new XmlLayoutSerializer(DockingManager);
			serializer.Serialize(file);
		}
		
		public void LoadLayout(string file)
		{
			var serializer = new XmlLayoutSerializer(DockingManager);
			serializer.Deserialize(file);
		}

		public void LoadGUIState()
		{
			// A saved index beyond the tabs present (the Traces tab is removed while empty) shows the
			// first tab.
			if ( Measurement.UiState.ChartViewIndex >= MeasurementDisplayLayout.ChildrenCount )
			{
				MeasurementDisplayLayout.SelectedContentIndex = 0;
				return;
			}
			// The selected content is cast directly to IChartDrawing, so the saved index must
			// point to a chart tab.
			MeasurementDisplayLayout.SelectedContentIndex = Measurement.UiState.ChartViewIndex;
			IChartDrawing chartDrawing = (IChartDrawing)MeasurementDisplayLayout.SelectedContent.Content;
			chartDrawing.Chart.XAxisLog = Measurement.UiState.XLogChart;
			chartDrawing.Chart.YAxisLog = Measurement.UiState.YLogChart;
			chartDrawing.Chart.Refresh();
		}

		public void SaveGUIState()
		{
			// The log-axis flags are stored only when the visible tab is a chart; the index is
			// stored in every case.
			Measurement.UiState.ChartViewIndex = MeasurementDisplayLayout.SelectedContentIndex;
			IChartDrawing chartDrawing = GetCurrentVisibleChartSeq();
			if ( chartDrawing != null )
			{
				Measurement.UiState.XLogChart = chartDrawing.Chart.XAxisLog;
				Measurement.UiState.YLogChart = chartDrawing.Chart.YAxisLog;
			}
		}

		#endregion

	#region MeasurementDataChanged

		private void UpdateChartMagnitudeName()
		{
			// The unit comes from the instruments and settings through the shared helper, and
			// Refresh applies the new axis naming.
			KeyValuePair<string, string> magnitudeNameAndUnit = Elvadex.MeasurementModules.Gui.Utils.GetMagnitudeNameAndUnit( Measurement.Instruments, MeasurementSettings );

			MeasurementChart.Chart.YAxisLabel = magnitudeNameAndUnit.Key;

			MeasurementChart.Chart.YAxisLabel = "Level";

			MeasurementChart.Chart.YAxisUnit = magnitudeNameAndUnit.Value;

			MeasurementChart.Chart.Refresh();
		}

		/// <summary>
		/// Position, trace and timeline edits all refresh the table data and redraw.
		/// </summary>
		private void OnMeasurementPositionChanged( MeasurementControlDataInfo measurementControlDataInfo )
		{
			UpdateMeasurementTableData();
		}

		private void OnChartMeasurementDataChanged()
		{
			// Redraws the visible chart first, then recalculates the results from the changed
			// data.
			RedrawCurrentChart();

			new DataHandler( Measurement ).RecalculateResults( true );
		}

		/// <summary>
		/// Reacts only to tab selection changes with a selected tab; a tab that is not a chart is
		/// ignored.
		/// </summary>
		private void OnDisplayLayoutPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			if ( e.PropertyName != "SelectedContentIndex" || MeasurementDisplayLayout.SelectedContent == null )
			{
				return;
			}

			IChartDrawing sequence = GetCurrentVisibleChartSeq();

			if ( sequence == null )
			{
				return;
			}

			// Keeps the control component's data view in step with the chart on display before
			// redrawing.
			if ( sequence == MeasurementChart )
			{
				MeasurementControlComponent.SetDataView( MeasurementDataChartViewEnum.Measurement );
			}
			else if ( sequence == TracesDataChart )
			{
				MeasurementControlComponent.SetDataView( MeasurementDataChartViewEnum.Traces );
			}

			DisplayCurrentData();
		}

		/// <summary>
		/// Points the chart control at the visible chart, sets its X range from the settings'
		/// frequency range in the global unit, draws the data and passes the drawn series to the
		/// chart control.
		/// </summary>
		protected void DisplayCurrentData()
		{
			IChartDrawing sequence = GetCurrentVisibleChartSeq();

			if ( sequence == null )
			{
				return;
			}

			ChartControlComponent.Chart = sequence.Chart;

			sequence.Chart.XAxisMin = Measurement.GetFrequencyInGlobalUnit(
				MeasurementSettings.FrequencyRange.Start.Magnitude );

			sequence.Chart.XAxisMax = Measurement.GetFrequencyInGlobalUnit(
				MeasurementSettings.FrequencyRange.Stop.Magnitude );

			if ( sequence == TracesDataChart )            
			{
				// Only the traces chart gets the limit lines as extra series, through a getter
				// called while drawing.
				this.TracesDataChart.AdditionalDataGetter = () => GetLimitsChartSeries();

				this.ChartControlComponent.Data = this.TracesDataChart.Draw( this.MeasurementData, this.MeasurementControlComponent.MeasurementControlDataInfo, true );
			}
			else
			{
				ChartControlComponent.Data = sequence.Draw( this.MeasurementData, this.MeasurementControlComponent.MeasurementControlDataInfo, true );
			}
		}

		private void RedrawCurrentChart()
		{
			IChartDrawing sequence = GetCurrentVisibleChartSeq();

			if ( sequence != null )
			{
				sequence.Draw( this.MeasurementData, this.MeasurementControlComponent.MeasurementControlDataInfo, true );
			}
		}

		/// <summary>
		/// Builds the limit series from the frequency range, segments and limits; when more than
		/// one comes back the first is dropped, so three series become two, while a single series
		/// is kept.
		/// </summary>
		private List<ChartSeries> GetLimitsChartSeries()
		{
			var limitSeries = ModuleController.GetLimitsChartSeries(
				this.MeasurementSettings.FrequencyRange,
				this.MeasurementSettings.FrequencySegments,
				this.MeasurementSettings.Limits,
				null );
			
			if (limitSeries.Count > 1)
			{
				limitSeries.RemoveAt(0);
			}
			
			return limitSeries;
		}

		/// <summary>
		/// Returns null during construction before Measurement is assigned, when nothing is
		/// selected, or when the selected tab is not a chart.
		/// </summary>
		private IChartDrawing GetCurrentVisibleChartSeq()
		{
			if ( MeasurementDisplayLayout != null && Measurement != null )
			{
				return MeasurementDisplayLayout.SelectedContent?.Content as IChartDrawing;
			}

			return null;
		}

		private void UpdateMeasurementTableData()
		{
			// The selected position's Id must parse as a SiteVSWRPositions value; Enum.Parse
			// throws otherwise.
			this.MeasurementControlComponent.MeasurementLayout.SelectedPosition = (SiteVSWRPositions)Enum.Parse(
				typeof( SiteVSWRPositions ),
				this.MeasurementControlComponent.MeasurementPositionsControl.MeasurementControlDataInfo.SelectedPosition.Id );

			this.UpdateChartMagnitudeName();

			// The tab is re-inserted at index 1 so its place matches the position saved in
			// ChartViewIndex.
			if ( this.MeasurementData.IsEmpty() == false )
			{
				if ( this.MeasurementDisplayLayout.Children.Contains( this.displayTableTabItem ) == false )
				{
					this.MeasurementDisplayLayout.Children.Insert( 1, this.displayTableTabItem );
				}
			}
			else
			{
				if ( this.MeasurementDisplayLayout.Children.Contains( this.displayTableTabItem ) )
				{
					this.MeasurementDisplayLayout.Children.Remove( this.displayTableTabItem );
				}
			}
			// Redraws after the tab set may have changed, so the chart reflects the current
			// selection.
			this.DisplayCurrentData();
		}

		#endregion

	#region Charts

		/// <summary>
		/// Every series starts with the same name and Y label; OnSweepDataAvailable renames it
		/// after the antenna distance once it is added to the sweep list.
		/// </summary>
		private FrequencyLogMagnitudeSeries CreateMeasurementDisplaySeries()
        {
            FrequencyLogMagnitudeSeries series = new FrequencyLogMagnitudeSeries( "Measurement Data" );
            series.YLabel = "Attenuation";
           
            return series;
        }

		#endregion

	#endregion
	}
}
