/*
 * Keeps the active measurement module and pool as shared static state and builds the editing
 * handlers and chart helpers that the module screens use. Each handler opens a modal editor window
 * owned by the main window. Only when the dialog is not canceled does it write the result back,
 * either into measurement settings (followed by a setting-changed notification) or into a
 * caller-owned list that is edited in place. Factories append a new entry to that shared list
 * before returning a handler for it. The chart overloads all lead to one method that clears the
 * chart, fits axis range and unit to the non-empty series, then adds styled series and optionally
 * redraws; limit lines are built separately, clipped to a frequency range and added on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.Settings;
using Elvadex.Common.IO;
using Elvadex.Common.Gui;
using System.Drawing;
using Elvadex.Gui.Charting;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using FrequencyRange = Elvadex.MeasurementLogic.Parameters.FrequencyRange;

namespace Elvadex.MeasurementModules
{
    public static class ModuleController
    {
        /// <summary>
        /// Line width given to series picked by index in DisplayDataInChart and to every limit line
        /// from GetLimitsChartSeries.
        /// </summary>
        public const int BOLD_LINE_WIDTH = 3;

        /// <summary>
        /// Static and shared by every caller in the process; nothing in this class reads it.
        /// </summary>
        public static MeasurementModulePool MeasurementModulePool { get; set; }

        /// <summary>
        /// Active module shared by all helpers here: ActiveMeasurementFile and the chart unit logic
        /// read it null-tolerantly, but GetLimitsChartSeries dereferences Module.UiState directly,
        /// so it must be set before limits are drawn.
        /// </summary>
        public static MeasurementModule Module { get; set; }

        public static string ActiveMeasurementFile
        {
            // Null when no module is set or the module has no file.
            get { return Module?.File; }
        }

        /// <summary>
        /// Default folder for the factor editors' file dialogs.
        /// </summary>
        public static string SaveLoadDirectory
        {
            get
            {
                // Without an active measurement file the global factor file path is used;
                // otherwise the folder containing that file.
                if (ActiveMeasurementFile == null)
                    return Globals.FileOpenPaths.FactorFilePath;

                return Path.GetDirectoryName(ActiveMeasurementFile);
            }
        }

        #region FrequencySegmentsEditor

        /// <summary>
        /// Edits the frequency segments stored on a device driver info object, handing the dialog a
        /// separate container so a canceled dialog leaves the driver info's property untouched.
        /// </summary>
        public class DeviceDriverFrequencySegmentsEditingHandler : EntryActionHandler
        {
            private readonly DeviceDriverInfo deviceDriverInfo;
            
            public DeviceDriverFrequencySegmentsEditingHandler(DeviceDriverInfo driverInfo)
            {
                deviceDriverInfo = driverInfo;
            }

            public override void EditEntry()
            {
                #region Caluclate update frequency segments

                // A driver without segments has nothing to edit, so no dialog is shown.
                if (deviceDriverInfo.FrequencySegments == null)
                {
                    return;
                }

                FrequencySegments updatedFrequencySegments = new FrequencySegments();
                // The dialog gets a new FrequencySegments filled from ObjectUtils.Clone of the
                // driver's segments rather than the driver's own list.
                updatedFrequencySegments.AddRange(ObjectUtils.Clone(deviceDriverInfo.FrequencySegments));

                #endregion

                FrequencySegmentsEditorWindow window = new FrequencySegmentsEditorWindow();
                window.ParameterValueSegmentsEditingMode = true;
                window.FrequencySegments = updatedFrequencySegments;
                window.Owner = Application.Current.MainWindow;
                window.ShowDialog();

                if (!window.IsCanceled)
                {
                    updatedFrequencySegments = (FrequencySegments)window.FrequencySegments;
                    // Stored as a new List<FrequencySegment> built from the dialog's result,
                    // because the driver info holds a plain list rather than the FrequencySegments
                    // collection.
                    deviceDriverInfo.FrequencySegments = new List<FrequencySegment>(updatedFrequencySegments);
                }
            }

            public override string GetEntryName()
            {
                // Returns an empty name for this entry.
                return "";
            }
        }

        /// <summary>
        /// Edits the frequency segments of a scan measurement's settings through
        /// StoreFrequencySegments; the step column is shown unless the caller's hook says
        /// otherwise.
        /// </summary>
        public class FrequencySegmentsEditingHandler<T> : EntryActionHandler where T : FrequencyScanMeasurementSettings
        {
            private readonly MeasurementLogicAdapter<T> measurementLogic;
            private readonly Func<bool> stepColumnVisibiltyDeterminationHookMethod;

            public FrequencySegmentsEditingHandler(MeasurementLogicAdapter<T> measurementLogic, Func<bool> stepColumnVisibilityDeterminator = null)
            {
                this.measurementLogic = measurementLogic;
                // Defaults to showing the step column, unlike the non-generic handler below, whose
                // default hides it.
                this.stepColumnVisibiltyDeterminationHookMethod = stepColumnVisibilityDeterminator ?? (() => true);
            }

            public override void EditEntry()
            {
                // The hook runs on every edit, so column visibility follows whatever state it
                // reads at that moment.
                ModuleController.StoreFrequencySegments(measurementLogic, stepColumnVisibiltyDeterminationHookMethod());
            }

            public override string GetEntryName()
            {
                // Shows the name of the segments currently held in the measurement settings, so it
                // changes after an accepted edit.
                return measurementLogic.MeasurementSettings.FrequencySegments.Name;
            }
        }

        /// <summary>
        /// Edits a given FrequencySegments object and passes the accepted result to the caller's
        /// callback; the callback's bool return value is ignored.
        /// </summary>
        public class FrequencySegmentsEditingHandler : EntryActionHandler
        {
            private readonly FrequencySegments frequencySegments;
            private readonly Func<bool> stepColumnVisibiltyDeterminationHookMethod;
            private readonly Predicate<FrequencySegments> editingHandler;

            public FrequencySegmentsEditingHandler(FrequencySegments frequencySegments, Predicate<FrequencySegments> editingHandler,
                                                   Func<bool> stepColumnVisibilityDeterminator = null)
            {
                this.frequencySegments                    = frequencySegments;
                // Defaults to hiding the step column.
                this.stepColumnVisibiltyDeterminationHookMethod = stepColumnVisibilityDeterminator ?? (() => false);
                this.editingHandler = editingHandler;
            }

            public override void EditEntry()
            {
                FrequencySegments updatedFrequencySegments = ModuleController.EditFrequencySegments(frequencySegments, stepColumnVisibiltyDeterminationHookMethod());

                // EditFrequencySegments returns null on cancel, so the callback runs only for
                // accepted edits.
                if (updatedFrequencySegments != null)
                {
                    editingHandler(updatedFrequencySegments);
                }
            }

            public override string GetEntryName()
            {
                // Name of the segments passed in at construction; it does not change after an
                // edit.
                return frequencySegments.Name;
            }
        }

        /// <summary>
        /// Shows the segments editor and returns its segments, or null when canceled. The argument
        /// is typed object but cast to FrequencySegments, so any other non-null type throws
        /// InvalidCastException before the window opens.
        /// </summary>
        private static FrequencySegments EditFrequencySegments(object frequencySegments, bool stepColumnVisible = false)
        {
            FrequencySegmentsEditorWindow window = new FrequencySegmentsEditorWindow
            {
                IsStepColumnVisible = stepColumnVisible,
                FrequencySegments = (FrequencySegments)frequencySegments,
                Owner = Application.Current.MainWindow
            };

            window.ShowDialog();

            if (!window.IsCanceled)
            {
                return (FrequencySegments)window.FrequencySegments;
            }

            return null;
        }
        
        #endregion

        #region FieldStrengthSegmentsEditor

        /// <summary>
        /// Fills the settings' segments from the instruments and devices, shows them in the editor,
        /// then stores the accepted result and fires the FrequencySegments setting change, in that
        /// order, so listeners see the new value.
        /// </summary>
        private static void StoreFrequencySegments<T>(MeasurementLogicAdapter<T> measurementLogic, bool stepColumnVisible) where T : FrequencyScanMeasurementSettings
        {
            // Found by reflection because MeasurementLogicAdapter<T> itself does not expose it;
            // when the runtime type has no public DevicesSetup property the value is null and null
            // is passed on as the devices setup.
            object devices = measurementLogic.GetType().GetProperty("DevicesSetup")?.GetValue(measurementLogic);
            FrequencySegments filledInFrequencySegments = measurementLogic.MeasurementSettings.GetUpdatedFrequencySegments(measurementLogic.Instruments, (DevicesSetup)devices);
            FrequencySegmentsEditorWindow window = new FrequencySegmentsEditorWindow();

            window.IsStepColumnVisible = stepColumnVisible;
            window.FrequencySegments = filledInFrequencySegments;
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();

            if (!window.IsCanceled)
            {
                filledInFrequencySegments = window.FrequencySegments;
                measurementLogic.MeasurementSettings.FrequencySegments = filledInFrequencySegments;
                measurementLogic.MeasurementSettings.FireSettingChanged(MeasurementSettingNamesEnum.FrequencySegments);
            }
        }

        /// <summary>
        /// Field strength counterpart of StoreFrequencySegments: segments are refreshed from
        /// instruments and devices, edited in the dialog, and stored in settings with a change
        /// notification only when accepted.
        /// </summary>
        private static void StoreFieldStrengthSegments<T>(MeasurementLogicAdapter<T> measurementLogic) where T : FieldStrengthScanMeasurementSettings
        {
            object devices = measurementLogic.GetType().GetProperty("DevicesSetup")?.GetValue(measurementLogic);
            FieldStrengthSegments     filledInFrequencySegments = measurementLogic.MeasurementSettings.GetUpdatedFieldStrengthSegments(measurementLogic.Instruments, (DevicesSetup)devices);
            FieldStrengthSegmentsEditorWindow window                   = new FieldStrengthSegmentsEditorWindow();

            window.Segments = filledInFrequencySegments;
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();

            if (!window.IsCanceled)
            {
                filledInFrequencySegments = window.Segments;
                measurementLogic.MeasurementSettings.FieldStrengthSegments = filledInFrequencySegments;
                measurementLogic.MeasurementSettings.FireSettingChanged(MeasurementSettingNamesEnum.FrequencySegments);
            }
        }

        /// <summary>
        /// Entry handler that opens the field strength segments editor for a measurement's
        /// settings.
        /// </summary>
        public class FieldStrengthSegmentsEditingHandler<T> : EntryActionHandler where T : FieldStrengthScanMeasurementSettings
        {
            private readonly MeasurementLogicAdapter<T> measurementLogic;

            public FieldStrengthSegmentsEditingHandler(MeasurementLogicAdapter<T> measurementLogic)
            {
                this.measurementLogic = measurementLogic;
            }

            public override void EditEntry()
            {
                ModuleController.StoreFieldStrengthSegments(measurementLogic);
            }

            public override string GetEntryName()
            {
                // Reads the name from the settings each time, so an accepted edit changes the
                // displayed name.
                return measurementLogic.MeasurementSettings.FieldStrengthSegments.Name;
            }
        }

        #endregion

        /// <summary>
        /// Colour of every limit line built by GetLimitsChartSeries.
        /// </summary>
        public static readonly Color LIMIT_COLOR = Color.Red;

        #region Frequency Response Chart Data methods

        /// <summary>
        /// Shows one series. The chart is cleared even when the series is null or empty, and in
        /// that case it is not refreshed.
        /// </summary>
        public static void DisplayDataInChart(ChartBase chart, XYDataSeries dataSeries, bool useGlobalDomainUnit = true)
        {
            if (chart == null)
                return;

            chart.Data.Clear();

            if (dataSeries != null && dataSeries.Count > 0)
            {
                // Fits axis range and unit before the series is added, so the chart series is
                // built after any frequency unit change on the data.
                DisplayDataInChart(chart, useGlobalDomainUnit, dataSeries);
                chart.Data.Add(dataSeries.ToChartSeries());
                chart.Refresh();
            }
        }

        /// <summary>
        /// Fits the chart's X axis to the given series. With no series it only moves a frequency
        /// axis to the UI frequency unit. Otherwise each frequency series is switched to the target
        /// unit, any set axis bounds are converted, and the bounds are then refitted to the
        /// combined X range. Axis labels and units come from the first series.
        /// </summary>
        private static void DisplayDataInChart(ChartBase chart, bool useGlobalDomainUnit = true, params XYDataSeries[] dataSeries)
        {
            double minX = double.PositiveInfinity, maxX = double.NegativeInfinity;

            FrequencyUnit? currentFrequencyUnit = null;

            if (dataSeries == null || dataSeries.Length == 0)
            {
                currentFrequencyUnit = Module?.UiState?.FrequencyUnit;

                // Both units must be frequency units, so a non-frequency axis never gets a
                // frequency unit label.
                if (useGlobalDomainUnit && currentFrequencyUnit.HasValue
                    && FrequencyMagnitude.IsFrequencyUnit(chart.XAxisUnit) && FrequencyMagnitude.IsFrequencyUnit(currentFrequencyUnit.ToString()))
                {
                    chart.XAxisUnit = currentFrequencyUnit.ToString();
                }

                return;
            }

            // determine min and max data set values
            foreach (XYDataSeries dataSerie in dataSeries)
            {
                IFrequencyDataSeries frequencyDataSeries = dataSerie as IFrequencyDataSeries;

                if (frequencyDataSeries != null)
                {
                    currentFrequencyUnit = Module?.UiState?.FrequencyUnit;

                    // Example: with useGlobalDomainUnit true and the UI set to MHz, a kHz series
                    // is switched to MHz; if no module or UI state exists, the series keeps its
                    // own unit.
                    FrequencyUnit targetFrequencyUnit = useGlobalDomainUnit
                        ? currentFrequencyUnit ?? frequencyDataSeries.FrequencyUnit
                        : frequencyDataSeries.FrequencyUnit;

                    if (frequencyDataSeries.FrequencyUnit != targetFrequencyUnit)
                    {
                        // Only assigned when it differs from the target unit.
                        frequencyDataSeries.FrequencyUnit = targetFrequencyUnit;
                    }

                    // convert the current axis range into the target frequency unit
                    if (chart.XAxisUnit != null && chart.XAxisUnit != targetFrequencyUnit.ToString())
                    {
                        // NaN bounds are left as they are. Example: an axis in kHz with minimum
                        // 1000 becomes 1 when the target is MHz. Convert.ToDecimal throws
                        // OverflowException for infinite or out-of-range bounds.
                        if (!Double.IsNaN(chart.XAxisMin))
                        {
                            chart.XAxisMin = Convert.ToDouble(new FrequencyMagnitude(Convert.ToDecimal(chart.XAxisMin), chart.XAxisUnit).GetValue(targetFrequencyUnit).Value);
                        }

                        if (!Double.IsNaN(chart.XAxisMax))
                        {
                            chart.XAxisMax = Convert.ToDouble(new FrequencyMagnitude(Convert.ToDecimal(chart.XAxisMax), chart.XAxisUnit).GetValue(targetFrequencyUnit).Value);
                        }
                    }

                    chart.XAxisUnit = targetFrequencyUnit.ToString();
                }

                // Read after the unit change above, so all series contribute values in the same
                // target unit. Example: series spanning 10–100 and 50–200 give minX 10 and maxX
                // 200.
                decimal[] minMax = dataSerie.GetMinMaxXValues();
                minX = Math.Min((double)minMax[0], minX);
                maxX = Math.Max((double)minMax[1], maxX);
            }

            // The loop always ran at least once and decimal values are finite, so minX is finite
            // here and the axis minimum ends up equal to the smallest X across all series.
            if (Double.IsNaN(chart.XAxisMin) || (!Double.IsInfinity(minX) && chart.XAxisMin != minX))
            {
                chart.XAxisMin = minX;
            }

            if (Double.IsNaN(chart.XAxisMax) || (!Double.IsInfinity(maxX) && chart.XAxisMax != maxX))
            {
                chart.XAxisMax = maxX;
            }

            // Assigned last, so the first series' labels and units replace any axis unit the loop
            // set.
            XYDataSeries firstDataSeries = dataSeries[0];
            chart.XAxisLabel = firstDataSeries.XLabel;
            chart.YAxisLabel = firstDataSeries.YLabel;
            chart.XAxisUnit = firstDataSeries.XUnit;
            chart.YAxisUnit = firstDataSeries.YUnit;
        }

        /// <summary>
        /// Shortest overload: no bold series, no point shapes, refresh and the global UI frequency
        /// unit.
        /// </summary>
        public static void DisplayDataInChart(ChartBase chart, List<XYDataSeries> dataSeriesCollection)
        {
            DisplayDataInChart(chart, dataSeriesCollection, (int[])null);
        }

        public static void DisplayDataInChart(ChartBase chart, List<XYDataSeries> dataSeriesCollection, params int[] drawBoldIndexes)
        {
            DisplayDataInChart(chart, dataSeriesCollection, false, drawBoldIndexes);
        }

        public static void DisplayDataInChart(ChartBase chart, List<XYDataSeries> dataSeriesCollection, bool drawShapes, params int[] drawBoldIndexes)
        {
            DisplayDataInChart(chart, dataSeriesCollection, drawShapes, true, drawBoldIndexes);
        }

        public static void DisplayDataInChart(ChartBase chart, List<XYDataSeries> dataSeriesCollection, bool drawShapes, bool refresh, 
                                              params int[] drawBoldIndexes)
        {
            DisplayDataInChart(chart, true, dataSeriesCollection, drawShapes, refresh, drawBoldIndexes);
        }

        /// <summary>
        /// Main overload for several series. Null and empty entries are skipped both for axis
        /// fitting and for display.
        /// </summary>
        public static void DisplayDataInChart(ChartBase chart, bool useGlobalDomainUnit, List<XYDataSeries> dataSeriesCollection, 
                                              bool drawShapes, bool refresh, params int[] drawBoldIndexes)
        {
            if (chart == null)
                return;

            chart.Data.Clear();

            if (dataSeriesCollection != null && dataSeriesCollection.Count > 0)
            {
                // The axis range is fitted to all non-empty series together.
                DisplayDataInChart(chart, useGlobalDomainUnit, dataSeriesCollection.Where(dataSerie => dataSerie != null && dataSerie.Count != 0).ToArray());

                // i counts only series that are actually added, so drawBoldIndexes refer to
                // positions among non-empty series. Example: for [A, empty, B], index 1 makes B
                // bold.
                int i = 0;
                foreach (XYDataSeries dataSerie in dataSeriesCollection)
                {
                    if (dataSerie != null && dataSerie.Count != 0)
                    {
                        ChartSeries cs = dataSerie.ToChartSeries();
                        cs.DrawPointShapes = drawShapes;

                        if (drawBoldIndexes != null && drawBoldIndexes.Contains(i))
                        {
                            cs.LineWidth = BOLD_LINE_WIDTH;
                        }

                        chart.Data.Add(cs);
                        i++;
                    }
                }
            }
            else
            {
                // An empty or null collection still updates the axis unit through the no-series
                // path.
                DisplayDataInChart(chart, useGlobalDomainUnit, null);
            }

            // With refresh false the chart is cleared and refilled but not redrawn until the
            // caller refreshes it.
            if (refresh)
                chart.Refresh();
        }

        /// <summary>
        /// Displays the Limits chart series within an interface represented by chart, 
        /// with a FrequencyRange segment and a list of LimitsData
        /// </summary>
        public static void DisplayLimitsInChart(ChartBase chart, FrequencyRange frequencyRange, FrequencySegments frequencySegments, List<FactorData> limitsData)
        {
            // Appends to the chart without clearing it, so limits are added on top of series
            // already shown.
            chart.Data.AddRange(GetLimitsChartSeries(frequencyRange, frequencySegments, limitsData));
            chart.Refresh();
        }

        /// <summary>
        /// Builds limit lines from the first FactorData only. Each limit series is clipped to the
        /// overlap of the frequency range and its own span in the UI unit, sampled at every segment
        /// frequency inside that overlap, and shifted by the theory series when one is given.
        /// Returns an empty list when no limits exist.
        /// </summary>
        public static List<ChartSeries> GetLimitsChartSeries(FrequencyRange frequencyRange, FrequencySegments frequencySegments,
                                                             List<FactorData> limitsData, FrequencyLogMagnitudeSeries theorySeries = null)
        {
            List<ChartSeries> myDataset = new List<ChartSeries>();

            if (limitsData != null && limitsData.Count > 0 && !limitsData[0].IsEmpty())
            {
                foreach (FrequencyLogMagnitudeSeries limitSeries in limitsData[0].DataSeriesCollection)
                {
                    // Requires Module and its UiState to be set; all X values below are in this
                    // unit.
                    FrequencyUnit targetFreqUnit = Module.UiState.FrequencyUnit;

                    decimal start = frequencyRange.Start.Magnitude.GetValue(targetFreqUnit).Value;
                    decimal stop  = frequencyRange.Stop.Magnitude.GetValue(targetFreqUnit).Value;

                    decimal ldpStart = limitSeries.MinFrequency.GetValue(targetFreqUnit).Value;
                    decimal ldpStop  = limitSeries.MaxFrequency.GetValue(targetFreqUnit).Value;

                    // Example: a 30–1000 MHz range and a limit defined over 0.15–200 MHz are
                    // clipped to 30–200 MHz.
                    start = Math.Max(start, ldpStart);
                    stop  = Math.Min(stop, ldpStop);

                    // Y offset added to every limit point: 0 without a theory series, otherwise
                    // the theory curve interpolated at the frequency converted into the theory
                    // series' own unit.
                    Func<decimal, double> deltaThresholdDelegate = frequency =>
                    {
                        double theoryValue = 0d;

                        if (theorySeries != null)
                        {
                            bool resultsIdB = limitSeries.AmplitudeUnit == LogUnit.dB;
                            var frequencyValue = new FrequencyMagnitude(frequency, targetFreqUnit).GetValue(theorySeries.FrequencyUnit);

                            theoryValue = Convert.ToDouble(theorySeries.GetYInterpolated(frequencyValue.Value, resultsIdB, false));
                        }

                        return theoryValue;
                    };

                    // No series is produced when the overlap is empty or a single frequency.
                    if (start < stop)
                    {
                        bool resultsIdB = limitSeries.AmplitudeUnit == LogUnit.dB;

                        XYDataSeries limitSeriesInFrequencyRange = new XYDataSeries(String.Empty);
                        // The limit is interpolated at its own frequency unit, but the point is
                        // stored at the UI-unit start frequency so the clipped series lies fully
                        // in the target unit.
                        limitSeriesInFrequencyRange.Add(start, limitSeries.GetYInterpolated(new FrequencyMagnitude(start, targetFreqUnit).GetValue(limitSeries.FrequencyUnit).Value, resultsIdB, false).Value);
                        for (int x = 0; x < limitSeries.Count; x++)
                        {
                            decimal limitValue = new FrequencyMagnitude(limitSeries.GetX(x), limitSeries.FrequencyUnit).GetValue(targetFreqUnit).Value ;
                            // Strict bounds keep limit points that equal start or stop from
                            // duplicating the interpolated end points.
                            if (start < limitValue && limitValue < stop)
                            {
                                limitSeriesInFrequencyRange.Add(limitValue, limitSeries.GetY(x));
                            }
                        }
                        limitSeriesInFrequencyRange.Add(stop, limitSeries.GetYInterpolated(new FrequencyMagnitude(stop, targetFreqUnit).GetValue(limitSeries.FrequencyUnit).Value, resultsIdB, false).Value);

                        ChartSeries newChartSeries = new ChartSeries(limitSeries.Name);

                        // Segment frequencies in the UI unit; they add extra points so the line is
                        // sampled at each measurement frequency between limit points.
                        var linearFreqSteps = frequencySegments.GetFrequencies(targetFreqUnit);
                        // Each step emits the left point of the interval and then any segment
                        // frequencies strictly inside it; the last point is added after the loop.
                        for (int i = 1; i < limitSeriesInFrequencyRange.Count; i++)
                        {
                            decimal previousFrequency = limitSeriesInFrequencyRange.GetX(i-1);
                            decimal currentFrequency = limitSeriesInFrequencyRange.GetX(i);

                            newChartSeries.Add(new ChartPoint((double)limitSeriesInFrequencyRange.GetX(i - 1),
                                (double)limitSeriesInFrequencyRange.GetY(i - 1) + deltaThresholdDelegate(previousFrequency)));

                            foreach (var freq in linearFreqSteps)
                            {
                                if (freq > previousFrequency && freq < currentFrequency)
                                {
                                    // Interpolates on the clipped series, whose X values are
                                    // already in the target unit, so freq needs no conversion.
                                    newChartSeries.Add(new ChartPoint((double)freq,
                                        (double)limitSeriesInFrequencyRange.GetYInterpolated(freq, resultsIdB, false).Value + deltaThresholdDelegate(freq)));
                                }
                            }
                        }

                        // The final Y is the value interpolated at stop when the clipped series
                        // was built.
                        newChartSeries.Add(new ChartPoint((double)stop,
                            (double)limitSeriesInFrequencyRange.GetY(limitSeriesInFrequencyRange.Count - 1) + deltaThresholdDelegate(stop)));

                        newChartSeries.DrawPointShapes = false;
                        newChartSeries.Color = LIMIT_COLOR;
                        newChartSeries.LineWidth = BOLD_LINE_WIDTH;
                        myDataset.Add(newChartSeries);
                    }
                }
            }

            return myDataset;
        }

        #endregion

        /// <summary>
        /// Each CreateHandler call appends a new factor to the shared list and returns a handler
        /// positioned on it. The new factor takes the type of the first entry, or the default
        /// constructor when the list is empty.
        /// </summary>
        public class FactorDataEditingHandlerFactory : IEntryActionHandlerFactory
        {
            string factorName;
            List<FactorData> list;
            string initialDirectory;

            public FactorDataEditingHandlerFactory(string factorName, List<FactorData> list, string initialDirectory = null)
            {
                this.factorName = factorName;
                this.list = list;
                this.initialDirectory = initialDirectory;
            }

            public EntryActionHandler CreateHandler()
            {
                FactorData factor;
                if (list.Count > 0)
                    factor = FactorData.Create(list[0].FactorType);
                else
                    factor = new FactorData();
                list.Add(factor);
                return new FactorDataEditingHandler(factorName, factor, list, initialDirectory);
            }
        }

        /// <summary>
        /// Edits one selected FactorData inside a caller-owned list. Edits replace the entry at its
        /// position, and moves and deletes act on the list in place.
        /// </summary>
        public class FactorDataEditingHandler : EntryActionHandler
        {
            readonly string factorName;
            readonly List<FactorData> list;
            bool canceled;
            FactorData selectedFactor;
            string initialDirectory;

            public FactorDataEditingHandler(string factorName, FactorData factorData, List<FactorData> list, string initialDirectory = null)
            {
                // With no factor given, the first list entry is selected; in that case list must
                // not be null.
                if (factorData == null && list.Count > 0)
                    factorData = list[0];
                this.factorName = factorName;
                selectedFactor = factorData;
                this.list = list;
                this.InitialDirectory = initialDirectory ?? SaveLoadDirectory;
            }

            #region EntryActionHandler Members
     
            public override void EditEntry()
            {
                // Set before the dialog so a canceled dialog or a null result leaves isSuccess
                // false.
                canceled = true;

                FactorData data = null;
                FactorDataEditorWindow window = new FactorDataEditorWindow();
                window.Title = factorName ?? "";
                window.FactorData = selectedFactor;
                window.InitialDirectory = this.InitialDirectory;
                window.Owner = Application.Current.MainWindow;
                window.ShowDialog();
                if (!window.IsCanceled)
                {
                    data = window.FactorData;
                    if (data == null)
                        return;

                    if (list != null)
                    {
                        // Replaces the entry at the same position. Example: with [A, B, C] and B
                        // selected, an edit gives [A, B', C]. An entry not in the list is
                        // appended.
                        int i = list.IndexOf(selectedFactor);
                        if (i > -1)
                        {
                            list.RemoveAt(i);
                        }
                        else
                        {
                            i = list.Count;
                        }
                        list.Insert(i, data);
                    }
                    // The handler follows the edited object, so later moves, deletes and names act
                    // on it.
                    selectedFactor = data;
                    canceled = false;
                }
            }

            /// <summary>
            /// Current selected factor.
            /// </summary>
            public FactorData FactorData
            {
                get { return selectedFactor; }
            }

            /// <summary>
            /// Example: in [A, B, C], B moves to index 0; A at index 0 stays there.
            /// </summary>
            public override void MoveEntryUp()
            {
                if (list != null)
                {
                    int i = list.IndexOf(selectedFactor);
                    if (i > -1)
                    {
                        list.Remove(selectedFactor);
                        list.Insert(Math.Max(i - 1, 0), selectedFactor);
                    }
                }
            }

            public override void MoveEntryDown()
            {
                if (list != null)
                {
                    int i = list.IndexOf(selectedFactor);
                    if (i > -1)
                    {
                        list.Remove(selectedFactor);
                        // Remove shrinks the list first, so the last entry goes back to the end.
                        // Example: in [A, B, C], C at index 2 is reinserted at Min(3, 2) = 2.
                        list.Insert(Math.Min(i + 1, list.Count), selectedFactor);
                    }
                }
            }

            /// <summary>
            /// Shows the file name when the factor was loaded or saved, "Not saved" for data
            /// without a file, and null when nothing is selected or the factor is empty.
            /// </summary>
            public override string GetEntryName()
            {

                string factorName;
                if (selectedFactor == null)
                    factorName = null;
                else if (selectedFactor.File != null)
                    factorName = Path.GetFileName(selectedFactor.File);
                else
                    factorName = selectedFactor.IsEmpty() ? null : "Not saved";

                return factorName;
            }

            /// <summary>
            /// At least one entry stays in the list: with more than one the selected factor is
            /// removed, the last remaining one is cleared instead, and an empty list is left alone.
            /// </summary>
            public override void DeleteEntry()
            {
                if (list != null)
                {
                    if (list.Count > 1)
                    {
                        list.Remove(selectedFactor);
                    }
                    else if (list.Count == 1)
                    {
                        selectedFactor.Clear();
                    }
                }
            }

            public override bool isSuccess
            {
                // The field starts false, so this is true before any edit and afterwards reflects
                // the most recent EditEntry.
                get { return !canceled; }
            }

            public string InitialDirectory
            {
                get { return initialDirectory; }
                set { initialDirectory = value; }
            }
            #endregion
        }

        /// <summary>
        /// Each CreateHandler call appends a copy of the template factor to the shared list and
        /// returns a handler for that copy, titled with the template's name.
        /// </summary>
        public class FactorDataGenericEditingHandlerFactory : IEntryActionHandlerFactory
        {
            FactorDataGeneric<XYDataSeries> factor;
            List<FactorDataGeneric<XYDataSeries>> list;
            string initialDirectory;

            public FactorDataGenericEditingHandlerFactory(FactorDataGeneric<XYDataSeries> factor,
                List<FactorDataGeneric<XYDataSeries>> list, string initialDirectory = null)
            {
                if (factor == null)
                    throw new ArgumentNullException("factor must not be null");
                this.factor = factor;
                this.list = list;
                // The folder is resolved once here, from the active measurement file at
                // construction time.
                this.initialDirectory = initialDirectory ?? SaveLoadDirectory;
            }

            public EntryActionHandler CreateHandler()
            {
                FactorDataGeneric<XYDataSeries> newFactor = factor.Copy<FactorDataGeneric<XYDataSeries>>(false);
                list.Add(newFactor);
                return new FactorDataGenericEditingHandler(factor.Name, newFactor, list, initialDirectory);
            }
        }

        /// <summary>
        /// Works like FactorDataEditingHandler for FactorDataGeneric&lt;XYDataSeries&gt; entries,
        /// with an optional Y value format for the editor's table.
        /// </summary>
        public class FactorDataGenericEditingHandler : EntryActionHandler
        {
            string factorName;
            List<FactorDataGeneric<XYDataSeries>> list;
            bool canceled;
            FactorDataGeneric<XYDataSeries> selectedFactor;
            string initialDirectory;
            string yValueStringFormat;

            public FactorDataGenericEditingHandler(string factorName,
                FactorDataGeneric<XYDataSeries> factorData, List<FactorDataGeneric<XYDataSeries>> list,
                string initialDirectory = null, string yValueStringFormat = null)
            {
                if (factorData == null && list.Count > 0)
                    factorData = list[0];
                this.factorName = factorName;
                selectedFactor = factorData;
                this.list = list;
                this.InitialDirectory = initialDirectory ?? SaveLoadDirectory;
                this.yValueStringFormat = yValueStringFormat;
            }

            #region EntryActionHandler Members

            public override void EditEntry()
            {
                canceled = true;

                FactorDataGeneric<XYDataSeries> data = null;

                FactorDataGenericEditorWindow window;

                // The window gets the selected factor through its constructor rather than a
                // property.
                window = new FactorDataGenericEditorWindow(selectedFactor);
                window.Title = factorName ?? "";
                window.InitialDirectory = this.InitialDirectory;
                window.Owner = Application.Current.MainWindow;
                // The table's own Y format is kept unless a format was supplied.
                if(yValueStringFormat != null)
                    window.DataTable.YValueStringFormat = yValueStringFormat;
                window.ShowDialog();
                if (!window.IsCanceled)
                {
                    data = window.FactorData;
                    if (data == null)
                        return;

                    if (list != null)
                    {
                        // Same in-place replacement as FactorDataEditingHandler: same index when
                        // found, otherwise appended.
                        int i = list.IndexOf(selectedFactor);
                        if (i > -1)
                        {
                            list.RemoveAt(i);
                        }
                        else
                        {
                            i = list.Count;
                        }
                        list.Insert(i, data);
                    }
                    selectedFactor = data;
                    canceled = false;
                }
            }

            /// <summary>
            /// Current selected factor.
            /// </summary>
            public FactorDataGeneric<XYDataSeries> FactorData
            {
                get { return selectedFactor; }
            }

            /// <summary>
            /// At index 0 the entry stays first.
            /// </summary>
            public override void MoveEntryUp()
            {
                if (list != null)
                {
                    int i = list.IndexOf(selectedFactor);
                    if (i > -1)
                    {
                        list.Remove(selectedFactor);
                        list.Insert(Math.Max(i - 1, 0), selectedFactor);
                    }
                }
            }

            /// <summary>
            /// Because Remove shrinks the list first, the last entry is reinserted at the end.
            /// </summary>
            public override void MoveEntryDown()
            {
                if (list != null)
                {
                    int i = list.IndexOf(selectedFactor);
                    if (i > -1)
                    {
                        list.Remove(selectedFactor);
                        list.Insert(Math.Min(i + 1, list.Count), selectedFactor);
                    }
                }
            }

            /// <summary>
            /// File name when saved, "Not saved" for non-empty data without a file, otherwise null.
            /// </summary>
            public override string GetEntryName()
            {
                string factorName;

                if (selectedFactor == null)
                    factorName = null;
                else if (selectedFactor.File != null)
                    factorName = Path.GetFileName(selectedFactor.File);
                else
                    factorName = selectedFactor.IsEmpty() ? null : "Not saved";

                return factorName;
            }

            /// <summary>
            /// Removes the selected entry only while more than one remains; the last one is cleared
            /// instead.
            /// </summary>
            public override void DeleteEntry()
            {
                if (list != null)
                {
                    if (list.Count > 1)
                    {
                        list.Remove(selectedFactor);
                    }
                    else if (list.Count == 1)
                    {
                        selectedFactor.Clear();
                    }
                }
            }

            public override bool isSuccess
            {
                // True before the first edit, then the outcome of the latest EditEntry.
                get { return !canceled; }
            }

            public string InitialDirectory
            {
                get { return initialDirectory; }
                set { initialDirectory = value; }
            }
            #endregion
        }

        /// <summary>
        /// Edits one XYDataCollection in a caller-owned list and raises EntryEditingFinished after
        /// each accepted edit. It has no success flag of its own.
        /// </summary>
        public class XYDataEditingHandler : EntryActionHandler
        {

            List<XYDataCollection> list;
            string name;

            XYDataCollection selectedDataSet;

            bool dataSetSelectorEnabled;
            /// <summary>
            /// Indicates if this data set selector is enabled or disabled.
            /// </summary>
            public bool DataSelectorVisible
            {
                get { return dataSetSelectorEnabled; }
                set { dataSetSelectorEnabled = value; }
            }

            public XYDataEditingHandler(string name,
                XYDataCollection data, List<XYDataCollection> list)
            {
                if (data == null && list.Count > 0)
                    data = list[0];
                this.name = name;
                selectedDataSet = data;
                this.list = list;
                // Hidden unless the caller turns it on after construction.
                DataSelectorVisible = false;
            }

            #region EntryActionHandler Members

            /// <summary>
            /// With this method the content of the currently selected data set can be edited
            /// </summary>
            public override void EditEntry()
            {
                XYDataCollection editedDataSet = null;

                XYDataCollectionEditorWindow window;

                window = new XYDataCollectionEditorWindow();

                window.Title = name ?? "";
                window.XYDataCollection = selectedDataSet;
                window.Owner = Application.Current.MainWindow;

                // if we use the data selector we don't want to allow the user to edit the data set name
                window.DataSelectorVisible = DataSelectorVisible;

                window.ShowDialog();
                // if the data set form has not been canceled, update the list of data sets with the newly edited one.
                if (!window.IsCanceled)
                {
                    editedDataSet = window.XYDataCollection;
                    if (editedDataSet == null)
                        return;

                    if (list != null)
                    {
                        // An accepted edit keeps its list position, or is appended when the
                        // selected set is not in the list.
                        int i = list.IndexOf(selectedDataSet);

                        if (i > -1)
                        {
                            list.RemoveAt(i);
                        }
                        else
                        {
                            i = list.Count;
                        }

                        list.Insert(i, editedDataSet);
                    }

                    selectedDataSet = editedDataSet;

                    // Copying the event to a local first means a handler removed between the check
                    // and the call cannot cause a NullReferenceException.
                    DataChangedHandler<XYDataCollection> change = this.EntryEditingFinished;
                    if (change != null)
                        change(selectedDataSet);
                }
            }

            public event DataChangedHandler<XYDataCollection> EntryEditingFinished;

            /// <summary>
            /// This methods moves of the currently selected dataset in the dataset list up by one index.
            /// </summary>
            public override void MoveEntryUp()
            {
                if (list != null)
                {
                    int i = list.IndexOf(selectedDataSet);
                    if (i > -1)
                    {
                        list.Remove(selectedDataSet);
                        list.Insert(Math.Max(i - 1, 0), selectedDataSet);
                    }
                }
            }

            /// <summary>
            /// This methods moves of the currently selected dataset in the dataset list down by one index.
            /// </summary>
            public override void MoveEntryDown()
            {
                if (list != null)
                {
                    int i = list.IndexOf(selectedDataSet);
                    if (i > -1)
                    {
                        list.Remove(selectedDataSet);
                        list.Insert(Math.Min(i + 1, list.Count), selectedDataSet);
                    }
                }
            }

            /// <summary>
            /// This method returns the name of the currently selected dataset for displaying it within the data set selector
            /// jog wheel.
            /// </summary>
            /// <returns></returns>
            public override string GetEntryName()
            {
                string dataSetName;

                if (selectedDataSet == null)
                {
                    dataSetName = null;
                }
                else if (string.IsNullOrEmpty(selectedDataSet.Name) && !selectedDataSet.IsEmpty())
                {
                    dataSetName = "Not saved";
                }
                else
                {
                    dataSetName = selectedDataSet.Name;
                }   

                return dataSetName;
            }

            /// <summary>
            /// This method deletes the currently selected data set, but only if there are always at least one data
            /// set left. This means if the data list contains only one data set it will be cleared rather then deleted
            /// from the list.
            /// </summary>
            public override void DeleteEntry()
            {
                // With a null or empty list nothing happens.
                if (list != null)
                {
                    if (list.Count > 1)
                    {
                        list.Remove(selectedDataSet);
                    }
                    else if (list.Count == 1)
                    {
                        selectedDataSet.Clear();
                    }
                }
            }

            #endregion
        }
    }
}
