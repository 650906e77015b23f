/*
 * Connects a site insertion loss loop measurement to its settings panels, control panels and three
 * chart tabs, and redraws the charts as data and settings change. The constructor subscribes to
 * setup, settings, control-panel and chart events, and setLogic subscribes to the measurement
 * logic's start, sweep, result and stop events. While a measurement runs, each sweep chunk is
 * appended to a live series and drawn. When results are recalculated, UpdateChartView adds or
 * removes the peak and results tabs and DisplayCurrentData draws whichever tab is selected.
 * Logic-side handlers go through Dispatcher.Invoke before they touch the UI.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Elvadex.Common.Data;
using Elvadex.Gui.Charting;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.Charting;
using Elvadex.MeasurementModules.Gui.MeasurementControl;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Setup;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic;
using Xceed.Wpf.AvalonDock.Layout;
using FrequencyRange = Elvadex.Hardware.Drivers.Parameter.FrequencyRange;
using Elvadex.Common;
using Elvadex.MeasurementModules.Gui.Settings;
using System.Windows.Documents;

namespace Elvadex.MeasurementModules.NSA_XYZ_Loop.Gui
{
    /// <summary>
    /// Interaction logic for MeasurementGui.xaml
    /// </summary>
    public partial class MeasurementGui : UserControl
    {
        /// <summary>
        /// Pane content taken from index 1 at construction and kept here so that it can be removed
        /// while there is no measurement data and put back at the same index later.
        /// </summary>
        private readonly LayoutContent peakChartWrapper;
        /// <summary>
        /// Pane content taken from index 2 at construction and kept here so that it can be removed
        /// while no results exist and appended again once they do.
        /// </summary>
        private readonly LayoutContent dsaChartWrapper;
        private readonly Site_Insertion_Loss_Loop measurement;
        /// <summary>
        /// Live sweep series. It is created in PrepareMeasurementView when a measurement starts,
        /// filled by MeasurementLogic_SweepDataAvailable and emptied after each sweep. It is null
        /// until the first measurement start.
        /// </summary>
        private FrequencyLogMagnitudeSeries idealMeasurementData;

        public MeasurementGui(Site_Insertion_Loss_Loop impl)
        {
            InitializeComponent();

            // The wrappers are read before UpdateUI runs further down, because UpdateUI may remove
            // tabs, and that would shift these indices.
            peakChartWrapper = LayoutDocumentPane.Children[1];
            dsaChartWrapper = LayoutDocumentPane.Children[2];

            // Y-axis max hold stays on during a measurement and is switched off again by the
            // finished and stopped handlers.
            MeasurementChart.Chart.YAxisRangeMaxHold = true;

            measurement = impl;

            // setLogic is subscribed and also called once with the current selection, so the logic
            // handlers are attached before any setup change happens.
            measurement.MeasurementSetups.SetupSelectionChanged += new DataChangedHandler<MeasurementSetup>(setLogic);
            setLogic(measurement.MeasurementSetups.Selected);

            MeasurementSettingControl.FrequencyRangeControl.StartFrequencyValueChanged += new DeviceParameterValueChanged(S_ParameterChanged);
            MeasurementSettingControl.FrequencyRangeControl.StopFrequencyValueChanged += new DeviceParameterValueChanged(S_ParameterChanged);
            MeasurementSettingControl.ParameterValueChanged += new DeviceParameterValueChanged(measurementControlComponent_Event);
            MeasurementSettingControl.MeasurementSetupChanged += new DataChangedHandler<int>(measurementControlComponent_Event);

            // A single DataHandler is shared by the positions and traces controls.
            DataHandler dataHandler = new DataHandler(measurement);

            MeasurementControlComponent.MeasurementPositionsControl.MeasurementControlDataChanged += new MeasurementControlDataInfoEventHandler(measurementControlDataChanged);
            MeasurementControlComponent.MeasurementPositionsControl.DataHandler = dataHandler;
            MeasurementControlComponent.MeasurementTracesControl.MeasurementControlDataChanged += new MeasurementControlDataInfoEventHandler(measurementControlDataChanged);
            MeasurementControlComponent.MeasurementTracesControl.DataHandler = dataHandler;
            MeasurementControlComponent.MeasurementTracesControl.ActiveTraceChanged += new Elvadex.MeasurementLogic.DataChangedHandler(measurementControlDataChanged_ActiveTrace_Event);
            MeasurementControlComponent.MeasurementTimelineControl.MeasurementControlDataChanged += new MeasurementControlDataInfoEventHandler(measurementControlDataChanged);

            // AvancedMode
            ChartControlComponent.IsDataTableReadOnly = !measurement.IsAdvancedMode;
            ChartControlComponent.MeasurementDataChaged += new Elvadex.MeasurementLogic.DataChangedHandler(ChartControlComponentChanged);

            UpdateUI();

            // The range is read in MHz and then converted to the global unit. For example, a
            // stored start of 30 MHz gives start = 30, and that is passed with FrequencyUnit.MHz.
            decimal start = (decimal)measurement.MeasurementLogic.MeasurementSettings.FrequencyRange.Start.Magnitude.GetValue(FrequencyUnit.MHz);
            decimal stop = (decimal)measurement.MeasurementLogic.MeasurementSettings.FrequencyRange.Stop.Magnitude.GetValue(FrequencyUnit.MHz);
            MeasurementChart.Chart.XAxisMin = measurement.GetFrequencyInGlobalUnit(start, FrequencyUnit.MHz);
            MeasurementChart.Chart.XAxisMax = measurement.GetFrequencyInGlobalUnit(stop, FrequencyUnit.MHz);
            MeasurementChart.Chart.XAxisLabel = "Frequency";
            MeasurementChart.Chart.XAxisUnit = measurement.UiState.FrequencyUnit.ToString();

            // All three charts report their redrawn series here, so the chart control component
            // always shows the last drawn data.
            MeasurementChart.DataRefresh += ChartDataRefresh;
            TracesDataChart.DataRefresh += ChartDataRefresh;
            DSADataChart.DataRefresh += ChartDataRefresh;
        }

        #region Gui

        /// <summary>
        /// Connects the gui to the measurement logic of the measurement.
        /// </summary>
        /// <param name="o">The selected measurement setup.</param>
        private void setLogic(MeasurementSetup o)
        {
            // Each handler is removed before it is added, so repeated calls on a setup change
            // leave one subscription per event on the current MeasurementLogic instead of stacking
            // duplicates.
            MeasurementControlComponent.Measurement = this.measurement;

            measurement.MeasurementLogic.MeasurementStarted -= MeasurementLogic_MeasurementStarted;
            measurement.MeasurementLogic.MeasurementStarted += MeasurementLogic_MeasurementStarted;

            measurement.MeasurementLogic.MeasurementFinished -= MeasurementLogic_MeasurementFinished;
            measurement.MeasurementLogic.MeasurementFinished += MeasurementLogic_MeasurementFinished;

            measurement.MeasurementLogic.SweepDataAvailable -= new Elvadex.MeasurementLogic.SweepDataHandler(MeasurementLogic_SweepDataAvailable);
            measurement.MeasurementLogic.SweepDataAvailable += new Elvadex.MeasurementLogic.SweepDataHandler(MeasurementLogic_SweepDataAvailable);

            measurement.MeasurementLogic.SweepFinished -= new Elvadex.MeasurementLogic.Modules.TaskStatusHandler(MeasurementLogic_DoWork_Complete);
            measurement.MeasurementLogic.SweepFinished += new Elvadex.MeasurementLogic.Modules.TaskStatusHandler(MeasurementLogic_DoWork_Complete);

            measurement.MeasurementLogic.ResultsCalculated -= OnResultsCalculated;
            measurement.MeasurementLogic.ResultsCalculated += OnResultsCalculated;

            measurement.MeasurementLogic.MeasurementStopped -= MeasurementLogic_MeasurementStopped;
            measurement.MeasurementLogic.MeasurementStopped += MeasurementLogic_MeasurementStopped;
        }

        /// <summary>
        /// Recalculates results with a fresh DataHandler, then goes through OnResultsCalculated.
        /// That rebuilds the chart view and selects the results tab when it exists.
        /// </summary>
        private void optimizePerformance()
        {
            new DataHandler(measurement).RecalculateResults(true);
            OnResultsCalculated();
        }

        private void measurementControlDataChanged_ActiveTrace_Event()
        {
            optimizePerformance();
        }

        private void measurementControlComponent_Event(int o)
        {
            optimizePerformance();
        }

        /// <summary>
        /// Handles changes of device parameters in the measurement settings.
        /// </summary>
        private void measurementControlComponent_Event(IDeviceParameter o)
        {
            // A null parameter only triggers a redraw of the active chart.
            if (o == null)
            {
                DisplayCurrentData();
                return;
            }

            // Only an S-Parameter change affects the y-axis label and unit, so every other named
            // parameter is ignored here.
            if (o.Name == "S-Parameter")
                YAxisGenerateRange();
        }

        /// <summary>
        /// Read through MeasurementLogic on each access, so it always reflects the logic that is
        /// currently attached.
        /// </summary>
        private MeasurementData<XYDataSeries> MeasurementData
        {
            get { return measurement.MeasurementLogic.MeasurementData; }
        }

        private MeasurementSettings MeasurementSettings
        {
            get { return measurement.MeasurementLogic.MeasurementSettings; }
        }

        private void S_ParameterChanged(IDeviceParameter o)
        {
            // Start and stop changes only redraw for frequency parameters, because
            // DisplayCurrentData recomputes the x-axis limits from the settings.
            if (o is FrequencyParameter)
                DisplayCurrentData();
        }

        /// <summary>
        /// Handles when user changes the measurement data in the chart control
        /// </summary>
        private void ChartControlComponentChanged()
        {
            // The edited data is drawn first and the results are recalculated afterwards.
            RedrawActiveChart();
            new DataHandler(measurement).RecalculateResults(true);
        }

        /// <summary>
        /// Handels when user selects another measurement position.
        /// </summary>
        private void measurementControlDataChanged(MeasurementControlDataInfo o)
        {
            UpdateChartView();
        }

        public void OnResultsCalculated()
        {
            // Invoke blocks until DoResultsCalculated has run on the UI thread, so the caller may
            // be on any thread.
            this.Dispatcher.Invoke(new Action(DoResultsCalculated));
        }

        private void MeasurementLogic_MeasurementStopped(Exception o)
        {
            // Releasing max hold lets the y axis rescale when the UI is refreshed.
            MeasurementChart.Chart.YAxisRangeMaxHold = false;
            this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(UpdateUI));
        }

        /// <summary>
        /// Updates all gui-components and redisplays all data
        /// </summary>
        public void UpdateUI()
        {
            // Hands the current measurement and settings to the settings and device controls, then
            // rebuilds the chart tabs.
            MeasurementSettingControl.Measurement = measurement;
            DevicesControl.DeviceParameterGetter = MeasurementSettings;
            DevicesControl.Instruments = measurement.Instruments;

            UpdateChartView();
        }

        /// <summary>
        /// Selects the current position and adds/removes the chart views according to the available data
        /// </summary>
        private void UpdateChartView()
        {
            // The selected position's Id must equal a member name of NSAXYZLoopPositions,
            // otherwise Enum.Parse throws.
            MeasurementControlComponent.MeasurementLayout.SelectedPosition = (NSAXYZLoopPositions)Enum.Parse(typeof(NSAXYZLoopPositions), MeasurementControlComponent.MeasurementPositionsControl.MeasurementControlDataInfo.SelectedPosition.Id);

            YAxisGenerateRange();

            // The peak tab is removed while there is no measurement data. Otherwise it is
            // reinserted at index 1, after the measurement chart, if it is missing.
            if (MeasurementData.IsEmpty())
            {
                LayoutDocumentPane.Children.Remove(peakChartWrapper);
            }
            else if (!LayoutDocumentPane.Children.Contains(peakChartWrapper))
            {
                LayoutDocumentPane.Children.Insert(1, peakChartWrapper);
            }

            // The results tab is present only while at least one position has active-trace
            // results, and it is appended so that it stays last.
            if (MeasurementData.GetPositionsActiveTracesResultsData().Count == 0)
            {
                LayoutDocumentPane.Children.Remove(dsaChartWrapper);
            }
            else if (!LayoutDocumentPane.Children.Contains(dsaChartWrapper))
            {
                LayoutDocumentPane.Children.Add(dsaChartWrapper);
            }

            DisplayCurrentData();
        }

        private void YAxisGenerateRange()
        {
            // Gets the magnitude name and unit for the current instruments and settings, and the
            // chart is refreshed to show them.
            KeyValuePair<string, string> magnitudeNameAndUnit = Elvadex.MeasurementModules.Gui.Utils.GetMagnitudeNameAndUnit(measurement.Instruments, measurement.MeasurementLogic.MeasurementSettings);

            MeasurementChart.Chart.YAxisLabel = magnitudeNameAndUnit.Key;
            MeasurementChart.Chart.YAxisLabel = "Level";
            MeasurementChart.Chart.YAxisUnit = magnitudeNameAndUnit.Value;
            MeasurementChart.Chart.Refresh();
        }

        #endregion;

        private void MeasurementLogic_MeasurementStarted()
        {
            // Runs synchronously on the UI thread, so the new live series exists before this
            // handler returns.
            this.Dispatcher.Invoke(new Action(PrepareMeasurementView));
        }

        private void PrepareMeasurementView()
        {
            // The chart is titled with the selected position, and a new black series replaces the
            // previous one.
            MeasurementChart.Chart.Title = MeasurementControlComponent.MeasurementControlDataInfo.SelectedPosition.Name;
            LayoutDocumentPane.SelectedContentIndex = 0;
            MeasurementChart.Chart.YAxisRangeMaxHold = true;

            idealMeasurementData = new FrequencyLogMagnitudeSeries("Measurement Data");
            idealMeasurementData.Color = Color.Black;

            UpdateUI();
            // Tab 0 is selected again after UpdateUI, because UpdateChartView may have inserted or
            // removed tabs in the meantime.
            LayoutDocumentPane.SelectedContentIndex = 0;
        }

        private void MeasurementLogic_MeasurementFinished()
        {
            MeasurementChart.Chart.YAxisRangeMaxHold = false;

            // More than two tabs means the peak and results tabs are both present, so index 2 is
            // the results tab.
            if (LayoutDocumentPane.ChildrenCount > 2)
                LayoutDocumentPane.SelectedContentIndex = 2;
        }

        private void MeasurementLogic_SweepDataAvailable(FrequencyLogMagnitudeItem[] o)
        {
            // Each chunk is appended, so the black series grows across the chunks of one sweep
            // until MeasurementLogic_DoWork_Complete clears it.
            FrequencyLogMagnitudeItem[] d = o;
            for (int i = 0; i < d.Length; i++)
            {
                FrequencyLogMagnitudeItem item = d[i];
                idealMeasurementData.Add(item);
            }

            List<XYDataSeries> data = new List<XYDataSeries>();

            // For a non-reference position, when the reference has traces, the selected setup's
            // results calculator derives a blue curve from the reference's active trace and draws
            // it behind the live data.
            if (!MeasurementData.CurrentPosition.IsReference && MeasurementData.ReferencePosition.TraceCount > 0)
            {
                XYDataSeries data1 = measurement.MeasurementSetups.Selected.GetResultsCalculator(MeasurementData.CurrentPosition.Id, MeasurementData.ReferencePosition.ActiveTrace.DataSeries, null).GetIdealMeasurementData();
                data1.Color = Color.Blue;
                data.Add(data1);
            }

            data.Add(idealMeasurementData);

            // The series are drawn in list order, so the blue curve comes first and the black live
            // series second.
            ModuleController.DisplayDataInChart(MeasurementChart.Chart, data);
        }

        private void MeasurementLogic_DoWork_Complete()
        {
            // The series object is kept and only emptied, so the next sweep starts drawing from
            // zero points.
            idealMeasurementData.Clear();
        }

        #region Save and load layout
        /// <summary>
        /// Writes the docking layout of DockingManager to the given file with the AvalonDock XML
        /// serializer.
        /// </summary>
        public void SaveLayout(string file)
        {
            var serializer = new Xceed.Wpf.AvalonDock.Layout.Serialization.XmlLayoutSerializer(DockingManager);
            serializer.Serialize(file);
        }

        /// <summary>
        /// Restores the docking layout from a file written by SaveLayout.
        /// </summary>
        public void LoadLayout(string file)
        {
            var serializer = new Xceed.Wpf.AvalonDock.Layout.Serialization.XmlLayoutSerializer(DockingManager);
            serializer.Deserialize(file);
        }

        public void LoadGUIState()
        {
            // A saved index beyond the tabs present (result tabs are removed while empty) shows the
            // first tab.
            if (measurement.UiState.ChartViewIndex >= LayoutDocumentPane.ChildrenCount)
            {
                LayoutDocumentPane.SelectedContentIndex = 0;
                return;
            }
            // Assumes the saved tab holds an IChartDrawing, and applies the saved log-axis flags
            // to that chart.
            LayoutDocumentPane.SelectedContentIndex = measurement.UiState.ChartViewIndex;
            IChartDrawing chartDrawing = (IChartDrawing)LayoutDocumentPane.SelectedContent.Content;
            chartDrawing.Chart.XAxisLog = measurement.UiState.XLogChart;
            chartDrawing.Chart.YAxisLog = measurement.UiState.YLogChart;
            chartDrawing.Chart.Refresh();
        }

        public void SaveGUIState()
        {
            // The tab index is always stored, but the log-axis flags are stored only when the
            // selected tab is a chart.
            measurement.UiState.ChartViewIndex = LayoutDocumentPane.SelectedContentIndex;
            IChartDrawing chartDrawing = GetActiveChart();
            if (chartDrawing != null)
            {
                measurement.UiState.XLogChart = chartDrawing.Chart.XAxisLog;
                measurement.UiState.YLogChart = chartDrawing.Chart.YAxisLog;
            }
        }
        #endregion

        private void LayoutDocumentPane_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Reacts only to tab selection changes that actually have content.
            if (args.PropertyName != nameof(LayoutDocumentPane.SelectedContentIndex) || LayoutDocumentPane.SelectedContent == null)
                return;

            Console.WriteLine("PROPERTY: " + args.PropertyName);

            IChartDrawing chart = GetActiveChart();
            if (chart == null)
                return;

            // Switches the control component to the data view that matches the chart being shown.
            if (chart == MeasurementChart)
                MeasurementControlComponent.SetDataView(MeasurementDataChartViewEnum.Measurement);
            else if (chart == TracesDataChart)
                MeasurementControlComponent.SetDataView(MeasurementDataChartViewEnum.Traces);
            else if (chart == DSADataChart)
                MeasurementControlComponent.SetDataView(MeasurementDataChartViewEnum.Results);

            DisplayCurrentData();
        }

        protected void DisplayCurrentData()
        {
            IChartDrawing chart = GetActiveChart();
            if (chart == null)
                return;

            Console.WriteLine("DisplayCurrentData");

            // The chart control component is pointed at the active chart before drawing, so the
            // data table follows the visible tab.
            ChartControlComponent.Chart = chart.Chart;

            chart.Chart.XAxisMin = measurement.GetFrequencyInGlobalUnit(MeasurementSettings.FrequencyRange.Start.Magnitude);
            chart.Chart.XAxisMax = measurement.GetFrequencyInGlobalUnit(MeasurementSettings.FrequencyRange.Stop.Magnitude);

            // The results chart is drawn with the flag set to false and gets the limit lines for
            // the frequency range and segments. Every other chart is drawn with true.
            if (chart == DSADataChart)
            {
                ChartControlComponent.Data = DSADataChart.Draw(MeasurementData, MeasurementControlComponent.MeasurementControlDataInfo, false);
                ModuleController.DisplayLimitsInChart(chart.Chart, MeasurementSettings.FrequencyRange, measurement.MeasurementLogic.MeasurementSettings.FrequencySegments, MeasurementSettings.Limits);
            }
            else
                ChartControlComponent.Data = chart.Draw(MeasurementData, MeasurementControlComponent.MeasurementControlDataInfo, true);
        }

        private IChartDrawing GetActiveChart()
        {
            // Returns null when no tab is selected or no measurement is set.
            if (LayoutDocumentPane.SelectedContent == null || measurement == null)
                return null;

            // The as-cast yields null for tab content that is not a chart.
            return (LayoutDocumentPane.SelectedContent.Content as IChartDrawing);
        }

        private void RedrawActiveChart()
        {
            IChartDrawing chart = GetActiveChart();
            // Redraws without reassigning ChartControlComponent.Data directly; the chart's
            // DataRefresh event is what feeds ChartDataRefresh.
            if (chart != null)
                chart.Draw(MeasurementData, MeasurementControlComponent.MeasurementControlDataInfo, true);
        }

        private void ChartDataRefresh(List<XYDataSeries> o)
        {
            // Puts the series reported by a chart into the chart control component's data view.
            ChartControlComponent.Data = o;
        }

        private void DoResultsCalculated()
        {
            UpdateChartView();

            // IndexOf gives -1 when UpdateChartView has removed the results tab, so the selection
            // changes only when results are shown.
            int index = LayoutDocumentPane.Children.IndexOf(dsaChartWrapper);
            if (index >= 0)
                LayoutDocumentPane.SelectedContentIndex = index;
        }
    }
}
