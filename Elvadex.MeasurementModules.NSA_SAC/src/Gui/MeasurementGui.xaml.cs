/*
 * Drives the measurement module's user control. It binds the settings, device and
 * measurement-control panels to the module implementation and subscribes to the measurement
 * logic's start, sweep, result and stop events. Live sweep points collect in one series, which is
 * redrawn together with a max-hold curve and an ideal curve. Results are recalculated through a
 * DataHandler, and the traces and result tabs are removed or reinserted depending on whether data
 * exists. The selected tab decides the data view and which chart DisplayCurrentData draws, and
 * that tab and its log-axis flags are saved to and restored from the module's UI state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Controls;

using Elvadex.Common.Data;
using Elvadex.Gui.Charting;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.Gui.Charting;
using Elvadex.MeasurementModules.Gui.MeasurementControl;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Setup;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using MeasurementSettings = Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings.MeasurementSettings;

namespace Elvadex.MeasurementModules.NSA_SAC.Gui
{
    public partial class MeasurementGui : UserControl
    {
        /// <summary>
        /// Tab contents are captured once so MeasurementDataInfoChanged can later remove them from
        /// the pane and insert the same objects back.
        /// </summary>
        private readonly LayoutContent _tracesLayoutContent;
        private readonly LayoutContent _nsaLayoutContent;
        private readonly LayoutContent _dsaLayoutContent;
        /// <summary>
        /// Module implementation that supplies the measurement logic, settings, instruments, setups
        /// and UI state used by every handler below.
        /// </summary>
        private readonly NSA_SACImpl _measurement;

        /// <summary>
        /// Live sweep series, replaced with a fresh one in ResetMeasurementChart at each
        /// measurement start, filled by OnSweepDataAvailable and cleared after each sweep.
        /// </summary>
        private FrequencyLogMagnitudeSeries measurementSeries;

        public MeasurementGui(NSA_SACImpl impl)
        {
            InitializeComponent();

            // Children are taken by position in the XAML order before UpdateUI runs, because
            // UpdateUI may remove tabs and shift these indices.
            _tracesLayoutContent = ChartDocumentPane.Children[1];
            _nsaLayoutContent = ChartDocumentPane.Children[2];
            _dsaLayoutContent = ChartDocumentPane.Children[3];

            // The Y range keeps its maximum while a measurement runs; the finish and stop handlers
            // release it, and ResetMeasurementChart sets it again.
            MeasurementChart.Chart.YAxisRangeMaxHold = true;

            _measurement = impl;

            // Subscribing and then calling the handler directly hooks the logic events for the
            // setup that is already selected, not just for later changes.
            impl.MeasurementSetups.SetupSelectionChanged += MeasurementSetupChanged;
            this.MeasurementSetupChanged(impl.MeasurementSetups.Selected);

            this.MeasurementSettingControl.FrequencyRangeControl.StartFrequencyValueChanged += OnFrequencyRangeParameterChanged;
            this.MeasurementSettingControl.FrequencyRangeControl.StopFrequencyValueChanged += OnFrequencyRangeParameterChanged;

            this.MeasurementSettingControl.ParameterValueChanged += OnParameterValueChanged;

            this.MeasurementSettingControl.MeasurementSetupChanged += this.OnMeasurementSetupChanged;

            // One DataHandler is shared by the positions and traces controls, so both act on the
            // same implementation.
            DataHandler dataHandler = new DataHandler(_measurement);
            this.MeasurementControlComponent.MeasurementPositionsControl.MeasurementControlDataChanged += this.MeasurementDataInfoChangedEvent;
            this.MeasurementControlComponent.MeasurementPositionsControl.DataHandler = dataHandler;
            this.MeasurementControlComponent.MeasurementTracesControl.MeasurementControlDataChanged += this.MeasurementDataInfoChangedEvent;
            this.MeasurementControlComponent.MeasurementTracesControl.DataHandler = dataHandler;
            this.MeasurementControlComponent.MeasurementTracesControl.ActiveTraceChanged += OnMeasurementTraceChange;

            this.MeasurementControlComponent.MeasurementTimelineControl.MeasurementControlDataChanged += this.MeasurementDataInfoChangedEvent;

            // The chart data table can be edited only when the module runs in advanced mode.
            ChartControlComponent.IsDataTableReadOnly = !_measurement.IsAdvancedMode;

            ChartControlComponent.MeasurementDataChaged += this.OnMeasurementDataChanged;

            // UpdateUI hands the implementation to the settings and device controls and prunes
            // empty result tabs before the axes are configured.
            UpdateUI();

            // Start and stop are read as MHz values and converted to the unit held in UiState, and
            // that unit also labels the X axis.
            decimal start = ((FrequencyScanMeasurementSettings)measurementSettings).FrequencyRange.Start.Magnitude.GetValue(FrequencyUnit.MHz).Value;
            decimal stop = ((FrequencyScanMeasurementSettings)measurementSettings).FrequencyRange.Stop.Magnitude.GetValue(FrequencyUnit.MHz).Value;

            MeasurementChart.Chart.XAxisMin = _measurement.GetFrequencyInGlobalUnit(start, FrequencyUnit.MHz);
            MeasurementChart.Chart.XAxisMax = _measurement.GetFrequencyInGlobalUnit(stop, FrequencyUnit.MHz);
            MeasurementChart.Chart.XAxisLabel = "Frequency";
            MeasurementChart.Chart.XAxisUnit = _measurement.UiState.FrequencyUnit.ToString();

            ((FrequencySeriesChartPanel)NSADataChart).PositionSerieColorGetter = uiData =>
            {
                // A position keeps its own trace colour only when both GetPolLevelPos and
                // GetHeight return the same strings for its id as for the selected position's id.
                // Every other position is drawn in BackgroudDataColor, so the selected group
                // stands out.
                string currPos = MeasurementControlComponent.MeasurementControlDataInfo.SelectedPosition.Id;
                string currPolPosLevel = NSASACPositionUtils.GetPolLevelPos(currPos);
                string currHeight = NSASACPositionUtils.GetHeight(currPos);

                string polPosLevel = NSASACPositionUtils.GetPolLevelPos(uiData.Id);
                string height = NSASACPositionUtils.GetHeight(uiData.Id);

                if (currPolPosLevel == polPosLevel && currHeight == height)
                    return uiData.TracesColor;
                else
                    return ((FrequencySeriesChartPanel)NSADataChart).BackgroudDataColor;
            };

            ((FrequencySeriesChartPanel)MeasurementChart).DataRefresh += data =>
            {
                // Each chart panel forwards refreshed data to the one shared
                // ChartControlComponent, so the table shows the data of the chart that refreshed
                // last.
                ChartControlComponent.Data = data;
            };

            ((FrequencySeriesChartPanel)TracesDataChart).DataRefresh += (data) =>
            {
                ChartControlComponent.Data = data;
            };

            ((FrequencySeriesChartPanel)NSADataChart).DataRefresh += data =>
            {
                ChartControlComponent.Data = data;
            };

            ((FrequencySeriesChartPanel)DSADataChart).DataRefresh += data =>
            {
                ChartControlComponent.Data = data;
            };
        }

        private void MeasurementSetupChanged(MeasurementSetup setup)
        {
            // Both casts target the same MeasurementLogic object, seen through its adapter and its
            // frequency-scan types; either cast throws if the logic is not of that type.
            var logic = (MeasurementLogicAdapter<MeasurementSettings>)_measurement.MeasurementLogic;
            var scanLogic = (FrequencyScanLogic<MeasurementSettings>)_measurement.MeasurementLogic;

            // The measurement control component is pointed at the implementation again whenever
            // the setup selection changes.
            MeasurementControlComponent.Measurement = _measurement;

            // Removing each handler before adding it leaves exactly one subscription per event,
            // even though this method runs at construction and on every setup change.
            logic.MeasurementStarted -= OnMeasurementStarted;
            logic.MeasurementStarted += OnMeasurementStarted;

            logic.MeasurementFinished -= OnMeasurementFinished;
            logic.MeasurementFinished += OnMeasurementFinished;

            scanLogic.SweepDataAvailable -= OnSweepDataAvailable;
            scanLogic.SweepDataAvailable += OnSweepDataAvailable;

            scanLogic.SweepFinished -= OnSweepFinished;
            scanLogic.SweepFinished += OnSweepFinished;

            logic.ResultsCalculated -= OnResultsCalculated;
            logic.ResultsCalculated += OnResultsCalculated;

            logic.MeasurementStopped -= OnMeasurementStopped;
            logic.MeasurementStopped += OnMeasurementStopped;
        }

        /// <summary>
        /// Recalculates results with a fresh DataHandler and then runs OnResultsCalculated
        /// directly, so the views and the DSA tab selection follow the new results.
        /// </summary>
        private void FixMeasurementSetup()
        {
            new DataHandler(_measurement).RecalculateResults(true); 

            OnResultsCalculated();
        }

        private void OnMeasurementTraceChange()
        {
            FixMeasurementSetup();
        }

        private void OnMeasurementSetupChanged(int setupIndex)
        {
            FixMeasurementSetup();
        }

        private void OnParameterValueChanged(IDeviceParameter parameter)
        {
            // A null parameter is taken as a request to redraw the selected chart with the current
            // data.
            if (parameter == null)
            {
                DisplayCurrentData();
                return;
            }

            // Of the named parameters, only S-Parameter changes refresh the Y axis labelling; all
            // other names are ignored here.
            if (parameter.Name == "S-Parameter")
            {
                UpdateChart();
            }
        }

        /// <summary>
        /// Both properties cast on every access, so they always reflect the logic the
        /// implementation currently holds.
        /// </summary>
        private MeasurementData<XYDataSeries> measurementData => ((FrequencyScanLogic<MeasurementSettings>)_measurement.MeasurementLogic).MeasurementData;

        private MeasurementSettings measurementSettings => ((MeasurementLogicAdapter<MeasurementSettings>)_measurement.MeasurementLogic).MeasurementSettings;

        public void SaveLayout(string file)
        {
            // AvalonDock's XmlLayoutSerializer writes the docking layout to the file, and
            // LoadLayout reads it back into the same DockingManager.
            new XmlLayoutSerializer(DockingManager).Serialize(file);
        }

        public void LoadLayout(string file)
        {
            new XmlLayoutSerializer(DockingManager).Deserialize(file);
        }

        /// <summary>
        /// Restores the selected chart tab and its axis log settings from the module's GUI state. A
        /// saved tab index beyond the current tabs (result tabs are removed while empty) selects the
        /// first tab.
        /// </summary>
        public void LoadGUIState()
        {
            // This path returns after selecting the first tab, so the saved log-axis flags are not
            // applied in that case.
            if (_measurement.UiState.ChartViewIndex >= ChartDocumentPane.ChildrenCount)
            {
                ChartDocumentPane.SelectedContentIndex = 0;
                return;
            }
            ChartDocumentPane.SelectedContentIndex = _measurement.UiState.ChartViewIndex;
            // Each tab is a LayoutDocument whose content is a chart panel implementing
            // IChartDrawing, and its chart is expected to be a LineChart.
            IChartDrawing chartDrawing = (IChartDrawing)((LayoutDocument)ChartDocumentPane.SelectedContent).Content;
            ((LineChart)chartDrawing.Chart).XAxisLog = _measurement.UiState.XLogChart;
            ((LineChart)chartDrawing.Chart).YAxisLog = _measurement.UiState.YLogChart;
            ((LineChart)chartDrawing.Chart).Refresh();
        }

        /// <summary>
        /// Stores the selected chart tab and its axis log settings in the module's GUI state.
        /// </summary>
        public void SaveGUIState()
        {
            // There is nothing to store into when no implementation is set.
            if (_measurement == null)
            {
                return;
            }
            // The index is stored even when no document is selected; the log flags are only stored
            // when one is.
            _measurement.UiState.ChartViewIndex = ChartDocumentPane.SelectedContentIndex;
            LayoutDocument document = (LayoutDocument)ChartDocumentPane.SelectedContent;
            if (document != null)
            {
                IChartDrawing chartDrawing = (IChartDrawing)document.Content;
                _measurement.UiState.XLogChart = ((LineChart)chartDrawing.Chart).XAxisLog;
                _measurement.UiState.YLogChart = ((LineChart)chartDrawing.Chart).YAxisLog;
            }
        }

        #region MeasurementEvents

        private void OnFrequencyRangeParameterChanged(IDeviceParameter parameter)
        {
            // Only frequency parameters from the range control trigger a redraw with the new axis
            // limits.
            if (parameter is FrequencyParameter)
            {
                DisplayCurrentData();
            }
        }

        private void OnMeasurementDataChanged()
        {
            // The selected chart is redrawn from the edited data first, and the results are
            // recalculated afterwards.
            RedrawSelectedChart();
            new DataHandler(_measurement).RecalculateResults(true);    
        }

        /// <summary>
        /// Event is fired whatever a measurement position is changed (selected or not).
        /// Also taking into account the active trace has changed
        /// </summary>
        /// <param name="sender"></param>
        private void MeasurementDataInfoChangedEvent(MeasurementControlDataInfo sender)
        {
            this.MeasurementDataInfoChanged();
        }

        public void OnResultsCalculated()
        {
            // The handler can be raised off the UI thread. Dispatcher.Invoke runs the update on
            // the control's thread and blocks the caller until the update is done.
            var dispatcher = Dispatcher;
            if (dispatcher == null)
                return;

            //by default send invoke => run into gui thread
            dispatcher.Invoke(new Action(() =>
            {
                // Refreshing first lets the DSA tab be inserted when new results exist, before its
                // index is looked up.
                MeasurementDataInfoChanged();

                // IndexOf returns -1 while the DSA tab is absent from the pane, and the current
                // selection is then left unchanged.
                int freqTabId = this.ChartDocumentPane.Children.IndexOf(_dsaLayoutContent);

                if (freqTabId >= 0)
                {
                    this.ChartDocumentPane.SelectedContentIndex = freqTabId;
                }
            }));
        }

        private void OnMeasurementFinished()
        {
            // Releasing the max hold lets the Y axis rescale once the run has finished.
            this.MeasurementChart.Chart.YAxisRangeMaxHold = false;
        }

        private void OnMeasurementStarted()
        {
            var dispatcher = Dispatcher;
            if (dispatcher == null)
                return;

            // The chart reset runs on the UI thread because it creates the series and changes tab
            // selection and chart properties.
            dispatcher.Invoke(new Action(ResetMeasurementChart));
        }

        private void OnSweepFinished()
        {
            // Emptying the series after each sweep makes the next sweep's points start a new curve
            // instead of extending the previous one.
            measurementSeries.Clear();
        }

        private void OnMeasurementStopped(Exception ex)
        {
            this.MeasurementChart.Chart.YAxisRangeMaxHold = false;

            var dispatcher = Dispatcher;
            if (dispatcher == null)
                return;

            dispatcher.Invoke(new Action(UpdateUI));
        }

        private void OnDocumentPanePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes of the selected tab index that leave a tab selected are handled.
            if (e.PropertyName != "SelectedContentIndex" || this.ChartDocumentPane.SelectedContent == null)
                return;

            IChartDrawing chart = GetSelectedChart();
            if (chart == null)
                return;

            // The measurement and traces charts get their own data views, and both result charts
            // share the Results view. Any other chart keeps the current view but is still redrawn.
            if (chart == this.MeasurementChart)
                MeasurementControlComponent.SetDataView(MeasurementDataChartViewEnum.Measurement);
            else if (chart == this.TracesDataChart)
                MeasurementControlComponent.SetDataView(MeasurementDataChartViewEnum.Traces);
            else if (chart == this.NSADataChart || chart == this.DSADataChart)
                MeasurementControlComponent.SetDataView(MeasurementDataChartViewEnum.Results);

            DisplayCurrentData();
        }

        #endregion MeasurementEvents

        #region DisplayUpdates

        public void UpdateUI()
        {
            //the measurement setup: apply the settings of the gui
            MeasurementSettingControl.MeasurementImpl = _measurement;

            // The settings object serves as the device parameter source, so device controls read
            // and write the measurement settings directly.
            this.DevicesControl.DeviceParameterGetter = this.measurementSettings;
            this.DevicesControl.Instruments = this._measurement.Instruments;

            MeasurementDataInfoChanged();
        }

        private void MeasurementDataInfoChanged()
        {
            // Enum.Parse maps the selected position id onto an NSASACPositions member by name. It
            // throws if the id is not a member name.
            this.MeasurementControlComponent.MeasurementLayout.SelectedPosition = (NSASACPositions)Enum.Parse(typeof(NSASACPositions), this.MeasurementControlComponent.MeasurementPositionsControl.MeasurementControlDataInfo.SelectedPosition.Id);

            UpdateChart();

            // The traces tab appears only while measurement data exists and is put back at index
            // 1. The two result tabs follow the same rule with their own result lists: the NSA tab
            // is put back at index 2 and the DSA tab at the end.
            if (this.measurementData.IsEmpty())
            {
                this.ChartDocumentPane.Children.Remove(this._tracesLayoutContent);
            }
            else if (!this.ChartDocumentPane.Children.Contains(this._tracesLayoutContent))
            {
                this.ChartDocumentPane.Children.Insert(1, this._tracesLayoutContent);
            }

            if (this.measurementData.GetPositionsActiveTracesResultsData().Count == 0)
            {
                this.ChartDocumentPane.Children.Remove(this._nsaLayoutContent);
            }
            else if (!this.ChartDocumentPane.Children.Contains(this._nsaLayoutContent))
            {
                this.ChartDocumentPane.Children.Insert(2, this._nsaLayoutContent);
            }

            if (this.measurementData.GetPositionsActiveTracesResultsData1().Count == 0)
            {
                this.ChartDocumentPane.Children.Remove(this._dsaLayoutContent);
            }
            else if (!this.ChartDocumentPane.Children.Contains(this._dsaLayoutContent))
            {
                this.ChartDocumentPane.Children.Add(this._dsaLayoutContent);
            }

            // The selected chart is redrawn after the tab set may have changed.
            DisplayCurrentData();
        }

        private void UpdateChart()
        {
            // The Y unit comes from GetMagnitudeNameAndUnit for the current instruments and
            // settings, while the label shown ends up as the fixed text Level.
            KeyValuePair<string, string> magnitude = Elvadex.MeasurementModules.Gui.Utils.GetMagnitudeNameAndUnit(_measurement.Instruments,
                                measurementSettings);

            MeasurementChart.Chart.YAxisLabel = magnitude.Key;
            MeasurementChart.Chart.YAxisLabel = "Level";
            MeasurementChart.Chart.YAxisUnit = magnitude.Value;
            MeasurementChart.Chart.Refresh();
        }

        private void OnSweepDataAvailable(FrequencyLogMagnitudeItem[] rfItems)
        {
            // New sweep points are appended, so the series grows through the sweep until
            // OnSweepFinished clears it.
            for (int i = 0; i < rfItems.Length; i++)
            {
                FrequencyLogMagnitudeItem rfItem = rfItems[i];
                measurementSeries.Add(rfItem);
            }

            List<XYDataSeries> lst = new List<XYDataSeries>();

            // The max-hold curve is drawn in red whenever the height-scan logic provides one.
            var heightLogic = (FrequencyHeightScanLogic<MeasurementSettings>)_measurement.MeasurementLogic;
            if (heightLogic.MaxholdData != null)
            {
                heightLogic.MaxholdData.Color = Color.Red;
                lst.Add(heightLogic.MaxholdData);
            }

            // The ideal curve is only computed for a non-reference position, and only once the
            // reference position holds at least one trace. It is derived by the selected setup's
            // results calculator from the reference position's active trace and is drawn in blue.
            if (!this.measurementData.CurrentPosition.IsReference && this.measurementData.ReferencePosition.TraceCount > 0)
            {
                XYDataSeries idealMeasurementData = _measurement.MeasurementSetups.Selected.GetResultsCalculator(this.measurementData.CurrentPosition.Id, this.measurementData.ReferencePosition.ActiveTrace.DataSeries, null)
                    .GetIdealMeasurementData();
                idealMeasurementData.Color = Color.Blue;
                lst.Add(idealMeasurementData);
            }

            // The live series is added last, after the max-hold and ideal curves, and the whole
            // list is drawn again on every batch of points.
            lst.Add(measurementSeries);
            ModuleController.DisplayDataInChart(this.MeasurementChart.Chart, lst);
        }

        private void ResetMeasurementChart()
        {
            // The max hold is set again here because the finish and stop handlers turned it off.
            MeasurementChart.Chart.YAxisRangeMaxHold = true;

            // Each measurement start gets a new black series, so points from an earlier run are
            // not shown.
            measurementSeries = new FrequencyLogMagnitudeSeries("Measurement Data");
            measurementSeries.YLabel = "Level";
            measurementSeries.Color = Color.Black;

            UpdateUI();

            // The chart title shows the selected position's name, and the first tab is brought to
            // the front for the live view.
            MeasurementChart.Chart.Title = this.MeasurementControlComponent.MeasurementControlDataInfo.SelectedPosition.Name;
            this.ChartDocumentPane.SelectedContentIndex = 0;
        }

        #endregion DisplayUpdates

        protected void DisplayCurrentData()
        {
            // With no selected chart or no implementation there is nothing to draw.
            IChartDrawing chartControlAdapter = this.GetSelectedChart();
            if (chartControlAdapter == null)
                return;

            // The table component is pointed at the selected chart, and its X range is set from
            // the settings' frequency range in the global unit.
            this.ChartControlComponent.Chart = chartControlAdapter.Chart;
            chartControlAdapter.Chart.XAxisMin = _measurement.GetFrequencyInGlobalUnit(((FrequencyScanMeasurementSettings)measurementSettings).FrequencyRange.Start.Magnitude);
            chartControlAdapter.Chart.XAxisMax = _measurement.GetFrequencyInGlobalUnit(((FrequencyScanMeasurementSettings)measurementSettings).FrequencyRange.Stop.Magnitude);

            if (chartControlAdapter == this.DSADataChart)
            {
                // The getter reads the settings each time it is called, so the limit lines follow
                // later changes to range, segments or limits. The DSA chart passes no extra
                // series.
                this.DSADataChart.AdditionalDataGetter = () =>
                {
                    return ModuleController.GetLimitsChartSeries(((FrequencyScanMeasurementSettings)measurementSettings).FrequencyRange
                    , ((FrequencyScanMeasurementSettings)measurementSettings).FrequencySegments
                    , ((FrequencyScanMeasurementSettings)measurementSettings).Limits, null);
                };

                this.ChartControlComponent.Data = this.DSADataChart.Draw(measurementData, MeasurementControlComponent.MeasurementControlDataInfo, true);
            }
            else if (chartControlAdapter == this.NSADataChart)
            {
                // The null-conditional chain yields null when no position is selected or the
                // position has no active trace.
                var theorySeries = (FrequencyLogMagnitudeSeries)MeasurementControlComponent.MeasurementControlDataInfo.SelectedPosition?.ActiveTrace?.ResultData2;

                if (theorySeries != null)
                {
                    // When a theory series exists it is handed to GetLimitsChartSeries together
                    // with the limits; otherwise the getter is cleared so no stale series from an
                    // earlier position is drawn.
                    this.NSADataChart.AdditionalDataGetter = () =>
                    {
                        return ModuleController.GetLimitsChartSeries(((FrequencyScanMeasurementSettings)measurementSettings).FrequencyRange,
                            ((FrequencyScanMeasurementSettings)measurementSettings).FrequencySegments,
                            ((FrequencyScanMeasurementSettings)measurementSettings).Limits, theorySeries);
                    };
                }
                else
                {
                    this.NSADataChart.AdditionalDataGetter = null;
                }

                // Each branch draws the full measurement data for the current selection and puts
                // the returned data into the table.
                this.ChartControlComponent.Data = this.NSADataChart.Draw(measurementData, MeasurementControlComponent.MeasurementControlDataInfo, true);
            }
            else
            {
                this.ChartControlComponent.Data = chartControlAdapter.Draw(measurementData, MeasurementControlComponent.MeasurementControlDataInfo, true);
            }
        }

        private IChartDrawing GetSelectedChart()
        {
            if (this.ChartDocumentPane.SelectedContent == null || this._measurement == null)
            {
                return null;
            }

            // The as cast yields null for tab content that is not a chart panel, and callers then
            // skip drawing.
            return this.ChartDocumentPane.SelectedContent.Content as IChartDrawing;
        }

        private void RedrawSelectedChart()
        {
            // Unlike DisplayCurrentData, this only redraws the chart; it leaves the axis range,
            // the extra series and the table data unchanged.
            IChartDrawing chart = this.GetSelectedChart();

            if (chart != null)
            {
                chart.Draw(measurementData, MeasurementControlComponent.MeasurementControlDataInfo, true);
            }
        }
    }
}
