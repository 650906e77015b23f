/*
 * Hosts the docked chart view of a frequency-scan measurement and keeps its tabs, axes and data
 * table in step with the measurement logic. The constructor subscribes to logic, settings and
 * control events, and UI work that comes from logic events is marshalled onto the UI thread
 * through the Dispatcher. During a run, each sweep's items are added to a live series that is
 * plotted with the max-hold data and cleared when the sweep finishes. The traces, field-strength
 * and deviation tabs are removed or reinserted depending on whether current data exists for them.
 * DisplayCurrentData then draws the selected chart, with limit lines on the result tabs.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Gui.Charting;
using Elvadex.Hardware.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementModules.ExperimentalMeasurement;
using Elvadex.MeasurementModules.Gui.Charting;
using Elvadex.MeasurementModules.Gui.MeasurementControl;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Threading;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace Elvadex.MeasurementModules.ExperimentalMeasurement.Gui
{
public partial class MeasurementGui : UserControl
{
/// <summary>
/// These are captured once by position, so that UpdateDocuments can remove a tab and later reinsert
/// the same instance.
/// </summary>
private readonly LayoutContent tracesDocument;
private readonly LayoutContent deviationDocument;
private readonly LayoutContent fieldstrengthDocument;
private readonly ExperimentalMeasurementImpl measurement;
/// <summary>
/// Collects the points of the sweep in progress. It is created only in PrepareMeasurementStart, so
/// sweep events need MeasurementStarted to have fired first.
/// </summary>
private FrequencyLogMagnitudeSeries measurementSeries;

public MeasurementGui(ExperimentalMeasurementImpl impl)
{
InitializeComponent();
// These must be read before UpdateUI runs further down, because UpdateDocuments may remove tabs
// and shift the child indexes.
tracesDocument = DocumentPane.Children[1];
fieldstrengthDocument = DocumentPane.Children[2];
deviationDocument = DocumentPane.Children[3];
measurement = impl;
MeasurementControlComponent.Measurement = impl;
// The same logic object is cast to MeasurementLogicAdapter, FrequencyScanLogic and, in
// OnSweepDataAvailable, FrequencyHeightScanLogic. If it is not all three, the cast throws
// InvalidCastException.
MeasurementLogicAdapter<MeasurementSettings> logic = (MeasurementLogicAdapter<MeasurementSettings>)measurement.MeasurementLogic;
logic.MeasurementStarted += OnMeasurementStarted;
((FrequencyScanLogic<MeasurementSettings>)measurement.MeasurementLogic).SweepDataAvailable += OnSweepDataAvailable;
((FrequencyScanLogic<MeasurementSettings>)measurement.MeasurementLogic).SweepFinished += OnSweepFinished;
logic.ResultsCalculated += OnResultsCalculated;
logic.MeasurementFinished += OnMeasurementFinished;
logic.MeasurementStopped += OnMeasurementStopped;
this.MeasurementSettingControl.FrequencyRangeControl.StartFrequencyValueChanged += OnStartFrequencyChanged;
this.MeasurementSettingControl.FrequencyRangeControl.StopFrequencyValueChanged += OnStopFrequencyChanged;
this.MeasurementSettingControl.ParameterValueChanged += OnParameterValueChanged;
// The positions and traces controls share this one handler instance. The timeline control gets
// only the change event.
DataHandler dataHandler = new DataHandler(measurement);
MeasurementControlComponent.MeasurementPositionsControl.MeasurementControlDataChanged += OnMeasurementControlDataChanged;
MeasurementControlComponent.MeasurementPositionsControl.DataHandler = dataHandler;
MeasurementControlComponent.MeasurementTracesControl.MeasurementControlDataChanged += OnMeasurementControlDataChanged;
MeasurementControlComponent.MeasurementTracesControl.DataHandler = dataHandler;
MeasurementControlComponent.MeasurementTracesControl.ActiveTraceChanged += OnActiveTraceChanged;
MeasurementControlComponent.MeasurementTimelineControl.MeasurementControlDataChanged += OnMeasurementControlDataChanged;
// In any mode other than advanced, the data table cannot be edited.
ChartControlComponent.IsDataTableReadOnly = !measurement.IsAdvancedMode;
ChartControlComponent.MeasurementDataChaged += OnMeasurementDataChanged;
UpdateUI();
RangeParameter<Elvadex.Hardware.Drivers.Parameter.FrequencyRange> frequencyRange = (RangeParameter<Elvadex.Hardware.Drivers.Parameter.FrequencyRange>)((FrequencyScanMeasurementSettings)Settings).FrequencyRange;
// The settings range is read in MHz and then converted to the unit the measurement uses globally,
// which is also the unit shown on the axis.
decimal startFrequency = ((DecimalMagnitude<FrequencyUnit>)((DeviceParameter<FrequencyMagnitude>)frequencyRange.Start).Magnitude).GetValue(FrequencyUnit.MHz).Value;
decimal stopFrequency = ((DecimalMagnitude<FrequencyUnit>)((DeviceParameter<FrequencyMagnitude>)frequencyRange.Stop).Magnitude).GetValue(FrequencyUnit.MHz).Value;
MeasurementChart.Chart.XAxisMin = measurement.GetFrequencyInGlobalUnit(startFrequency, FrequencyUnit.MHz);
MeasurementChart.Chart.XAxisMax = measurement.GetFrequencyInGlobalUnit(stopFrequency, FrequencyUnit.MHz);
MeasurementChart.Chart.XAxisLabel = "Frequency";
MeasurementChart.Chart.XAxisUnit = measurement.UiState.FrequencyUnit.ToString();
// All four charts feed the same data table, so whichever chart refreshes replaces its contents.
MeasurementChart.DataRefresh += OnChartDataRefresh;
TracesDataChart.DataRefresh += OnChartDataRefresh;
FieldstrengthDataChart.DataRefresh += OnChartDataRefresh;
DeviationDataChart.DataRefresh += OnChartDataRefresh;
}

/// <summary>
/// This is read fresh from the logic on each access, so it always reflects the logic's current data
/// object.
/// </summary>
private MeasurementData<XYDataSeries> CurrentData
{
get
{
return ((FrequencyScanLogic<MeasurementSettings>)measurement.MeasurementLogic).MeasurementData;
}
}

private MeasurementSettings Settings
{
get
{
return ((MeasurementLogicAdapter<MeasurementSettings>)measurement.MeasurementLogic).MeasurementSettings;
}
}

/// <summary>
/// A fresh handler recalculates the results for the newly active trace. The tabs are then rebuilt
/// the same way as after a calculation the logic has finished.
/// </summary>
private void OnActiveTraceChanged()
{
DataHandler dataHandler = new DataHandler(measurement);
dataHandler.RecalculateResults();
OnResultsCalculated();
}

public void LoadGUIState()
{
// A saved index can point past the tabs that exist now, for example index 3 when only two tabs
// remain because the others have no data. In that case the first tab is selected and the log-axis
// flags are not restored.
if (measurement.UiState.ChartViewIndex >= DocumentPane.ChildrenCount)
{
DocumentPane.SelectedContentIndex = 0;
return;
}
DocumentPane.SelectedContentIndex = measurement.UiState.ChartViewIndex;
IChartDrawing chartDrawing = (IChartDrawing)((LayoutDocument)DocumentPane.SelectedContent).Content;
((LineChart)chartDrawing.Chart).XAxisLog = measurement.UiState.XLogChart;
((LineChart)chartDrawing.Chart).YAxisLog = measurement.UiState.YLogChart;
((LineChart)chartDrawing.Chart).Refresh();
}

public void SaveGUIState()
{
if ((object)measurement == null)
{
return;
}
// Only the selected chart's log-axis flags are stored, and LoadGUIState reapplies them to that
// same tab.
measurement.UiState.ChartViewIndex = DocumentPane.SelectedContentIndex;
LayoutDocument document = (LayoutDocument)DocumentPane.SelectedContent;
if ((object)document != null)
{
IChartDrawing chartDrawing = (IChartDrawing)document.Content;
measurement.UiState.XLogChart = ((LineChart)chartDrawing.Chart).XAxisLog;
measurement.UiState.YLogChart = ((LineChart)chartDrawing.Chart).YAxisLog;
}
}

private void OnParameterValueChanged(IDeviceParameter o)
{
// A null parameter is treated as a general change and causes a full redraw of the selected chart.
if (o == null)
{
DisplayCurrentData();
return;
}
// Only a change to the parameter with this name alters the Y quantity or unit. Other parameters
// need no action here.
if (o.Name == "S-Parameter")
{
UpdateYAxisLabel();
}
}

private void OnStopFrequencyChanged(IDeviceParameter o)
{
FrequencyParameter frequencyParameter = o as FrequencyParameter;
if (frequencyParameter == null)
{
return;
}
FrequencyUnit frequencyUnit = FrequencyUnit.MHz;
MeasurementChart.Chart.XAxisMax = measurement.GetFrequencyInGlobalUnit(((DecimalMagnitude<FrequencyUnit>)((DeviceParameter<FrequencyMagnitude>)frequencyParameter).Magnitude).GetValue(frequencyUnit).Value, frequencyUnit);
// Old points may lie outside the new axis range, so the chart is emptied rather than rescaled.
MeasurementChart.Chart.Data.Clear();
MeasurementChart.Refresh();
}

private void OnStartFrequencyChanged(IDeviceParameter o)
{
FrequencyParameter frequencyParameter = o as FrequencyParameter;
if (frequencyParameter == null)
{
return;
}
FrequencyUnit frequencyUnit = FrequencyUnit.MHz;
MeasurementChart.Chart.XAxisMin = measurement.GetFrequencyInGlobalUnit(((DecimalMagnitude<FrequencyUnit>)((DeviceParameter<FrequencyMagnitude>)frequencyParameter).Magnitude).GetValue(frequencyUnit).Value, frequencyUnit);
MeasurementChart.Chart.Data.Clear();
MeasurementChart.Refresh();
}

private void OnMeasurementDataChanged()
{
RedrawSelectedChart();
// The redraw happens before recalculation. Result tabs are refreshed later, when the logic reports
// the new results.
DataHandler dataHandler = new DataHandler(measurement);
dataHandler.RecalculateResults();
}

private void OnMeasurementControlDataChanged(MeasurementControlDataInfo o)
{
UpdateDocuments();
}

public void OnResultsCalculated()
{
// The event can arrive on a worker thread. Invoke blocks that thread until ShowResults has run on
// the UI thread. Without a dispatcher, nothing is shown.
Dispatcher dispatcher = Dispatcher;
if (dispatcher == null)
{
return;
}
dispatcher.Invoke(new Action(ShowResults));
}

private void OnMeasurementStopped(Exception o)
{
// Max-hold of the Y range is released before the UI is rebuilt on the UI thread.
MeasurementChart.Chart.YAxisRangeMaxHold = false;
Dispatcher.Invoke(new Action(RefreshAfterStop));
}

public void UpdateUI()
{
this.MeasurementSettingControl.MeasurementImpl = measurement;
DevicesControl.DeviceParameterGetter = (IDeviceParameterGetter)Settings;
DevicesControl.Instruments = (DevicesCombination)measurement.Instruments;
UpdateDocuments();
}

/// <summary>
/// The traces tab depends on any data existing. The field-strength tab depends on the first result
/// list and the deviation tab on the second. Reinsertion uses indexes 1 and 2, then appends
/// deviation, which restores the order measurement, traces, field strength, deviation.
/// </summary>
private void UpdateDocuments()
{
UpdateYAxisLabel();
if (CurrentData.IsEmpty())
{
DocumentPane.Children.Remove(tracesDocument);
}
else if (!DocumentPane.Children.Contains(tracesDocument))
{
DocumentPane.Children.Insert(1, tracesDocument);
}
if (CurrentData.GetPositionsActiveTracesResultsData1().Count == 0)
{
DocumentPane.Children.Remove(fieldstrengthDocument);
}
else if (!DocumentPane.Children.Contains(fieldstrengthDocument))
{
DocumentPane.Children.Insert(2, fieldstrengthDocument);
}
if (CurrentData.GetPositionsActiveTracesResultsData().Count == 0)
{
DocumentPane.Children.Remove(deviationDocument);
}
else if (!DocumentPane.Children.Contains(deviationDocument))
{
DocumentPane.Children.Add(deviationDocument);
}
DisplayCurrentData();
}

private void UpdateYAxisLabel()
{
KeyValuePair<string, string> magnitudeNameAndUnit = Elvadex.MeasurementModules.Gui.Utils.GetMagnitudeNameAndUnit((DevicesCombination)measurement.Instruments, (Elvadex.MeasurementLogic.Settings.MeasurementSettings)Settings);
MeasurementChart.Chart.YAxisLabel = magnitudeNameAndUnit.Key;
MeasurementChart.Chart.YAxisUnit = magnitudeNameAndUnit.Value;
MeasurementChart.Chart.Refresh();
}

private void OnMeasurementStarted()
{
Dispatcher dispatcher = Dispatcher;
if (dispatcher == null)
{
return;
}
dispatcher.Invoke(new Action(PrepareMeasurementStart));
}

private void OnMeasurementFinished()
{
MeasurementChart.Chart.YAxisRangeMaxHold = false;
}

/// <summary>
/// Items accumulate across calls within one sweep, so the plotted series grows until
/// OnSweepFinished clears it.
/// </summary>
private void OnSweepDataAvailable(FrequencyLogMagnitudeItem[] o)
{
List<XYDataSeries> list = new List<XYDataSeries>();
foreach (FrequencyLogMagnitudeItem item in o)
{
((FrequencyDataSeriesAdapter<LogMagnitude>)measurementSeries).Add((FrequencyDataItemAdapter<LogMagnitude>)item);
}
list.Add(measurementSeries);
FrequencyHeightScanLogic<MeasurementSettings> scanLogic = (FrequencyHeightScanLogic<MeasurementSettings>)measurement.MeasurementLogic;
if ((object)scanLogic.MaxholdData != null)
{
((XYDataSeries)scanLogic.MaxholdData).Color = Color.Red;
list.Add((XYDataSeries)scanLogic.MaxholdData);
}
ModuleController.DisplayDataInChart((ChartBase)MeasurementChart.Chart, list);
}

private void OnSweepFinished()
{
measurementSeries.Clear();
}

public void SaveLayout(string file)
{
XmlLayoutSerializer xmlLayoutSerializer = new XmlLayoutSerializer(DockingManager);
xmlLayoutSerializer.Serialize(file);
}

public void LoadLayout(string file)
{
XmlLayoutSerializer xmlLayoutSerializer = new XmlLayoutSerializer(DockingManager);
xmlLayoutSerializer.Deserialize(file);
}

private void OnDocumentPanePropertyChanged(object sender, PropertyChangedEventArgs e)
{
// Other property changes on the pane do not change which chart is shown.
if (e.PropertyName != "SelectedContent" && e.PropertyName != "SelectedContentIndex")
{
return;
}
if (DocumentPane.SelectedContent == null)
{
return;
}
IChartDrawing chartDrawing = GetSelectedChartDrawing();
if (chartDrawing == null)
{
return;
}
// The selected chart's instance decides which data view the control panel switches to. A chart
// that matches none of the four leaves the view unchanged but is still redrawn.
if ((object)chartDrawing == MeasurementChart)
{
MeasurementControlComponent.SetDataView(MeasurementDataChartViewEnum.Measurement);
}
else if ((object)chartDrawing == TracesDataChart)
{
MeasurementControlComponent.SetDataView(MeasurementDataChartViewEnum.Traces);
}
else if ((object)chartDrawing == FieldstrengthDataChart)
{
MeasurementControlComponent.SetDataView(MeasurementDataChartViewEnum.Results);
}
else if ((object)chartDrawing == DeviationDataChart)
{
MeasurementControlComponent.SetDataView(MeasurementDataChartViewEnum.NoReferencePosition);
}
DisplayCurrentData();
}

protected void DisplayCurrentData()
{
IChartDrawing chartDrawing = GetSelectedChartDrawing();
if (chartDrawing == null)
{
return;
}
ChartControlComponent.Chart = (LineChart)chartDrawing.Chart;
if ((object)chartDrawing == FieldstrengthDataChart)
{
List<XYDataSeries> list = CurrentData.GetPositionsActiveTracesResultsData1();
if (list.Count <= 0)
{
return;
}
// The unit of the first result series picks the limit set. dBuV or dBm uses level limits and
// dBuV/m uses field-strength limits. With any other unit, the chart is attached to the data table
// but nothing is drawn.
FrequencyLogMagnitudeSeries frequencyLogMagnitudeSeries = (FrequencyLogMagnitudeSeries)(object)list[0];
if (frequencyLogMagnitudeSeries.AmplitudeUnit == LogUnit.dBuV || frequencyLogMagnitudeSeries.AmplitudeUnit == LogUnit.dBm)
{
DrawWithLimits(Settings.LimitsLevel, FieldstrengthDataChart);
}
else if (frequencyLogMagnitudeSeries.AmplitudeUnit == LogUnit.dBuVperm)
{
DrawWithLimits(Settings.LimitsFieldStrength, FieldstrengthDataChart);
}
}
else if ((object)chartDrawing == DeviationDataChart)
{
DrawWithLimits(Settings.LimitsDeviation, DeviationDataChart);
}
else
{
// Charts without limits send their drawn series straight to the data table.
ChartControlComponent.Data = chartDrawing.Draw(CurrentData, MeasurementControlComponent.MeasurementControlDataInfo, true);
}
}

private void DrawWithLimits(List<FactorData> limits, FrequencySeriesChartPanel chartPanel)
{
// Drawing is called with false here, unlike the charts without limits, and the limit lines are
// then laid over the frequency range and segments from the settings.
ChartControlComponent.Data = chartPanel.Draw(CurrentData, MeasurementControlComponent.MeasurementControlDataInfo, false);
FrequencyScanMeasurementSettings frequencyScanMeasurementSettings = (FrequencyScanMeasurementSettings)Settings;
ModuleController.DisplayLimitsInChart((ChartBase)chartPanel.Chart, frequencyScanMeasurementSettings.FrequencyRange, frequencyScanMeasurementSettings.FrequencySegments, limits);
}

private IChartDrawing GetSelectedChartDrawing()
{
if (DocumentPane.SelectedContent == null || (object)measurement == null)
{
return null;
}
return DocumentPane.SelectedContent.Content as IChartDrawing;
}

private void RedrawSelectedChart()
{
IChartDrawing chartDrawing = GetSelectedChartDrawing();
if (chartDrawing == null)
{
return;
}
// Unlike DisplayCurrentData, this discards the returned series, so the data table keeps its
// previous contents.
chartDrawing.Draw(CurrentData, MeasurementControlComponent.MeasurementControlDataInfo, true);
}

private void OnChartDataRefresh(List<XYDataSeries> o)
{
ChartControlComponent.Data = o;
}

private void ShowResults()
{
UpdateDocuments();
// After a calculation, the field-strength tab is preferred and the deviation tab is the fallback.
// If neither exists, the selected tab stays as it was.
int index = DocumentPane.Children.IndexOf(fieldstrengthDocument);
if (index >= 0)
{
DocumentPane.SelectedContentIndex = index;
return;
}
index = DocumentPane.Children.IndexOf(deviationDocument);
if (index >= 0)
{
DocumentPane.SelectedContentIndex = index;
}
}

private void RefreshAfterStop()
{
UpdateUI();
}

private void PrepareMeasurementStart()
{
// The chart title comes from the selected position, which the cast assumes to be a
// MeasurementPositionData.
MeasurementChart.Chart.Title = ((MeasurementPositionData<XYDataSeries>)MeasurementControlComponent.MeasurementControlDataInfo.SelectedPosition).Name;
DocumentPane.SelectedContentIndex = 0;
// The Y range is held while the run is in progress and released again by OnMeasurementFinished or
// OnMeasurementStopped.
MeasurementChart.Chart.YAxisRangeMaxHold = true;
measurementSeries = new FrequencyLogMagnitudeSeries("Measurement Data");
measurementSeries.YLabel = "Measurement";
UpdateUI();
}
}
}
