/*
 * Lays out measurement data, factor files, device and scan settings and uncertainty values as
 * labelled cell blocks on spreadsheet sheets through an IXlsEditor, mostly by calling XlsUtils to
 * write single label/value rows or whole X and Y columns. Nearly every method takes a starting row
 * and column and returns where it stopped, either as a row number or as a PositionInSheet, so
 * callers can chain blocks down or across a sheet. Some methods return the next free row and
 * others the last row they wrote, so each caller must advance accordingly. X columns of series are
 * passed through ConvertToGlobalFrequencyUnit, which reads the frequency unit from the module's UI
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.Hardware.Drivers.Parameter;


namespace Elvadex.MeasurementModules.Report
{
    public static class XlsReportUtils
    {
        /// <summary>
        /// Chooses where WriteSeriesData takes each Y column's header from: the position's name,
        /// the series' YLabel or the series' Name.
        /// </summary>
        public enum ColumnNameSource
        {
            PositionName,
            SeriesYAxisName,
            SeriesName
        }

        /// <summary>
        /// Sheet names shared by report code; ReadmeSheet is also used below to locate the sheet
        /// read by WriteUncertaintydefinitionVersion.
        /// </summary>
        public const string MeasurementInfoSheet = "Measurement Info";
        public const string ReadmeSheet = "Readme";
        public const string MeasurementsSheet = "Measurements";
        public const string FieldStrengthSheet = "Field Strength";
        public const string ResultsSheet = "Result Data";
        public const string DeviationSheet = "Deviation";
        public const string ReturnLossSheet = "Return Loss";
        public const string ReceiveAntennaFactorSheet = "Receive Antenna Factor";
        public const string ShuntFactorSheet = "Shunt";
        public const string CableLossSheet = "Cable Loss";
        public const string ProtectiveAttenuator = "Protective Attenuator";
        public const string MeasurementSettingsSheet = "Measurement Settings";
        public const string InstrumentsSheet = "Instruments";
        public const string VdirectSheet = "V direct";
        public const string VsiteSheet = "V site";
        public const string AftxSheet = "AF Tx";
        public const string AfrxSheet = "AF Rx";
        public const string OtherafSheet = "Other AF";
        public const string AnmeasuredSheet = "AN Measured";
        public const string AntheoreticalSheet = "AN Theoretical";
        public const string LimitsSheet = "Limits";

        public static int Write(FactorData factorData, bool header, object sheet, int row, int col, IXlsEditor editor, List<decimal> xValues = null)
        {
            // A null bundle, a missing default series or an empty one writes nothing and hands
            // back the starting row, so callers can chain without checks.
            if (factorData?.GetDefaultSeries() == null || factorData?.GetDefaultSeries().Count == 0)
                return row;
            // The file name takes one row and the series block starts directly under it, at the
            // incremented row.
            XlsUtils.Write("File: " + factorData.File, "", sheet, row++, col, editor);

            return XlsUtils.Write(ConvertToGlobalFrequencyUnit(factorData.GetDefaultSeries()), header, sheet, row, col, editor, null, xValues);
        }

        /// <summary>
        /// Same layout as the FactorData overload: a file row followed by the default series with
        /// its X unit relabelled.
        /// </summary>
        public static int Write(FactorDataGeneric<XYDataSeries> factorData, bool header, object sheet, int row, int col, IXlsEditor editor, List<decimal> xValues = null)
        {
            if (factorData?.GetDefaultSeries() == null || factorData?.GetDefaultSeries().Count == 0)
                return row;
            XlsUtils.Write("File: " + factorData.File, "", sheet, row++, col, editor);

            return XlsUtils.Write(ConvertToGlobalFrequencyUnit(factorData.GetDefaultSeries()), header, sheet, row, col, editor, null, xValues);
        }

        public static int WriteFactorDataFiles(FactorDataBundle fBundle, object sheet, int row, int col, IXlsEditor editor)
        {
            // The bundle name goes on the starting row and each non-empty item's file goes on its
            // own following row, so the returned row is the last one written (the name row itself
            // when every item is empty).
            XlsUtils.Write(fBundle.Name, "", sheet, row, col, editor);
            
            foreach (var item in fBundle)
            {
                if (item.IsEmpty())
                    continue;
                XlsUtils.Write("File:", item.File, sheet, ++row, col, editor);
            }
            return row;
        }

        public static int WriteFactorDataFiles(FactorDataGenericBundle fBundle, object sheet, int row, int col, IXlsEditor editor)
        {
            XlsUtils.Write(fBundle.Name, "", sheet, row, col, editor);

            foreach (var item in fBundle)
            {
                if (item.IsEmpty())
                    continue;
                XlsUtils.Write("File:", item.File, sheet, ++row, col, editor);
            }
            return row;
        }

        /// <summary>
        /// Places every factor data block side by side on the same start row, three columns apart,
        /// and returns false only when FactorData.IsEmpty reports the list as empty; rows used by
        /// the blocks are not reported back.
        /// </summary>
        public static bool Write(List<FactorData> factorDataList, bool header, object sheet, int row, int col, IXlsEditor editor, List<decimal> xValues = null)
        {
            if (FactorData.IsEmpty(factorDataList))
                return false;
            var c = col;
            foreach (var item in factorDataList)
            {
                Write(item, header, sheet, row, c, editor, xValues);
                // Three columns per block: for example with col 1, blocks start at columns 1, 4
                // and 7.
                c = c + 3;
            }
            return true;
        }

        /// <summary>
        /// Generic-series counterpart of the list overload above, with the same three-column
        /// spacing and boolean result.
        /// </summary>
        public static bool Write(List<FactorDataGeneric<XYDataSeries>> factorDataList, bool header, object sheet, int row, int col, IXlsEditor editor, List<decimal> xValues = null)
        {
            if (FactorDataGeneric<XYDataSeries>.IsEmpty(factorDataList))
                return false;
            var c = col;
            foreach (var item in factorDataList)
            {
                Write(item, header, sheet, row, c, editor, xValues);
                c = c + 3;
            }
            return true;
        }

        public static PositionInSheet Write(XYDataCollection dataCollection, bool header, object sheet, int row, int col, IXlsEditor editor, List<decimal> xValues = null)
        {
            if (dataCollection == null)
                return new PositionInSheet(row, col);
            // With header set, the file row is written first and all data starts one row lower.
            if (header)
                XlsUtils.Write("File: " + dataCollection.File, "", sheet, row++, col, editor);
            // Only the first series provides the X column; every series, including the first, then
            // gets its own Y column to the right, all sharing that X column.
            bool xWasWritten = false;
            int maxCol = col;
            int maxRow = row;
            foreach (var dataSeries in dataCollection.DataSeriesCollection)
            {
                if (!xWasWritten)
                {
                    // The X column is written with the global frequency unit label, but the Y data
                    // uses the unconverted series.
                    maxRow = Math.Max(XlsUtils.WriteXData(ConvertToGlobalFrequencyUnit(dataSeries), header, sheet, row, maxCol++, editor), maxRow);
                    xWasWritten = true;
                }
                maxRow = Math.Max(XlsUtils.WriteYData(dataSeries, dataSeries.YLabel, header, true, sheet, row, maxCol++, editor, null, xValues), maxRow);
            }
            // maxCol has been advanced past the last written column, so subtracting one gives the
            // last used column: with col 1 and two series, X is at 1, Y at 2 and 3, maxCol is 4
            // and column 3 is returned.
            return new PositionInSheet(maxRow, maxCol > col ? maxCol - 1 : maxCol);
        }


        /// <summary>
        /// Writes the range as one row, "start - stop", using the displayed strings of both bound
        /// parameters.
        /// </summary>
        public static int Write(this MeasurementLogic.Parameters.FrequencyRange frequencyRange, object sheet, int row, int col, IXlsEditor editor)
        {
            if (frequencyRange == null)
                return row;
            return XlsUtils.Write("Frequency Range", frequencyRange.StartValueParameter.ValueAsString + " - " + frequencyRange.StopValueParameter.ValueAsString, sheet, row, col, editor);
        }
        /// <summary>
        /// Writes a titled block of scan settings one row each and returns the row after the last
        /// one written.
        /// </summary>
        public static int Write(HeightScan heightScan, object sheet, int row, int col, IXlsEditor editor)
        {
            if (heightScan == null)
                return row;
            XlsUtils.Write("Height Scan", "", sheet, row++, col, editor);
            XlsUtils.Write("Start", heightScan.Start.ValueAsString, sheet, row++, col, editor);
            XlsUtils.Write("Stop", heightScan.Stop.ValueAsString, sheet, row++, col, editor);
            XlsUtils.Write("Movement", heightScan.ScanType.ValueAsString, sheet, row++, col, editor);
            // Step is only listed for the discrete scan type, matched by comparing the enum name
            // with the displayed string.
            if (heightScan.ScanType.ValueAsString == HeightScanType.Discrete.ToString())
            {
                XlsUtils.Write("Step", heightScan.Step.ValueAsString, sheet, row++, col, editor);
            }
            XlsUtils.Write("Polarization", heightScan.PolarizationValue, sheet, row++, col, editor);
            return row;
        }
        /// <summary>
        /// For every device, writes its name row, then a row for each visible parameter, then
        /// leaves one empty row; the returned row is the first free row after the final blank one.
        /// </summary>
        public static int Write(Dictionary<string, ICollection<IDeviceParameter>> devicesParameters, object sheet, int row, int col, IXlsEditor editor)
        {
            foreach (var device in devicesParameters)
            {
                XlsUtils.Write(device.Key, "", sheet, row++, col, editor);
                foreach (var item in device.Value)
                {
                    if (item.IsVisible)
                        XlsUtils.Write(item.Name, item.ValueAsString, sheet, row++, col, editor);
                }
                row++;
            }
            return row;
        }
        /// <summary>
        /// A header cell and a name row precede the device's parameters, which reuse the dictionary
        /// overload and therefore end with its trailing blank row.
        /// </summary>
        public static int Write(MeasurementLogic.Parameters.DeviceUnderTest device, object sheet, int row, int col, IXlsEditor editor)
        {
            editor.SetCellValue(sheet, row++, col, "Device Under Test");
            XlsUtils.Write("Name", device.Name, sheet, row++, col, editor);
            return Write(device.Parameters, sheet, row, col, editor);
        }

        /// <summary>
        /// Reads a version string from cell (1,1) of the Readme sheet held by a newly created
        /// UncertaintyDefinitionHandler's editor and writes it as one label/value row; nothing is
        /// returned, so the caller must advance the row itself.
        /// </summary>
        public static void WriteUncertaintydefinitionVersion(object sheet, int row, int col, IXlsEditor editor)
        {
            var ud = new UncertaintyDefinitionHandler();
            var uncertainttyEditor = ud.UncertaintyEditor;
            var measurementinfoSheet = uncertainttyEditor.GetSheet(XlsReportUtils.ReadmeSheet);
            string version = uncertainttyEditor.GetCellValue(measurementinfoSheet, 1, 1).ToString();

            XlsUtils.Write("Uncetraintydefinition", version, sheet, row, col, editor);
        }


        /// <summary>
        /// Writes one row per parameter and returns the row of the last one written; with no
        /// parameters the starting row comes back unchanged.
        /// </summary>
        public static int Write(Hardware.Drivers.Parameter.Base.IDeviceParameter[] data, object sheet, int row, int col, IXlsEditor editor)
        {
            int maxRow = row;
            foreach (var item in data)
            {
                XlsUtils.Write(item.Name, item.ValueAsString, sheet, row++, col, editor);
            }
            // row points one past the last written line here, so it is stepped back: starting at 5
            // with three items, rows 5 to 7 are written and 7 is returned.
            if (row > maxRow)
                return --row;
            return row;
        }

        /// <summary>
        /// Writes a single name/value row and returns the next free row.
        /// </summary>
        public static int Write(this Hardware.Drivers.Parameter.Base.IDeviceParameter item, object sheet, int row, int col, IXlsEditor editor)
        {
            XlsUtils.Write(item.Name, item.ValueAsString, sheet, row++, col, editor);
            return row;
        }
        /// <summary>
        /// Writes a title row, a header row (Start, Stop, Step, then the parameter names taken from
        /// the first segment) and one row per segment, returning the next free row; two segments at
        /// row 10 give title 10, header 11, data 12 and 13, result 14.
        /// </summary>
        public static int Write(this MeasurementLogic.Parameters.FrequencySegments segments, object sheet, int row, int col, IXlsEditor editor)
        {

            if (segments == null)
                return row;
            if (segments.Count == 0)
                return row;

            editor.SetCellValue(sheet, row, col, "Frequency segments");
            row++;

            int currentCol = col;
            editor.SetCellValue(sheet, row, currentCol++, "Start");
            editor.SetCellValue(sheet, row, currentCol++, "Stop");
            editor.SetCellValue(sheet, row, currentCol++, "Step");
            // Parameter columns are named from the first segment only, so every segment is
            // expected to list its parameters in the same order.
            if (segments[0].Parameters != null)
            {
                foreach (var item in segments[0].Parameters)
                {
                    editor.SetCellValue(sheet, row, currentCol++, item.Name);
                }
            }
            row++;

            foreach (var item in segments)
            {
                currentCol = col;
                editor.SetCellValue(sheet, row, currentCol++, item.Start.ValueAsString);
                editor.SetCellValue(sheet, row, currentCol++, item.Stop.ValueAsString);
                editor.SetCellValue(sheet, row, currentCol++, item.Step.ValueAsString);
                if (segments[0].Parameters != null)
                {
                    foreach (var param in item.Parameters)
                    {
                        editor.SetCellValue(sheet, row, currentCol++, param.ValueAsString);
                    }
                }
                row++;
            }
            return row;
        }
        /// <summary>
        /// Same table layout as the frequency segment writer: title, header row with parameter
        /// names from the first segment, one row per segment, then the next free row is returned.
        /// </summary>
        public static int Write(this MeasurementLogic.Parameters.DistanceSegments segments, object sheet, int row, int col, IXlsEditor editor)
        {
            if (segments == null)
                return row;
            if (segments.Count == 0)
                return row;

            editor.SetCellValue(sheet, row, col, "Distance Segments");
            row++;

            int currentCol = col;
            editor.SetCellValue(sheet, row, currentCol++, "Start");
            editor.SetCellValue(sheet, row, currentCol++, "Stop");
            editor.SetCellValue(sheet, row, currentCol++, "Step");
            if (segments[0].Parameters != null)
            {
                foreach (var item in segments[0].Parameters)
                {
                    editor.SetCellValue(sheet, row, currentCol++, item.Name);
                }
            }
            row++;

            foreach (var item in segments)
            {
                currentCol = col;
                editor.SetCellValue(sheet, row, currentCol++, item.Start.ValueAsString);
                editor.SetCellValue(sheet, row, currentCol++, item.Stop.ValueAsString);
                editor.SetCellValue(sheet, row, currentCol++, item.Step.ValueAsString);
                if (segments[0].Parameters != null)
                {
                    foreach (var param in item.Parameters)
                    {
                        editor.SetCellValue(sheet, row, currentCol++, param.ValueAsString);
                    }
                }
                row++;
            }
            return row;
        }
        /// <summary>
        /// Writes each device's block in turn; a null combination or device set writes nothing.
        /// </summary>
        public static int Write(DevicesCombination instruments, object sheet, int row, int col, IXlsEditor editor)
        {
            if (instruments == null)
                return row;
            if (instruments.Devices == null)
                return row;
            var devices = instruments.Devices.DevicesDriverInfo;
            for (int i = 0; i < devices.Length; i++)
            {
                row = Write(devices[i], sheet, row, col, editor);
                // The device writer returns the row holding its final Driver line, so adding two
                // leaves exactly one empty row between device blocks.
                row = row + 2;
            }
            return row;
        }
        /// <summary>
        /// Writes the device's identity, interface, address and special parameters, then only
        /// read-only device parameters, and ends with a driver version line whose row is returned
        /// without being advanced.
        /// </summary>
        public static int Write(DeviceDriverInfo deviceDriverInfo, object sheet, int row, int col, IXlsEditor editor)
        {
            if (deviceDriverInfo == null)
                return row;
            XlsUtils.Write(deviceDriverInfo.DeviceTypeName, "", sheet, row++, col, editor);
            if (deviceDriverInfo.Interface != null)
                XlsUtils.Write("Interface", deviceDriverInfo.Interface.ValueAsString, sheet, row++, col, editor);
            if (deviceDriverInfo.Address != null)
                XlsUtils.Write("Address", deviceDriverInfo.Address.ValueAsString, sheet, row++, col, editor);
            if (deviceDriverInfo.SpecialParameters != null)
            {
                foreach (var item in deviceDriverInfo.SpecialParameters)
                {
                    XlsUtils.Write(item.Name, item.ValueAsString, sheet, row++, col, editor);
                }
            }
            XlsUtils.Write("Manufacturer", deviceDriverInfo.Manufacturer, sheet, row++, col, editor);
            XlsUtils.Write("Model", deviceDriverInfo.Models.ValueAsString, sheet, row++, col, editor);
            XlsUtils.Write("Serial Number", deviceDriverInfo.SerialNumber, sheet, row++, col, editor);
            if (deviceDriverInfo.DeviceParameters != null)
                foreach (var item in deviceDriverInfo.DeviceParameters.Parameters)
                {
                    // A field probe specification parameter contributes its own nested read-only
                    // parameters, each labelled with a "Probe " prefix; the outer parameter is
                    // still checked below like any other.
                    if (item.Value is FieldProbeSpecsValueParameter)
                    {
                        foreach (var param in ((FieldProbeSpecsValueParameter)item.Value).Magnitude.Value.DeviceParameters.Parameters)
                        {
                            IDeviceParameter value = param.Value;
                            if (value.IsReadonly)
                                XlsUtils.Write("Probe " + value.Name, string.IsNullOrEmpty(value.ValueAsString) ? value.RangeString : value.ValueAsString, sheet, row++, col, editor);
                        }
                    }
                    if (item.Value.IsReadonly)
                        XlsUtils.Write(item.Value.Name, String.IsNullOrEmpty(item.Value.ValueAsString) ? item.Value.RangeString : item.Value.ValueAsString, sheet, row++, col, editor);

                }
            XlsUtils.Write("Driver", "v" + deviceDriverInfo.DriverVersion.ToString(), sheet, row, col, editor);

            return row;
        }
        /// <summary>
        /// Writes six label/value rows and returns the row of the last one (CfpF), not the next
        /// free row.
        /// </summary>
        public static int Write(TEMCellConfig temCellConfig, object sheet, int row, int col, IXlsEditor editor)
        {
            if (temCellConfig == null)
                return row;
            XlsUtils.Write("Type", temCellConfig.Name, sheet, row++, col, editor);
            XlsUtils.Write("Frequency Range", temCellConfig.FrequencyRange.RangeString, sheet, row++, col, editor);
            XlsUtils.Write("w", temCellConfig.w.ValueAsString, sheet, row++, col, editor);
            XlsUtils.Write("t", temCellConfig.t.ValueAsString, sheet, row++, col, editor);
            XlsUtils.Write("Impedance", temCellConfig.Impedance.ValueAsString, sheet, row++, col, editor);
            XlsUtils.Write("CfpF", temCellConfig.CfpF.ValueAsString, sheet, row, col, editor);
            return row;
        }
        /// <summary>
        /// Writes three rows and returns the row of the last one (Coil Factor), matching the TEM
        /// cell writer.
        /// </summary>
        public static int Write(HelmholtzCoilConfig helmholtzCoilConfig, object sheet, int row, int col, IXlsEditor editor)
        {
            if (helmholtzCoilConfig == null)
                return row;
            XlsUtils.Write("Type", helmholtzCoilConfig.Name, sheet, row++, col, editor);
            XlsUtils.Write("Description", helmholtzCoilConfig.Description.ValueAsString, sheet, row++, col, editor);
            XlsUtils.Write("Coil Factor", helmholtzCoilConfig.CoilFactor.ValueAsString, sheet, row, col, editor);
            return row;
        }

        /// <summary>
        /// Writes the data series of each active position's active trace; the null-conditional
        /// getter yields null when a position has no active trace, which skipEmpty can then skip.
        /// </summary>
        public static PositionInSheet WriteMeasurementData(MeasurementData<XYDataSeries> measurementData, bool skipEmpty, 
            object sheet, int row, int col, IXlsEditor editor)
        {
            Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> getter = positionData => positionData?.ActiveTrace?.DataSeries;
            return WriteSeriesData(measurementData, getter, skipEmpty, sheet, row, col, editor);
        }

        /// <summary>
        /// Same as WriteMeasurementData but takes each active trace's ResultData series.
        /// </summary>
        public static PositionInSheet WriteResultsData(MeasurementData<XYDataSeries> measurementData, bool skipEmpty, object sheet, int row, int col, IXlsEditor editor)
        {
            Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> getter = positionData => positionData?.ActiveTrace?.ResultData;
            return WriteSeriesData(measurementData, getter, skipEmpty, sheet, row, col, editor);
        }

        /// <summary>
        /// Same as WriteMeasurementData but takes each active trace's ResultsData1 series.
        /// </summary>
        public static PositionInSheet WriteResultsData1(MeasurementData<XYDataSeries> measurementData, bool skipEmpty, object sheet, int row, int col, IXlsEditor editor)
        {
            Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> getter = positionData => positionData?.ActiveTrace?.ResultsData1;
            return WriteSeriesData(measurementData, getter, skipEmpty, sheet, row, col, editor);
        }

        public static PositionInSheet WriteSeriesData(MeasurementData<XYDataSeries> measurementData, Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> getter,
           bool skipEmpty, object sheet, int row, int col, IXlsEditor editor, string yNumberFormat = null)
        {
            // Defaults to headers from position names and to relabelling the X column with the
            // global frequency unit.
            return WriteSeriesData(measurementData, getter, skipEmpty, true, sheet, row, col, editor, true, yNumberFormat);
        }

        public static PositionInSheet WriteSeriesData(MeasurementData<XYDataSeries> measurementData, Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> getter,
            bool skipEmpty, bool columnNameFromPosition, object sheet, int row, int col, IXlsEditor editor, bool convertToGlobalXUnit = true, string yNumberFormat = null)
        {
            // The boolean picks between position names and series Y axis labels; the SeriesName
            // source is only reachable through the overload below.
            return WriteSeriesData(measurementData, getter, skipEmpty, columnNameFromPosition ? ColumnNameSource.PositionName : ColumnNameSource.SeriesYAxisName, 
                sheet, row, col, editor, convertToGlobalXUnit, yNumberFormat);
        }

        /// <summary>
        /// Writes one shared X column at col and one Y column per active position from col+1
        /// onward, returning the last Y column used and the row reported by the final write.
        /// </summary>
        public static PositionInSheet WriteSeriesData(MeasurementData<XYDataSeries> measurementData, Func<MeasurementPositionData<XYDataSeries>, 
            XYDataSeries> getter, bool skipEmpty,
            ColumnNameSource columnNameSource, object sheet, int row, int col, IXlsEditor editor, 
            bool convertToGlobalXUnit = true, string yNumberFormat = null)
        {
            if (measurementData == null || measurementData.PositionsData == null)
                return new PositionInSheet(row, col);
            // Y columns start one to the right of col because the X column is written at col only
            // after the loop.
            int maxCol = col + 1;
            int maxRow = row;

            XYDataSeries xDataSeriesToWrite = null;
            foreach (var positionData in measurementData.PositionsData)
            {
                if (positionData.Active)
                {
                    var series = getter(positionData);
                    if (skipEmpty && series == null)
                        continue;

                    // The X values are taken from the first series that passes the skip check;
                    // later series are assumed to share those X points.
                    if (xDataSeriesToWrite == null)
                        xDataSeriesToWrite = series;
                    if (convertToGlobalXUnit)
                        xDataSeriesToWrite = ConvertToGlobalFrequencyUnit(xDataSeriesToWrite);

                    string columnName = positionData.Name;
                    switch (columnNameSource)
                    {
                        case ColumnNameSource.PositionName:
                        columnName = positionData.Name;
                        break;
                        case ColumnNameSource.SeriesName:
                        columnName = series.Name;
                        break;
                        case ColumnNameSource.SeriesYAxisName:
                        columnName = series.YLabel;
                        break;
                    }

                    maxRow = XlsUtils.WriteYData(series, columnName, true, true, sheet, row, maxCol++, editor, yNumberFormat);
                }
            }
            // With no series written, maxCol is still col+1 and the result column is col; with two
            // series at col 1, Y columns are 2 and 3 and column 3 is returned.
            if (xDataSeriesToWrite != null)
                maxRow = XlsUtils.WriteXData(xDataSeriesToWrite, true, sheet, row, col, editor);

            return new PositionInSheet(maxRow, maxCol > col ? maxCol - 1 : maxCol);
        }

        /// <summary>
        /// Only series whose X unit is recognised as a frequency unit are changed; the unit is set
        /// on the object returned by Clone, and any other series, or null, is returned as passed.
        /// </summary>
        public static XYDataSeries ConvertToGlobalFrequencyUnit(this XYDataSeries series)
        {
            if (series == null)
                return series;

            if (FrequencyMagnitude.IsFrequencyUnit(series.XUnit))
            {
                series = series.Clone();
                // The global unit comes from the module's UI state, so the label follows whatever
                // frequency unit that state holds when the report is written.
                series.XUnit = ModuleController.Module.UiState.FrequencyUnit.ToString();
            }

            return series;
        }

        /// <summary>
        /// FrequencyLogMagnitudeSeries variant that uses Copy(false) instead of Clone before
        /// setting the unit.
        /// </summary>
        public static FrequencyLogMagnitudeSeries ConvertToGlobalFrequencyUnit(this FrequencyLogMagnitudeSeries series)
        {
            if (series == null)
                return series;

            if (FrequencyMagnitude.IsFrequencyUnit(series.XUnit))
            {
                series = series.Copy(false);
                series.XUnit = ModuleController.Module.UiState.FrequencyUnit.ToString();
            }

            return series;
        }

        /// <summary>
        /// Writes an optional X column at col followed by one Y column; the header defaults to the
        /// series' YLabel.
        /// </summary>
        public static PositionInSheet WriteSeriesData(XYDataSeries traceDataSeries, object sheet, int row, int col, IXlsEditor editor, 
            bool convertToGlobalXUnit = true, string yNumberFormat = null, string columnName = null, bool writeXValues = true)
        {
            if (traceDataSeries == null)
                return new PositionInSheet(row, col);

            if (convertToGlobalXUnit)
                traceDataSeries = ConvertToGlobalFrequencyUnit(traceDataSeries);

            int maxCol = col;
            if (writeXValues)
            {
                // When X values are written, the Y column moves one to the right, so the returned
                // column is col+1; without X values Y sits at col and col is returned.
                maxCol++; 
                XlsUtils.WriteXData(traceDataSeries, true, sheet, row, col, editor);
            }

            columnName = columnName ?? traceDataSeries.YLabel;
            return new PositionInSheet(XlsUtils.WriteYData(traceDataSeries, columnName, true, true, sheet, row, maxCol++, editor, yNumberFormat),
                maxCol > col ? maxCol - 1 : maxCol);
        }
        
        /// <summary>
        /// Writes the series' uncertainty values as a single column headed "U" at col and returns
        /// that column unchanged.
        /// </summary>
        public static PositionInSheet WriteSeriesUncertainty(XYDataSeries traceDataSeries, object sheet, int row, int col, IXlsEditor editor, string yNumberFormat = null)
        {
            if (traceDataSeries == null)
                return new PositionInSheet(row, col);
            return new PositionInSheet(XlsUtils.WriteData(traceDataSeries.UncertaintyValues, "U",
                true, true, sheet, row, col, editor, yNumberFormat), col);
        }

        /// <summary>
        /// Writes each category's name row followed by its parameter rows and one blank row,
        /// returning the row of that last blank line; starting at 1 with one category of two
        /// parameters, rows 1 to 3 are written, row becomes 5 and 4 is returned.
        /// </summary>
        public static int Write(this MeasurementInfo measurementInfo, object sheet, int row, int col, IXlsEditor editor)
        {
            var maxrow = row;
            foreach (var categoryData in measurementInfo)
            {
                XlsUtils.Write(categoryData.Name, "", sheet, row++, col, editor);
                foreach (var param in categoryData)
                {
                    XlsUtils.Write(param.Name, param.ValueAsString, sheet, row++, col, editor);
                }
                row = row + 1;
            }

            if (row > maxrow)
                return --row;
            return row;
        }

        /// <summary>
        /// Writes the rotation scan's settings one per row and returns the next free row.
        /// </summary>
        public static int Write(RotationScanParameter parameter, object sheet, int row, int col, IXlsEditor editor)
        {
            XlsUtils.Write("Movement", parameter.ScanType.ValueAsString, sheet, row++, col, editor);
            XlsUtils.Write("Start", parameter.StartValueParameter.ValueAsString, sheet, row++, col, editor);
            XlsUtils.Write("Stop", parameter.StopValueParameter.ValueAsString, sheet, row++, col, editor);
            // Step is only shown for discrete rotation scans.
            if (parameter.ScanType.Magnitude.Value == RotationScanType.Discrete)
            {
                XlsUtils.Write("Step", parameter.Step.ValueAsString, sheet, row++, col, editor);
            }
            XlsUtils.Write("Offset", parameter.SpeedUpOffset.ValueAsString, sheet, row++, col, editor);
            XlsUtils.Write("Deg. Interpolation", parameter.Interpolation.ValueAsString, sheet, row++, col, editor);
            return row;
        }

        /// <summary>
        /// Fills a sheet with a fixed layout: column 1 holds angle timestamps, column 2 the
        /// matching angles in degrees from row 2, and from column 4 a shared X column plus one
        /// numbered Y column per sweep.
        /// </summary>
        public static void Write(FrequencyRotationScanDataProcessor sweepDataProcessor, object sheet, IXlsEditor editor)
        {
            if (sweepDataProcessor != null)
            {
                var firstTimestampCol = 1;
                var firstAngleCol = 2;

                editor.SetCellValue(sheet, 1, firstTimestampCol, "Time [ms]");
                editor.SetCellValue(sheet, 1, firstAngleCol, "Angle [°]");

                var angleRow = 2;
                foreach (var angle in sweepDataProcessor.Angles)
                {
                    Console.WriteLine(angle.Timestamp.ToFileTimeUtc());
                    // Timestamps are written in ms since 1601 UTC (FILETIME ticks of 100 ns / 10000).
                    editor.SetCellValue(sheet, angleRow, firstTimestampCol, (decimal)angle.Timestamp.ToFileTimeUtc() / TimeSpan.TicksPerMillisecond);
                    editor.SetCellValue(sheet, angleRow, firstAngleCol, angle.GetValue(AngleUnit.Degree).Value);
                    angleRow++;
                }

                var firstFrequencyRow = 1;
                var firstSweepTimestampCol = 4;
                var aCol = firstSweepTimestampCol;
                var aRow = 0;
                var i = 1;

                // The X column is taken from the first sweep, so at least one sweep must exist;
                // every later sweep is written against these X values.
                aRow = XlsUtils.WriteXData(ConvertToGlobalFrequencyUnit(sweepDataProcessor.Sweeps[0]), true, sheet, firstFrequencyRow, firstSweepTimestampCol, editor);
                // Start and stop labels sit two and three rows past the row returned by
                // WriteXData, matching where each sweep's timestamps go below its column.
                editor.SetCellValue(sheet, aRow + 2, firstSweepTimestampCol, "Start [ms]");
                editor.SetCellValue(sheet, aRow + 3, firstSweepTimestampCol, "Stop [ms]");
                aCol++;

                foreach (var sweep in sweepDataProcessor.Sweeps)
                {
                    // Sweep columns are headed with running numbers starting at 1 and begin one
                    // column right of the X column, at column 5.
                    aRow = XlsUtils.WriteYData(sweep, string.Format("{0}", i++), true, true, sheet, firstFrequencyRow, aCol, editor);
                    editor.SetCellValue(sheet, aRow + 2, aCol, (decimal)sweep.Timestamp.ToFileTimeUtc() / TimeSpan.TicksPerMillisecond);
                    editor.SetCellValue(sheet, aRow + 3, aCol, (decimal)sweep.EndTimestamp.ToFileTimeUtc() / TimeSpan.TicksPerMillisecond);
                    aCol++;
                }
            }
        }


        #region Helpers for writing uncertainty data.

        /// <summary>
        /// Get number of uncertainties available. May be 1 or equal number of positions. 
        /// </summary>
        public static int GetUncertaintyDataCount(MeasurementData<XYDataSeries> measurementData, Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> getter)
        {
            // Collects the uncertainty lists of active positions that have them; the result is
            // that count, or 1 when every list equals the first.
            var uncertaintyData = new List<ValuesList<double>>();
            bool areNotNeighbors = false;
            foreach (var positionData in measurementData.PositionsData)
            {
                if (positionData.Active)
                {
                    var series = getter(positionData);
                    if (series?.UncertaintyValues != null)
                    {
                        uncertaintyData.Add(series.UncertaintyValues);
                        if (uncertaintyData.Count != 1)
                        {
                            for (int j = 0; j < series.UncertaintyValues.Count; j++)
                            {
                                // Two NaN values at the same index count as equal; any other
                                // mismatch against the first list marks the lists as differing.
                                if (!(double.IsNaN(series.UncertaintyValues[j]) && double.IsNaN(uncertaintyData[0][j])))
                                {
                                    if (series.UncertaintyValues[j] != uncertaintyData[0][j])
                                        areNotNeighbors = true;
                                }
                            }
                        }
                    }
                }
            }
            // Matching lists collapse to the first one: three positions with identical
            // uncertainties give 1, a single difference keeps all three.
            if (!areNotNeighbors && uncertaintyData.Count > 0)
                uncertaintyData = uncertaintyData.GetRange(0, 1);
            return uncertaintyData.Count;
        }

        /// <summary>
        /// Write uncertainty data for all series in the measurement data. 
        /// Output is either for single values for all frequencies, or one value for every measured data.
        /// </summary>
        public static PositionInSheet WriteUncertaintyData(object outSheet, PositionInSheet pos, IXlsEditor reportEditor, 
            MeasurementData<XYDataSeries> measurementData, Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> getter, 
            string numberFormat = null)
        {
            // Uses the same comparison as GetUncertaintyDataCount, but also builds one "U
            // <position name>" header per list and writes the columns.
            if (measurementData?.PositionsData == null)
                return new PositionInSheet(pos.Row, pos.Col);

            var uncertaintyData = new List<ValuesList<double>>();
            var headers = new List<string>();
            bool areNotNeighbors = false;
            foreach (var positionData in measurementData.PositionsData)
            {
                if (positionData.Active)
                {
                    var series = getter(positionData);
                    if (series?.UncertaintyValues != null)
                    {
                        uncertaintyData.Add(series.UncertaintyValues);
                        headers.Add("U " + positionData.Name);
                        if (uncertaintyData.Count != 1)
                        {
                            for (int j = 0; j < series.UncertaintyValues.Count; j++)
                            {
                                if (!(double.IsNaN(series.UncertaintyValues[j]) && double.IsNaN(uncertaintyData[0][j])))
                                {
                                    if (series.UncertaintyValues[j] != uncertaintyData[0][j])
                                        areNotNeighbors = true;
                                }
                            }
                        }
                    }
                }
            }
            // When all lists match, a single column headed "U" replaces the per-position columns.
            if (!areNotNeighbors && uncertaintyData.Count > 0)
            {
                uncertaintyData = uncertaintyData.GetRange(0, 1);
                headers.Clear();
                headers.Add("U");
            }

            // Columns start at pos.Col+1, the same offset WriteSeriesData uses for its first Y
            // column when given the same start column.
            int maxCol = pos.Col + 1;
            int maxRow = pos.Row;
            for (int i = 0; i < uncertaintyData.Count; ++i)
            {
                // Each list goes into its own column starting at pos.Row, with "±" passed through
                // to WriteData alongside the header and number format.
                maxRow = XlsUtils.WriteData(uncertaintyData[i], headers[i], true, true, outSheet, pos.Row, maxCol++, reportEditor, "±", numberFormat);
            }

            // As in the other writers, the returned column is the last one filled, or pos.Col when
            // there was nothing to write.
            return new PositionInSheet(maxRow, maxCol > pos.Col ? maxCol - 1 : maxCol);
        }
        #endregion
    }
}
