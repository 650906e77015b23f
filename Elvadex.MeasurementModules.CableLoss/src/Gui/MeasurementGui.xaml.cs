/*
 * Code-behind for the cable-loss measurement window. It connects the measurement logic's lifecycle
 * events and the settings and control panels to the charts and the docking document pane. A fresh
 * series is created when a measurement starts, filled as sweep data arrives and cleared when each
 * sweep finishes. When results are calculated, the internal results document is selected. The user
 * and internal documents are removed from the pane or put back depending on what data exists. The
 * selected chart and its axis log settings are stored in and restored from the implementation's
 * UiState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Xceed.Wpf.AvalonDock.Layout;
using Elvadex.MeasurementModules.Gui.Charting;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.Settings;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementModules.Gui.MeasurementControl;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.CableLoss;
using Elvadex.MeasurementLogic;
using Daltalix.Measurement.Plugins.CableLoss;
using Elvadex.MeasurementLogic.Modules;

namespace Elvadex.MeasurementModules.CableLoss.Gui
{
    /// <summary>
    /// Interaction logic for MeasurementGui.xaml
    /// </summary>
    public partial class MeasurementGui
    {

        #region Members

        /// <summary>
        /// Captured once at construction so the document can be removed from the pane and
        /// reinserted later without being lost.
        /// </summary>
        private readonly LayoutContent m_layoutUser;
        private readonly LayoutContent m_layoutInternal;

        private readonly CableLossImpl m_measurement;                            // Measurement implementation.


        /// <summary>
        /// Null until PrepareMeasurementView runs on MeasurementStarted; the sweep handlers
        /// dereference it, so they rely on a measurement having been started first.
        /// </summary>
        FrequencyLogMagnitudeSeries  m_series;
        #endregion

        #region Constructor/Destructor

        public MeasurementGui(CableLossImpl impl)
        {
            InitializeComponent();

            // Read before anything is removed, so the XAML pane must hold at least three
            // documents, with these two at positions 1 and 2.
            m_layoutUser = DocumentPane.Children[1];
            m_layoutInternal = DocumentPane.Children[2];

            m_measurement = impl;
            MeasurementControlComponent.Measurement = impl;

            m_measurement.MeasurementLogic.MeasurementStarted += OnMeasurementStarted;
            // The sweep-finished event goes to OnSettingFinished, which empties the live series
            // between sweeps.
            m_measurement.MeasurementLogic.SweepDataAvailable += new Elvadex.MeasurementLogic.SweepDataHandler(OnSweepDataAvailable);
            m_measurement.MeasurementLogic.SweepFinished += new TaskStatusHandler(OnSettingFinished);
            m_measurement.MeasurementLogic.MeasurementFinished += OnMeasurementFinished;
            m_measurement.MeasurementLogic.ResultsCalculated += OnResultsCalculated;
            m_measurement.MeasurementLogic.MeasurementStopped += OnMeasurementStopped;

            MeasurementSettingControl.FrequencyRangeControl.StartFrequencyValueChanged += (OnStartFrequencyChanged);
            MeasurementSettingControl.FrequencyRangeControl.StopFrequencyValueChanged += (OnStopFrequencyChanged);
            MeasurementSettingControl.ParameterValueChanged += (OnParameterValueChanged);
            MeasurementSettingControl.DeviceUnderTestChanged += new DataChangedHandler<DeviceUnderTest>(OnDeviceUnderTestChanged);


            // One handler instance is shared by the positions and traces controls; the
            // result-recalculation paths below create their own instances instead.
            DataHandler dataHandler = new DataHandler(m_measurement);

            MeasurementControlComponent.MeasurementPositionsControl.MeasurementControlDataChanged += new Elvadex.MeasurementModules.Gui.MeasurementControlDataInfoEventHandler(OnMeasurementControlDataChanged);
            MeasurementControlComponent.MeasurementPositionsControl.DataHandler = dataHandler;
            MeasurementControlComponent.MeasurementTracesControl.MeasurementControlDataChanged += new Elvadex.MeasurementModules.Gui.MeasurementControlDataInfoEventHandler(OnMeasurementControlDataChanged);
            MeasurementControlComponent.MeasurementTracesControl.DataHandler = dataHandler;
            MeasurementControlComponent.MeasurementTracesControl.ActiveTraceChanged += (MeasurementTracesControl_ActiveTraceChanged);
            MeasurementControlComponent.MeasurementTimelineControl.MeasurementControlDataChanged += new MeasurementControlDataInfoEventHandler(OnMeasurementControlDataChanged);

            // The data table can only be edited in advanced mode.
            ChartControlComponent.IsDataTableReadOnly = !m_measurement.IsAdvancedMode;
            ChartControlComponent.MeasurementDataChaged += OnChartMeasurementDataChanged;

            // Binds the settings and devices controls and refreshes the documents before the axis
            // range is set up below.
            UpdateUI();

            // Both bounds are read in MHz and converted to the global unit, and the axis unit
            // label comes from UiState, so the range and the label agree. The casts throw if the
            // magnitude is not a DecimalMagnitude of FrequencyUnit.
            FrequencyUnit unit = FrequencyUnit.MHz;
            decimal startFrequency = ((DecimalMagnitude<FrequencyUnit>)m_measurementSettings.FrequencyRange.Start.Magnitude).GetValue(unit).Value;
            decimal stopFrequency = ((DecimalMagnitude<FrequencyUnit>)m_measurementSettings.FrequencyRange.Stop.Magnitude).GetValue(unit).Value;

            MeasurementChart.Chart.XAxisMin = m_measurement.GetFrequencyInGlobalUnit(startFrequency, unit);
            MeasurementChart.Chart.XAxisMax = m_measurement.GetFrequencyInGlobalUnit(stopFrequency, unit);
            MeasurementChart.Chart.XAxisLabel = "Frequency";
            MeasurementChart.Chart.XAxisUnit = m_measurement.UiState.FrequencyUnit.ToString();

            // All three charts push their refreshed series into the shared chart control's data
            // table.
            MeasurementChart.DataRefresh += OnChartDataRefresh;
            TracesDataChart.DataRefresh += OnChartDataRefresh;
            ResultsDataChart.DataRefresh += OnChartDataRefresh;
        }

        #endregion Constructor/Destructor


        /// <summary>
        /// Rebinds the positions control to whatever data object the logic currently holds.
        /// </summary>
        void OnDeviceUnderTestChanged(DeviceUnderTest dut)
        {
            MeasurementControlComponent.MeasurementPositionsControl.MeasurementData = m_measurementData;
        }

        /// <summary>
        /// Clears the accumulated points so the next sweep's data does not add onto the previous
        /// sweep's.
        /// </summary>
        void OnSettingFinished()
        {
            m_series.Clear();
        }

        /// <summary>
        /// Recalculates the results, then calls OnResultsCalculated directly, which runs
        /// ShowResults synchronously on the dispatcher.
        /// </summary>
        private void MeasurementTracesControl_ActiveTraceChanged()
        {
            new DataHandler(m_measurement).RecalculateResults();
            OnResultsCalculated();
        }

        /// <summary>
        /// Handles change in the current device parameter settings
        /// </summary>
        /// <param name="o">Device parameter</param> 
        private void OnParameterValueChanged(IDeviceParameter o)
        {
            // A null parameter means "refresh the current view". Only the parameter named
            // "S-Parameter" updates the Y axis; any other parameter is ignored.
            if (o == null)
            {
                DisplayCurrentData();
                return;
            }
            if (o.Name != "S-Parameter")
                return;
            UpdateSMatricesChart();
        }
        /// <summary>
        /// These are properties, not cached fields, so each read gets the logic's current data and
        /// settings objects.
        /// </summary>
        private MeasurementData<XYDataSeries> m_measurementData { get {return m_measurement.MeasurementLogic.MeasurementData; } }

        private MeasurementSettings m_measurementSettings { get { return m_measurement.MeasurementLogic.MeasurementSettings; } }
        /// <summary>
        /// Only a FrequencyParameter updates the axis; any other parameter type falls through the
        /// switch with no effect. The plotted data is cleared and the chart redrawn against the new
        /// maximum.
        /// </summary>
        private void OnStopFrequencyChanged(IDeviceParameter o)
        {
            switch (o)
            {
                case FrequencyParameter p:
                    {
                        var unit = FrequencyUnit.MHz;
                        MeasurementChart.Chart.XAxisMax = m_measurement.GetFrequencyInGlobalUnit(((DecimalMagnitude<FrequencyUnit>)p.Magnitude).GetValue(unit).Value, unit);
                        MeasurementChart.Chart.XAxisUnit = m_measurement.UiState.FrequencyUnit.ToString();
                        MeasurementChart.Chart.Data.Clear();
                        MeasurementChart.Refresh();
                        break;
                    }
            }

        }
        /// <summary>
        /// Mirrors OnStopFrequencyChanged for the lower bound of the X axis.
        /// </summary>
        private void OnStartFrequencyChanged(IDeviceParameter o)
        {
            switch (o)
            {

                case FrequencyParameter p:
                    {
                        var unit = FrequencyUnit.MHz;
                        MeasurementChart.Chart.XAxisMin = m_measurement.GetFrequencyInGlobalUnit(((DecimalMagnitude<FrequencyUnit>)p.Magnitude).GetValue(unit).Value, unit);
                        MeasurementChart.Chart.XAxisUnit = m_measurement.UiState.FrequencyUnit.ToString();
                        MeasurementChart.Chart.Data.Clear();
                        MeasurementChart.Refresh();
                        break;
                    }
            }
        }


        /// <summary>
        /// The selected chart is redrawn with the edited data before the results are recomputed
        /// from it.
        /// </summary>
        private void OnChartMeasurementDataChanged()
        {
            RedrawSelectedChart();
            new DataHandler(m_measurement).RecalculateResults();
        }

        void OnMeasurementControlDataChanged(MeasurementControlDataInfo info)
        {
            UpdateMeasurementComponents();
        }

        /// <summary>
        /// Invoke is synchronous, so the caller blocks until ShowResults finishes on the UI thread.
        /// A null Dispatcher skips the update entirely.
        /// </summary>
        public void OnResultsCalculated()
        {
            var syncContext = this.Dispatcher;
            if (syncContext == null)
                return;
            syncContext.Invoke(( ()=> { ShowResults(); }));
        }

        /// <summary>
        /// Releases the Y-axis max hold that PrepareMeasurementView turned on. The exception
        /// argument is not used.
        /// </summary>
        private void OnMeasurementStopped(Exception exception)
        {
            var dispatcher = Dispatcher;
            if (dispatcher == null)
                return;
            dispatcher.Invoke(() => { MeasurementChart.Chart.YAxisRangeMaxHold = false; UpdateUI(); });
        }
        /// <summary>
        /// Re-pushes the implementation, settings and instruments into the settings and devices
        /// controls, then refreshes the documents.
        /// </summary>
        public void UpdateUI()
        {
            this.MeasurementSettingControl.MeasurementImpl = m_measurement;
            DevicesControl.DeviceParameterGetter = m_measurementSettings;
            DevicesControl.Instruments = m_measurement.Instruments;

            UpdateMeasurementComponents();
        }
        private void UpdateMeasurementComponents()
        {
            UpdateSMatricesChart();

            #region User Layout

            // The user document is put back at index 1 to restore its place. If it had been
            // removed, the internal document would have shifted down to 1, and inserting at 1
            // pushes it back to 2.
            if (m_measurementData.IsEmpty())
                DocumentPane.Children.Remove(m_layoutUser);
            else if (!DocumentPane.Children.Contains(m_layoutUser))
                DocumentPane.Children.Insert(1, m_layoutUser);

            #endregion User Layout

            #region Internal layout

            // The internal document is shown only while at least one position has active-trace
            // results, and it is appended at the end of the pane.
            if (m_measurementData.GetPositionsActiveTracesResultsData().Count == 0)
                DocumentPane.Children.Remove(m_layoutInternal);
            else if (!DocumentPane.Children.Contains(m_layoutInternal))
                DocumentPane.Children.Add(m_layoutInternal);

            #endregion Internal layout

            // Runs after the pane membership has changed, so it draws whichever document is now
            // selected.
            DisplayCurrentData();
        }

        private void UpdateSMatricesChart()
        {
            // The pair's Key becomes the Y-axis label and its Value the Y-axis unit, both taken
            // from the instruments and measurement settings.
            KeyValuePair<string, string> unit = Elvadex.MeasurementModules.Gui.Utils.GetMagnitudeNameAndUnit(m_measurement.Instruments, m_measurementSettings);

            MeasurementChart.Chart.YAxisLabel = unit.Key;
            MeasurementChart.Chart.YAxisUnit = unit.Value;
            MeasurementChart.Chart.Refresh();
        }

        void OnMeasurementStarted()
        {
            var measurementDispather = Dispatcher;

            if (measurementDispather == null)
                return;

            measurementDispather.Invoke(new Action(PrepareMeasurementView));
        }
        /// <summary>
        /// Not marshalled through the dispatcher, unlike the start, stop and results handlers.
        /// </summary>
        void OnMeasurementFinished()
        {
            MeasurementChart.Chart.YAxisRangeMaxHold = false;
        }

        /// <summary>
        /// Each batch is appended to the running series, and the whole series is then redrawn in
        /// the measurement chart.
        /// </summary>
        private void OnSweepDataAvailable(FrequencyLogMagnitudeItem[] data)
        {
            for ( int i = 0; i < data.Length; i++)
            {
                m_series.Add(data[i]);
            }

            ModuleController.DisplayDataInChart(MeasurementChart.Chart, m_series, true);
        }

        private void OnChartDataRefresh(List<XYDataSeries> data)
        {
            ChartControlComponent.Data = data;
        }

        /// <summary>
        /// IndexOf returns -1 when UpdateMeasurementComponents has just removed the internal
        /// document; in that case the selection stays unchanged.
        /// </summary>
        private void ShowResults()
        {
            UpdateMeasurementComponents();

            int index = DocumentPane.Children.IndexOf(m_layoutInternal);
            if (index < 0)
                return;
            DocumentPane.SelectedContentIndex = index;
        }

        /// <summary>
        /// The chart title comes from the selected position, and the first document is selected.
        /// Max hold keeps the Y range from shrinking while sweeps arrive. A new series replaces any
        /// from an earlier run.
        /// </summary>
        private void PrepareMeasurementView()
        {
            MeasurementChart.Chart.Title = MeasurementControlComponent.MeasurementControlDataInfo.SelectedPosition.Name;
            DocumentPane.SelectedContentIndex = 0;
            MeasurementChart.Chart.YAxisRangeMaxHold = true;

            m_series = new FrequencyLogMagnitudeSeries("Measurement Data");
            m_series.YLabel = "Measurement";

            UpdateUI();
        }



        #region DataViews Management

        /// <summary>
        /// Displays data in GUI according to GUI view type.
        /// </summary>
        protected void DisplayCurrentData()
        {
            // Null when nothing is selected or the selected document is not a chart, and then
            // nothing is drawn.
            IChartDrawing chartDrawing = GetSelectedChartDrawing();

            if(chartDrawing == null)
                return;

            ChartControlComponent.Chart = chartDrawing.Chart;
            // Unlike RedrawSelectedChart, the drawn series are also passed to the data table.
            ChartControlComponent.Data = chartDrawing.Draw(m_measurementData, MeasurementControlComponent.MeasurementControlDataInfo, true);
        }

        private IChartDrawing GetSelectedChartDrawing()
        {
            if (DocumentPane.SelectedContent == null || m_measurement == null)
                return null;

            return DocumentPane.SelectedContent.Content as IChartDrawing;
        }

        /// <summary>
        /// Redraws the currently selected chart with the current measurement data.
        /// </summary>
        private void RedrawSelectedChart()
        {
            // The series returned by Draw are discarded here, so the data table keeps its current
            // contents.
            IChartDrawing chartDrawing = GetSelectedChartDrawing();

            if (chartDrawing != null)
            {
                chartDrawing.Draw(m_measurementData, MeasurementControlComponent.MeasurementControlDataInfo, true);
            }
        }
        #endregion DataViews Management


        #region GUI state

        /// <summary>
        /// Selects the chart saved in the UI state and applies its axis log settings; a saved index
        /// beyond the documents shown selects the first chart (after the experimental module).
        /// </summary>
        public void LoadGUIState()
        {
            // Checks the saved index against the documents currently in the pane. For example, a
            // saved 2 with only two documents shown selects 0 and leaves the log flags unapplied.
            // Negative values are not checked.
            if (m_measurement.UiState.ChartViewIndex >= DocumentPane.ChildrenCount)
            {
                DocumentPane.SelectedContentIndex = 0;
                return;
            }
            DocumentPane.SelectedContentIndex = m_measurement.UiState.ChartViewIndex;
            IChartDrawing chartDrawing = GetSelectedChartDrawing();
            if (chartDrawing == null)
                return;
            chartDrawing.Chart.XAxisLog = m_measurement.UiState.XLogChart;
            chartDrawing.Chart.YAxisLog = m_measurement.UiState.YLogChart;
            chartDrawing.Chart.Refresh();
        }

        /// <summary>
        /// Stores the selected chart and its axis log settings in the UI state.
        /// </summary>
        public void SaveGUIState()
        {
            // The index is stored even when the selected document is not a chart; in that case the
            // saved log flags keep their previous values.
            m_measurement.UiState.ChartViewIndex = DocumentPane.SelectedContentIndex;
            IChartDrawing chartDrawing = GetSelectedChartDrawing();
            if (chartDrawing == null)
                return;
            m_measurement.UiState.XLogChart = chartDrawing.Chart.XAxisLog;
            m_measurement.UiState.YLogChart = chartDrawing.Chart.YAxisLog;
        }

        #endregion GUI state


        #region Layouts Managemtent

        public void SaveLayout(string file)
        {
            // The serializer is bound to the whole docking manager, so the file holds the
            // arrangement of every pane, not just this document pane.
            var XmlLayoutMonitor = new Xceed.Wpf.AvalonDock.Layout.Serialization.XmlLayoutSerializer(DockingManager);
            XmlLayoutMonitor.Serialize(file);
        }
        public void LoadLayout(string file)
        {
            var XmlLayoutMonitor = new Xceed.Wpf.AvalonDock.Layout.Serialization.XmlLayoutSerializer(DockingManager);
            XmlLayoutMonitor.Deserialize(file);
        }
        /// <summary>
        /// Reacts only to selection changes. It maps the selected chart to the matching data view
        /// in the control component, then redraws. Non-chart documents return before
        /// DisplayCurrentData.
        /// </summary>
        private void DockingManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "SelectedContent" && e.PropertyName != "SelectedContentIndex")
                return;

            if (DocumentPane.SelectedContent == null)
                return;

            IChartDrawing currentFrequencySeriesChartPanel = GetSelectedChartDrawing();

            if (currentFrequencySeriesChartPanel == null)
                return;

            if (currentFrequencySeriesChartPanel == MeasurementChart)
                MeasurementControlComponent.SetDataView(MeasurementDataChartViewEnum.Measurement);
            else if (currentFrequencySeriesChartPanel == TracesDataChart)
                MeasurementControlComponent.SetDataView(MeasurementDataChartViewEnum.Traces);
            else if (currentFrequencySeriesChartPanel == ResultsDataChart)
                MeasurementControlComponent.SetDataView(MeasurementDataChartViewEnum.Results);

            DisplayCurrentData();
        }

        #endregion Layouts Managemtent

    }
}
