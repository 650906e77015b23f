/*
 * Builds a calibration report workbook from the finished measurements of one order detail, then
 * saves it and opens it. CreateReport keeps only the measurements listed for the order's
 * calibration type. It folds their recorded conditions into one date, a list of engineers and four
 * min-max ranges, and writes these, with device and software data, into fixed cells of the
 * conditions sheet. GetMeasurementModulesHandlers then orders the modules and groups them into
 * report handlers, merging some after a yes/no prompt. Each result that has data gets a row in the
 * item table and its own sheet, named through ResultLabel. The two comparers order modules by
 * their position in the supported-measurement list, then by a field-strength flag, then by start
 * frequency, and all output goes through the inherited Editor.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules;
using Elvadex.MeasurementModules.Report;
using Elvadex.ProjectManagement.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using CFT = Elvadex.MeasurementLogic.Parameters.FrequencyRange;

namespace Elvadex.ProjectManagement.Reports
{
    public partial class CalReport : XlsReportAdapter
    {
        /// <summary>
        /// Fills the workbook for the order's first calibration type and writes it beside the
        /// order's files. It throws ArgumentException when the type is empty or unknown, or when no
        /// finished, supported measurement remains. The module list is built in the order of the
        /// order's measurements, so the first entry, which supplies the device and software data,
        /// is fixed before GetMeasurementModulesHandlers sorts that same list in place for some
        /// types.
        /// </summary>
        public void CreateReport(OrderDetailDir orderDetailDir)
        {
            // The module current on entry is kept here and put back in the finally block, whether
            // the report completes or throws.
            var activeModule = ModuleController.Module;

            try
            {
                var orderDetail = orderDetailDir.GetOrderDetail();

                if (string.IsNullOrEmpty(orderDetail.Art)) throw new ArgumentException("Order detail Art must be defined to generate report.");
                // Art may hold several comma-separated types, and only the first is reported:
                // "Antenna,NormalField" yields a report for Antenna after the info box.
                var artTypes = orderDetail.Art.Split(',');
                var art = artTypes[0];

                if (artTypes.Length > 1)
                {
                    MessageBox.Show("Combined calibration, generating report for " + art, "Info");
                }

                // Because of this guard, the later indexer lookups in this method and in
                // GetMeasurementModulesHandlers find the key.
                if (!Definitions.ArtSupportedMeasurements.ContainsKey(art))
                    throw new ArgumentException("Report for " + art + " is not implemented.");

                var artSupportedMeasurementsList = Definitions.ArtSupportedMeasurements[art];

                var measurements = new List<MeasurementModule>();
                // Collects the engineer names written to row 6, comma-separated, each added at
                // most once.
                var measurementIds = new StringBuilder();
                // Ends up holding only the formatted latest measurement date, or stays empty when
                // no measurement records a date.
                var conditionLog = new StringBuilder();

                // Each range stays null until a measurement supplies a value; MergeRanges then
                // widens it to cover every range seen.
                Tuple<decimal, decimal> rangeSiteTemperature = null;
                Tuple<decimal, decimal> rangeSiteHumidity = null;
                Tuple<decimal, decimal> rangeControlTemperature = null;
                Tuple<decimal, decimal> rangeControlHumidity = null;
                DateTime? logDate = null;

                foreach (var orderMeasurement in orderDetail.Measurements)
                {
                    // Unfinished measurements contribute nothing: no conditions, no handler and no
                    // equipment.
                    if (!orderMeasurement.IsFinished)
                    {
                        continue;
                    }

                    // A module already attached to the measurement is reused; otherwise it is
                    // loaded from the measurement's file and initialised with the order's session
                    // before use.
                    var measurementModule = (MeasurementModule)orderMeasurement.Module;

                    // quick fix
                    if (measurementModule == null)
                    {
                        measurementModule = orderDetailDir.DaltalixSession.MeasurementModulePool.LoadMeasurement(orderMeasurement.File);
                        measurementModule.Init(orderDetailDir.DaltalixSession);
                    }

                    // The name check comes after loading, so a module read from its file is loaded
                    // and initialised and can still be dropped here when its name is not in the
                    // supported list for this type.
                    if (!artSupportedMeasurementsList.Contains(measurementModule.Name))
                    {
                        continue;
                    }

                    // Results are recalculated before the module is kept, so the handlers and
                    // comparers work on the recalculated data.
                    measurementModule.RecalculateResults();
                    measurements.Add(measurementModule);

                    var conditions = measurementModule.MeasurementInfo.GetCategoryData("Conditions");

                    var logDateStr = conditions.GetParameterValue("Date");

                    if (logDateStr != null)
                    {
                        // The text must be exactly two-digit day, two-digit month and four-digit
                        // year separated by dots; any other form makes ParseExact throw a
                        // FormatException, which ends the report.
                        var dateParsed = DateTime.ParseExact(logDateStr, "dd.MM.yyyy", null);

                        // DateTime.CompareTo treats a null argument as smaller than any date, so
                        // the first parsed date is always taken, each later one replaces it only
                        // when it is later, and logDate ends as the latest date.
                        if (dateParsed.CompareTo(logDate) > 0)
                            logDate = dateParsed;
                    }

                    var logEngineer = conditions.GetParameterValue("Engineer");
                    // The duplicate test searches the joined text as a whole, not a list of
                    // separate names.
                    if (logEngineer != null && !measurementIds.ToString().Contains(logEngineer))
                    {
                        if (measurementIds.Length > 0) measurementIds.Append(',');
                        measurementIds.Append(logEngineer);
                    }

                    // Each call widens the running range by the value this measurement recorded;
                    // MergeRanges shows how null and overlapping ranges combine.
                    rangeSiteTemperature = MergeRanges(rangeSiteTemperature, Format.ParseRange(conditions.GetParameterValue("Site Temperature")));
                    rangeSiteHumidity = MergeRanges(rangeSiteHumidity, Format.ParseRange(conditions.GetParameterValue("Site Humidity")));
                    rangeControlTemperature = MergeRanges(rangeControlTemperature, Format.ParseRange(conditions.GetParameterValue("Control Temperature")));
                    rangeControlHumidity = MergeRanges(rangeControlHumidity, Format.ParseRange(conditions.GetParameterValue("Control Humidity")));
                }

                // Only the latest date is written; with no dates at all, the cell gets an empty
                // string.
                if (logDate != null)
                    conditionLog.Append(Format.FormatDate(logDate.Value));

                // This is raised after the loop and before any sheet is touched, when every
                // measurement was unfinished or unsupported.
                if (measurements.Count == 0) throw new ArgumentException("There are no measurements to create report from.");

                // The equipment sheet is also passed to AddSheet for every result sheet further
                // down.
                var sheetConditions = GetSheet(CalibrationSheetName);
                var sheetEquipment = GetSheet(EquipmentSheetName);

                MeasurementModule firstModule = measurements[0];

                // The header block is column 3, rows 3 to 8: the value from
                // GetOrderDetailIdAndBestellnummerKunde, Zertifikat, Endkunde, the engineers, the
                // latest measurement date and today's date.
                Editor.SetCellValue(sheetConditions, 3, 3, orderDetail.GetOrderDetailIdAndBestellnummerKunde());
                Editor.SetCellValue(sheetConditions, 4, 3, orderDetail.Zertifikat);
                Editor.SetCellValue(sheetConditions, 5, 3, orderDetail.Endkunde);
                Editor.SetCellValue(sheetConditions, 6, 3, measurementIds.ToString());
                Editor.SetCellValue(sheetConditions, 7, 3, conditionLog.ToString());
                Editor.SetCellValue(sheetConditions, 8, 3, Format.FormatDate(DateTime.Now));

                // Device, model/type and serial number go to rows 10 to 12 and come from the first
                // kept module only; a missing parameter leaves its cell unset.
                var deviceInfo = firstModule.MeasurementInfo.GetCategoryData("Device");
                var dev = deviceInfo.GetParameter("Device");
                if (dev != null) { Editor.SetCellValue(sheetConditions, 10, 3, dev.ValueAsString); }
                dev = deviceInfo.GetParameter("Model/Type");
                if (dev != null) { Editor.SetCellValue(sheetConditions, 11, 3, dev.ValueAsString); }
                dev = deviceInfo.GetParameter("Serial No");
                if (dev != null) { Editor.SetCellValue(sheetConditions, 12, 3, dev.ValueAsString); }

                // Rows 14 to 17 take the ranges as "min°C - max°C" or "min% - max%", each bound in
                // the decimal's current-culture text; under a culture that uses a point, (19.5,
                // 23.0) becomes 19.5°C - 23.0°C. A range that was never seen leaves its cell
                // unset.
                if (rangeSiteTemperature != null) Editor.SetCellValue(sheetConditions, 14, 3, string.Format("{0}°C - {1}°C", rangeSiteTemperature.Item1, rangeSiteTemperature.Item2));
                if (rangeSiteHumidity != null) Editor.SetCellValue(sheetConditions, 15, 3, string.Format("{0}% - {1}%", rangeSiteHumidity.Item1, rangeSiteHumidity.Item2));
                if (rangeControlTemperature != null) Editor.SetCellValue(sheetConditions, 16, 3, string.Format("{0}°C - {1}°C", rangeControlTemperature.Item1, rangeControlTemperature.Item2));
                if (rangeControlHumidity != null) Editor.SetCellValue(sheetConditions, 17, 3, string.Format("{0}% - {1}%", rangeControlHumidity.Item1, rangeControlHumidity.Item2));

                var softwareInfo = firstModule.MeasurementInfo.GetCategoryData("Software");
                // Row 19 gets the application name followed by the value stored under that same
                // name in the first module's Software category; row 20 gets the version text from
                // uncertaintyDefinitionHandler.
                Editor.SetCellValue(sheetConditions, 19, 3, Globals.ApplicationName + " " + softwareInfo.GetParameterValue(Globals.ApplicationName));
                Editor.SetCellValue(sheetConditions, 20, 3, uncertaintyDefinitionHandler.GetVersion());

                // The handlers come back in report order, and each wraps either one module or a
                // merged group.
                var equipmentMeasurementModules = GetMeasurementModulesHandlers(orderDetailDir, measurements, art);
                // The item table starts at row 25 of the conditions sheet and the equipment list
                // at row 4 of the equipment sheet; each grows by one row per written entry.
                int rowItem = 25, rowEquipment = 4;

                // These two lists hold the strings already written, so equipment shared by several
                // measurements is listed only once.
                var auxiliaryEquipment = new List<string>();
                var addedAdditionalInfo = new List<string>();
                // There is one ResultLabel per short label, so sheet numbering continues across
                // handlers: two Antenna Factor results in different handlers give sheets AF1 and
                // AF2.
                var resultLabels = new Dictionary<string, ResultLabel>();

                // This is the running item number shown in column 4, and only results with data
                // advance it.
                int counter = 0;
                for (int h = 0; h < equipmentMeasurementModules.Count; h++)
                {
                    MeasurementModuleReportHandler handler = equipmentMeasurementModules[h];

                    foreach (IResultsDataAccessor result in handler.ResultsDataAccessors)
                    {
                        // An empty result gets no row, no number and no sheet.
                        if (result.ResultsCount == 0) continue;

                        var measurementName = result.ResultName;
                        var modelSeries = result.ModelSeries;
                        // Different result names that map to the same short label share one
                        // counter, and so one numbering sequence.
                        var labelKey = ResultLabel.GetLabel(measurementName);

                        if (!resultLabels.ContainsKey(labelKey))
                            resultLabels.Add(labelKey, new ResultLabel(measurementName));

                        var sheetName = resultLabels[labelKey].GetNextLabel();

                        // Columns 2 to 7 hold the name, the optional description, the item number,
                        // the sheet name, the method and the site. The axis labels, units and four
                        // counts in columns 8 to 15 are written only when the result has a model
                        // series.
                        Editor.SetCellValue(sheetConditions, rowItem, 2, measurementName);

                        if (result.Description != null)
                            Editor.SetCellValue(sheetConditions, rowItem, 3, result.Description);

                        Editor.SetCellValue(sheetConditions, rowItem, 4, (++counter).ToString());
                        Editor.SetCellValue(sheetConditions, rowItem, 5, sheetName);
                        Editor.SetCellValue(sheetConditions, rowItem, 6, result.Method);
                        Editor.SetCellValue(sheetConditions, rowItem, 7, result.Site ?? "");

                        if (modelSeries != null)
                        {
                            Editor.SetCellValue(sheetConditions, rowItem, 8, modelSeries.XLabel);
                            Editor.SetCellValue(sheetConditions, rowItem, 9, modelSeries.XUnitDisplay);
                            Editor.SetCellValue(sheetConditions, rowItem, 10, modelSeries.YLabel);
                            Editor.SetCellValue(sheetConditions, rowItem, 11, modelSeries.YUnitDisplay);

                            Editor.SetCellValue(sheetConditions, rowItem, 12, result.ResultsCount.ToString());
                            Editor.SetCellValue(sheetConditions, rowItem, 13, result.UncertaintiesCount.ToString());
                            Editor.SetCellValue(sheetConditions, rowItem, 14, result.LimitsCount.ToString());
                            Editor.SetCellValue(sheetConditions, rowItem, 15, result.MergedCount.ToString());
                        }

                        rowItem++;

                        // The value returned by AddSheet is handed to WriteMeasurementData, which
                        // writes the result's data through the same Editor.
                        var exists = Editor.AddSheet(sheetName, sheetEquipment);
                        result.WriteMeasurementData(Editor, exists);
                    }

                    foreach (DeviceDriverInfo deviceInfo2 in handler.DevicesInfo)
                    {
                        // Equipment is keyed on manufacturer plus model text only. Two units of
                        // one model with different serial numbers are therefore listed once, with
                        // the first serial number.
                        var equipmentInfoString = deviceInfo2.Manufacturer + " " + deviceInfo2.Models.ValueAsString;
                        if (auxiliaryEquipment.Contains(equipmentInfoString))
                        {
                            continue;
                        }

                        Editor.SetCellValue(sheetEquipment, rowEquipment, 2, equipmentInfoString);

                        if (deviceInfo2.SerialNumber != null)
                        {
                            Editor.SetCellValue(sheetEquipment, rowEquipment, 3, deviceInfo2.SerialNumber);
                        }

                        rowEquipment++;
                        auxiliaryEquipment.Add(equipmentInfoString);
                    }

                    foreach (IDeviceParameter auxParameter in handler.AuxiliaryEquipment)
                    {
                        // Auxiliary items are keyed on their ToString text, and repeats and empty
                        // text are skipped. They share the row counter with the devices above, so
                        // rows alternate between devices and auxiliary items handler by handler.
                        var auxEquimentString = auxParameter.ToString();

                        if (addedAdditionalInfo.Contains(auxEquimentString)) continue;

                        if (string.IsNullOrEmpty(auxEquimentString))
                            continue;

                        Editor.SetCellValue(sheetEquipment, rowEquipment++, 2, auxEquimentString);

                        addedAdditionalInfo.Add(auxEquimentString);
                    }
                }

                // The output path comes from FileIO.GetFreeFile for the order's folder, with the
                // order name plus "_Report" and the "xlsm" extension. The workbook is saved there
                // and then started with Process.Start.
                var text = (string) FileIO.GetFreeFile(orderDetailDir.Path, orderDetailDir.Name + "_Report", "xlsm");

                Editor.SaveAndQuit(@text);
                Process.Start(@text);
            }
            finally
            {
                // Runs after success or after any exception above, restoring the module that was
                // active on entry.
                ModuleController.Module = activeModule;
            }
        }

        /// <summary>
        /// Returns the smallest range that covers both inputs; a null side yields the other side
        /// unchanged, and two nulls yield null. For example, (20, 23) merged with (19, 22) gives
        /// (19, 23). Item1 is taken as the lower bound and Item2 as the upper, each chosen
        /// independently, so (18, 19) and (22, 23) become (18, 23).
        /// </summary>
        internal static Tuple<decimal, decimal> MergeRanges(Tuple<decimal, decimal> first, Tuple<decimal, decimal> second)
        {
            if (first == null)
                return second;

            if (second == null)
                return first;

            decimal min = first.Item1 > second.Item1 ? second.Item1 : first.Item1;
            decimal max = first.Item2 < second.Item2 ? second.Item2 : first.Item2;
            return new Tuple<decimal, decimal>(min, max);
        }

        /// <summary>
        /// Turns the kept modules into report handlers in report order, using one of four rules
        /// chosen by the type name. Every branch except NormalField sorts the passed list in place,
        /// which reorders the caller's list too. A merge prompt appears only when a group has more
        /// than one measurement and defaults to No; answering No yields one handler per
        /// measurement.
        /// </summary>
        private List<MeasurementModuleReportHandler> GetMeasurementModulesHandlers(OrderDetailDir orderDetailDir, List<MeasurementModule> results, string art)
        {
            // The type was already checked in CreateReport, so this lookup finds its list.
            var artSupportedMeasurements = Definitions.ArtSupportedMeasurements[art];
            List<MeasurementModuleReportHandler> equipmentMeasurementModules = new List<MeasurementModuleReportHandler>();

            // For the NormalField type, all probe calibration factor measurements go into one combined
            // handler placed first. The other measurements follow as single handlers in
            // supported-list order.
            if (art == MeasurementProjectTypes.KalibrierungsArt.NormalField.ToString())
            {
                var probeCalMeasurementList = new List<MeasurementModule>();
                var otherMeasurementsList = new List<MeasurementModule>();

                foreach (var measurement in results)
                {
                    // Matching is by exact module name, and every other measurement becomes its
                    // own handler.
                    if (measurement.Name == "Probe Calibration Factor")
                        probeCalMeasurementList.Add(measurement);
                    else
                        otherMeasurementsList.Add(measurement);
                }

                // The combined probe handler is added only when at least one such measurement
                // exists, and it always comes first.
                if (probeCalMeasurementList.Count > 0)
                    equipmentMeasurementModules.Add(new ProbeCalMeasurementModuleReportHandler(orderDetailDir, probeCalMeasurementList.ToArray()));

                // Only the other measurements are sorted; the probe list keeps the order in which
                // the measurements were kept.
                otherMeasurementsList.Sort(new MeasurementModulesComparer(artSupportedMeasurements));

                foreach (var measurement in otherMeasurementsList)
                {
                    equipmentMeasurementModules.Add(new MeasurementModuleReportHandler(orderDetailDir, measurement));
                }

                return equipmentMeasurementModules;
            }

            if (art == MeasurementProjectTypes.KalibrierungsArt.AntennenTrack.ToString() || art == MeasurementProjectTypes.KalibrierungsArt.CalibrationKits.ToString())
            {
                // For these types, the measurements are sorted before they are split up, so each group
                // keeps that order. The final order is cable loss, then VSWR, then the rest.
                results.Sort(new MeasurementModulesComparer(artSupportedMeasurements));

                var cableLossMeasurements = new List<MeasurementModule>();
                var vswrMeasurements = new List<MeasurementModule>();
                var others = new List<MeasurementModule>();

                foreach (var measurement in results)
                {
                    if (measurement.Name == "Cable Loss Measurement")
                        cableLossMeasurements.Add(measurement);
                    else if (measurement.Name == "VSWR Measurement")
                        vswrMeasurements.Add(measurement);
                    else
                        others.Add(measurement);
                }

                // With a single cable loss measurement no prompt is shown, and with none nothing
                // is added.
                if (cableLossMeasurements.Count > 1)
                {
                    if (MessageBox.Show("Want to merge Cable Loss measurements?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        // The merged handler reads each position's active-trace ResultData; a
                        // missing position or trace yields null for that position.
                        equipmentMeasurementModules.Add(new MergedMeasurementModuleReportHandler(orderDetailDir, new Func<MeasurementPositionData<XYDataSeries>, XYDataSeries>((positionData) =>
                        {
                            return (positionData != null && positionData.ActiveTrace != null) ? positionData.ActiveTrace.ResultData : null;
                        }), cableLossMeasurements.ToArray()));
                    }
                    else
                    {
                        foreach (var measurement in cableLossMeasurements)
                        {
                            equipmentMeasurementModules.Add(new MeasurementModuleReportHandler(orderDetailDir, measurement));
                        }
                    }
                }
                else if (cableLossMeasurements.Count == 1)
                {
                    equipmentMeasurementModules.Add(new MeasurementModuleReportHandler(orderDetailDir, cableLossMeasurements[0]));
                }


                if (vswrMeasurements.Count > 1)
                {
                    if (MessageBox.Show("Want to merge VSWR measurements?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        // For VSWR, the merged handler reads the active trace's DataSeries rather
                        // than its ResultData, and uses its own handler type.
                        equipmentMeasurementModules.Add(new MergedVSWRReportHandler(orderDetailDir, new Func<MeasurementPositionData<XYDataSeries>, XYDataSeries>((positionData) =>
                        {
                            return (positionData != null && positionData.ActiveTrace != null) ? positionData.ActiveTrace.DataSeries : null;
                        }), vswrMeasurements.ToArray()));
                    }
                    else
                    {
                        foreach (var measurement in vswrMeasurements)
                        {
                            equipmentMeasurementModules.Add(new MeasurementModuleReportHandler(orderDetailDir, measurement));
                        }
                    }
                }
                else if (vswrMeasurements.Count == 1)
                {
                    equipmentMeasurementModules.Add(new MeasurementModuleReportHandler(orderDetailDir, vswrMeasurements[0]));
                }

                // Everything that is neither cable loss nor VSWR follows in the sorted order.
                foreach (var measurement in others)
                {
                    equipmentMeasurementModules.Add(new MeasurementModuleReportHandler(orderDetailDir, measurement));
                }


                return equipmentMeasurementModules;
            }

            if (art == MeasurementProjectTypes.KalibrierungsArt.Antenna.ToString())
            {
                // For Antenna, measurements are first sorted only by field-strength flag and
                // frequency. Their final order comes from the handler sort at the end.
                results.Sort(new MeasurementModulesComparer(null));

                var factorLoopTemMeasurements = new List<MeasurementModule>();
                var otherMeasurements = new List<MeasurementModule>();
                var antennaSymmetryMeasurements = new List<MeasurementModule>();
                var crossPolarizationMeasurements = new List<MeasurementModule>();

                foreach (var measurement in results)
                {
                    // The TEM and Helmholtz loop variants land in the same group, so they can be
                    // merged together.
                    if (measurement.Name == "Antenna Factor Loop (TEM)" || measurement.Name == "Antenna Factor Loop (Helmholtz)")
                    {
                        factorLoopTemMeasurements.Add(measurement);
                    }
                    else if (measurement.Name == "Antenna Performance")
                    {
                        // The settings type is not known here, so the measurement type is read by
                        // reflection from a property named MeasurementTypeParameter; when that
                        // property is absent, the null-conditional yields null.
                        object measSettings = measurement.MeasurementSettings;

                        var measType = (StringParameter)measSettings.GetType().GetProperty("MeasurementTypeParameter")?.GetValue(measSettings, null);

                        // An Antenna Performance measurement whose type is missing, or is neither
                        // of the two names, goes into no list, gets no handler and does not appear
                        // in the report.
                        if (measType != null)
                        {
                            if (measType.ValueAsString == "Antenna Symmetry")
                            {
                                antennaSymmetryMeasurements.Add(measurement);
                            }
                            else if (measType.ValueAsString == "Cross Polarisation")
                            {
                                crossPolarizationMeasurements.Add(measurement);
                            }
                        }
                    }
                    else
                    {
                        otherMeasurements.Add(measurement);
                    }
                }

                // Merging the loop group adds two handlers over the same measurements, one reading
                // ResultData and one reading ResultsData1, both given true; the symmetry and cross
                // polarisation merges pass false instead.
                if (factorLoopTemMeasurements.Count > 1 && MessageBox.Show("Want to merge Loop measurements?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    equipmentMeasurementModules.Add(new MergedMeasurementModuleReportHandler(orderDetailDir, new Func<MeasurementPositionData<XYDataSeries>, XYDataSeries>((positionData) =>
                    {
                        return (positionData != null && positionData.ActiveTrace != null) ? positionData.ActiveTrace.ResultData : null;
                    }), true, (factorLoopTemMeasurements.ToArray())));

                    equipmentMeasurementModules.Add(new MergedMeasurementModuleReportHandler(orderDetailDir, new Func<MeasurementPositionData<XYDataSeries>, XYDataSeries>((positionData) =>
                    {
                        return (positionData != null && positionData.ActiveTrace != null) ? positionData.ActiveTrace.ResultsData1 : null;
                    }), true, (factorLoopTemMeasurements.ToArray())));
                }
                else
                {
                    // Declining the merge, or having one or no loop measurement, gives one handler
                    // per measurement.
                    foreach (var measurement in factorLoopTemMeasurements)
                    {
                        equipmentMeasurementModules.Add(new MeasurementModuleReportHandler(orderDetailDir, measurement));
                    }
                }

                if (antennaSymmetryMeasurements.Count > 1 && MessageBox.Show("Want to merge antenna symmetry measurements?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    equipmentMeasurementModules.Add(new MergedMeasurementModuleReportHandler(orderDetailDir, new Func<MeasurementPositionData<XYDataSeries>, XYDataSeries>((positionData) =>
                    {
                        return (positionData != null && positionData.ActiveTrace != null) ? positionData.ActiveTrace.ResultData : null;
                    }), false, (antennaSymmetryMeasurements.ToArray())));
                }
                else
                {
                    foreach (var measurement in antennaSymmetryMeasurements)
                    {
                        equipmentMeasurementModules.Add(new MeasurementModuleReportHandler(orderDetailDir, measurement));
                    }
                }

                if (crossPolarizationMeasurements.Count > 1 && MessageBox.Show("Want to merge antenna cross polarization measurements?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    equipmentMeasurementModules.Add(new MergedMeasurementModuleReportHandler(orderDetailDir, new Func<MeasurementPositionData<XYDataSeries>, XYDataSeries>((positionData) =>
                    {
                        return (positionData != null && positionData.ActiveTrace != null) ? positionData.ActiveTrace.ResultData : null;
                    }), false, (crossPolarizationMeasurements.ToArray())));
                }
                else
                {
                    foreach (var measurement in crossPolarizationMeasurements)
                    {
                        equipmentMeasurementModules.Add(new MeasurementModuleReportHandler(orderDetailDir, measurement));
                    }
                }

                foreach (var measurement in otherMeasurements)
                {
                    equipmentMeasurementModules.Add(new MeasurementModuleReportHandler(orderDetailDir, measurement));
                }

                // Handlers are ordered by the position of their module's name in the supported
                // list; ReportHandlersComparer shows how.
                equipmentMeasurementModules.Sort(new ReportHandlersComparer(artSupportedMeasurements));

                return equipmentMeasurementModules;
            }

            // For any other type, the measurements are sorted by supported list, then field
            // strength, then start frequency, and each gets its own handler.
            results.Sort(new MeasurementModulesComparer(artSupportedMeasurements));
            foreach (var measurement in results)
            {
                equipmentMeasurementModules.Add(new MeasurementModuleReportHandler(orderDetailDir, measurement));
            }

            return equipmentMeasurementModules;

        }

        /// <summary>
        /// Orders report handlers by where their module's name appears in the given list. A name
        /// not in the list gets index -1 and sorts ahead of every listed one: with the list [A, B],
        /// handlers for B, C and A come out as C, A, B. Handlers with equal indexes compare as
        /// equal.
        /// </summary>
        private class ReportHandlersComparer : IComparer<MeasurementModuleReportHandler>
        {
            /// <summary>
            /// Set once at construction; the constructor rejects null, so Compare indexes it
            /// without a null check.
            /// </summary>
            List<string> sortedModulesNames;

            public ReportHandlersComparer(List<string> sortedModulesNames)
            {
                if (sortedModulesNames == null)
                {
                    throw new ArgumentNullException("Modules order must not be null");
                }
                this.sortedModulesNames = sortedModulesNames;
            }

            public int Compare(MeasurementModuleReportHandler first, MeasurementModuleReportHandler second)
            {
                MeasurementModule firstModule = first.Module;
                MeasurementModule secondModule = second.Module;

                int firstIndex = sortedModulesNames.IndexOf(firstModule.Name);
                int secondIndex = sortedModulesNames.IndexOf(secondModule.Name);

                if (firstIndex == secondIndex)
                    return 0;

                if (firstIndex > secondIndex)
                    return 1;

                return -1;
            }
        }

        private class MeasurementModulesComparer : IComparer<MeasurementModule>
        {
            /// <summary>
            /// May be null, which skips the list step in Compare; the Antenna branch relies on
            /// this.
            /// </summary>
            List<string> sortedModulesNames;

            public MeasurementModulesComparer(List<string> sortedModulesNames)
            {
                this.sortedModulesNames = sortedModulesNames;
            }

            /// <summary>
            /// Compares in three steps, each used only when the one before it ties: position in the
            /// list, then field strength, then start frequency. Position works as in
            /// ReportHandlersComparer, so unlisted names sort first. A module whose first
            /// active-trace result is labelled "Field Strength" sorts after one whose first result
            /// is not, and this step is skipped when either module has no results.
            /// </summary>
            public int Compare(MeasurementModule first, MeasurementModule second)
            {
                if (sortedModulesNames != null)
                {
                    int firstIndex = sortedModulesNames.IndexOf(first.Name);
                    int secondIndex = sortedModulesNames.IndexOf(second.Name);

                    if (firstIndex != secondIndex)
                    {
                        if (firstIndex > secondIndex)
                            return 1;

                        return -1;
                    }
                }

                List<XYDataSeries> firstResults = first.MeasurementData.GetPositionsActiveTracesResultsData1(false);
                List<XYDataSeries> secondResults = second.MeasurementData.GetPositionsActiveTracesResultsData1(false);

                if (firstResults.Count > 0 && secondResults.Count > 0)
                {
                    int firstIsFieldStrength = firstResults[0].YLabel == "Field Strength" ? 1 : 0;
                    int secondIsFieldStrength = secondResults[0].YLabel == "Field Strength" ? 1 : 0;

                    if (firstIsFieldStrength != secondIsFieldStrength)
                    {
                        if (firstIsFieldStrength > secondIsFieldStrength)
                            return 1;

                        return -1;
                    }
                }

                // The parameter keys are the simple type names: "FrequencyRange" through the CFT
                // alias, and "FrequencyParameter".
                var rangeParameterName = typeof(CFT).Name;

                CFT firstRange = null;
                CFT secondRange = null;

                if (first.GetParameters().ContainsKey(rangeParameterName))
                    firstRange = new CFT(first.GetParameters()[rangeParameterName]);

                if (second.GetParameters().ContainsKey(rangeParameterName))
                    secondRange = new CFT(second.GetParameters()[rangeParameterName]);

                var frequencyParameterName = typeof(FrequencyParameter).Name;

                // A single frequency overrides a range parameter on the same module and becomes
                // the zero-width range "f - f", so the start of that range is the frequency
                // itself.
                if (first.GetParameters().ContainsKey(frequencyParameterName))
                    firstRange = new CFT(first.GetParameters()[frequencyParameterName] + " - " + first.GetParameters()[frequencyParameterName]);

                if (second.GetParameters().ContainsKey(frequencyParameterName))
                    secondRange = new CFT(second.GetParameters()[frequencyParameterName] + " - " + second.GetParameters()[frequencyParameterName]);

                // Reached only when the earlier steps tie; because it is thrown inside List.Sort,
                // the ArgumentException surfaces wrapped in an InvalidOperationException.
                if (firstRange == null)
                    throw new ArgumentException(first.Name + " doesn't contain Frequency parameter");

                if (secondRange == null)
                    throw new ArgumentException(second.Name + " doesn't contain Frequency parameter");

                // Only the start matters, so two ranges with the same start compare as equal
                // whatever their ends.
                decimal? firstStart = firstRange.Start.Magnitude.ValueInDefaultUnit;
                decimal? secondStart = secondRange.Start.Magnitude.ValueInDefaultUnit;

                if (firstStart == secondStart)
                    return 0;

                if (firstStart > secondStart)
                    return 1;

                return -1;
            }
        }

        /// <summary>
        /// Builds worksheet names for results as a short label plus a running number; CreateReport
        /// keeps one instance per label.
        /// </summary>
        private class ResultLabel
        {
            string label = "";
            /// <summary>
            /// Starts at 0 and is incremented before use, so the first name ends in 1.
            /// </summary>
            int counter;

            public ResultLabel(string resultName)
            {
                label = GetLabel(resultName);
            }

            /// <summary>
            /// Known result names map to fixed abbreviations. Any other name is cut to its first
            /// eight characters and trimmed, so "Gain at x" becomes "Gain at". The static form also
            /// serves as the dictionary key in CreateReport.
            /// </summary>
            public static string GetLabel(string resultName)
            {
                switch (resultName)
                {
                    case "Antenna Factor":
                        return "AF";
                    case "Calibration Factor":
                        return "CF";
                    case "Linearity":
                        return "Lin";
                    case "Isotropy":
                        return "Iso";
                    case "Field Strength":
                        return "Fieldstr";
                    case "Attenuation":
                        return "Att";
                    case "Insertion Loss":
                        return "InsLoss";
                    case "Transfer Impedance":
                        return "TrImp";
                    case "Antenna Symmetry":
                        return "AntSym";
                    case "Cross Polarisation":
                        return "CrossPol";
                }

                return resultName.Substring(0, Math.Min(resultName.Length, 8)).Trim();
            }

            /// <summary>
            /// Each call advances the number, giving "Lin1" and then "Lin2".
            /// </summary>
            public string GetNextLabel()
            {
                counter++;
                return label + counter;
            }
        }
    }
}
