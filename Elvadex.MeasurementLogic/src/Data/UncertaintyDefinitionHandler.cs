/*
 * Reads measurement uncertainty tables and device model lists from a spreadsheet workbook embedded
 * in the assembly, which the constructor loads once into a shared editor. Most public getters
 * build a layout descriptor for one worksheet and pass it to CreateUncertaintyCalculation,
 * ParseDeviceUnderTestList or CreateAntennaUncertaintyCalculator. These find a model's column by
 * comparing normalized names in the model row, then walk down or across until they reach an empty
 * cell. The descriptor supplies the sheet-specific reading: which neighbouring columns hold
 * uncertainty and tolerance, and which extra rows become device parameters. Antenna and impedance
 * data are read through whole columns and their labels rather than fixed cell offsets.
 */
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Collections.Generic;
using System.IO;

namespace Elvadex.MeasurementLogic.Data
{
    public partial class UncertaintyDefinitionHandler
    {
        /// <summary>
        /// Keys for the parameters and custom data attached to DeviceUnderTest objects by the
        /// descriptors below, so code that reads those parameters back must use the same constants.
        /// </summary>
        public const string CalKitParameter = "Cal-Kit";
        public const string CalKitFactorParameter = "Cal-Kit-Factor";
        public const string ImpedanceParameter = "Impedance";
        public const string SerialNumberParameter = "SN";
        public const string TEMCellParameter = "TEMCell";
        public const string HelmholtzCoilParameter = "HelmholtzCoil";
        public const string ProbeTypeParameter = "Probe Type";
        private readonly XlsEditorGemBox _uncertaintyEditor;
        private static readonly int HeaderRow = 1;
        /// <summary>
        /// Column where ParseDeviceUnderTestList starts its scan for model columns, whatever first
        /// column the descriptor declares.
        /// </summary>
        private static readonly int FirstDataColumn = 2;
        /// <summary>
        /// Row that holds the model name of each column; an empty cell here ends every column scan
        /// in this class.
        /// </summary>
        private static readonly int ModelNumberRow = 2;
        /// <summary>
        /// Row that ParseFromColumn reads the serial number from.
        /// </summary>
        private static readonly int SerialNumberRow = 3;
        /// <summary>
        /// Placeholder model name: a monopole column with this name gets editable parameters, and
        /// it is always the first choice in the biconical impedance list.
        /// </summary>
        public const string UndefinedMarker = "-";

        /// <summary>
        /// Must run before any getter, because every reader goes through the editor loaded here.
        /// </summary>
        public UncertaintyDefinitionHandler()
        {
            // The resource name is built from the namespace of the runtime type, so the workbook
            // has to be embedded under that namespace; GetManifestResourceStream returns null when
            // no resource matches the name.
            using (Stream stream = GetType().Assembly.GetManifestResourceStream(GetType().Namespace + ".Uncertaintydefinition.xlsx"))
            {
                // The workbook is loaded inside the using block because the stream is disposed as
                // soon as the block ends.
                _uncertaintyEditor = new XlsEditorGemBox();
                _uncertaintyEditor.Load(stream, ExcelFiletype.Xlsx);
            }
        }

        /// <summary>
        /// Exposes the same editor instance that every nested descriptor reads through.
        /// </summary>
        public XlsEditorGemBox UncertaintyEditor
        {
            get { return _uncertaintyEditor; }
        }

        /// <summary>
        /// Returns the text of cell (1, 1) on the "Readme" sheet; Convert.ToString turns a null
        /// cell into an empty string.
        /// </summary>
        public string GetVersion()
        {
            return Convert.ToString(_uncertaintyEditor.GetCellValue(_uncertaintyEditor.GetSheet("Readme"), 1, 1));
        }

        /// <summary>
        /// Each of these getters builds a fresh descriptor and returns null when the model is null
        /// or missing from the sheet's model row; otherwise it returns one calculator per frequency
        /// row.
        /// </summary>
        public UncertaintyCalculation GetCableLossUncertaintyCalculation(string deviceModel)
        {
            return CreateUncertaintyCalculation(deviceModel, new _CableLossUncertaintyCalculationField(_uncertaintyEditor));
        }

        public UncertaintyCalculation GetCableLossCurrentProbeUncertaintyCalculation(string deviceModel)
        {
            return CreateUncertaintyCalculation(deviceModel, new _CableLossCurrentProbeUncertaintyCalculationField(_uncertaintyEditor));
        }

        public UncertaintyCalculation GetCableLossBCIProbeUncertaintyCalculation(string deviceModel)
        {
            return CreateUncertaintyCalculation(deviceModel, new _CableLossBCIProbeUncertaintyCalculationField(_uncertaintyEditor));
        }

        /// <summary>
        /// The single-argument VSWR descriptor uses the name "VSWR", and the two cal-kit methods
        /// below pass "VSWR CalKit" to apply the same reading logic there.
        /// </summary>
        public UncertaintyCalculation GetVSWRUncertaintyCalculation(string deviceModel)
        {
            return CreateUncertaintyCalculation(deviceModel, new _vswrUncertaintyCalculation(_uncertaintyEditor));
        }

        /// <summary>
        /// Lists every cal-kit column as a device entry, with name, serial number and frequency
        /// range from the base ParseFromColumn.
        /// </summary>
        public Parameters.DeviceUnderTestList GetVSWRCalKits()
        {
            return ParseDeviceUnderTestList(new _vswrUncertaintyCalculation("VSWR CalKit", _uncertaintyEditor));
        }

        public UncertaintyCalculation GetVSWRCalKitUncertaintyCalculation(string calKit)
        {
            return CreateUncertaintyCalculation(calKit, new _vswrUncertaintyCalculation("VSWR CalKit", _uncertaintyEditor));
        }

        /// <summary>
        /// Both methods use TEM cell descriptors and differ only in the calculator type built per
        /// row: log-magnitude here, field strength in the next method.
        /// </summary>
        public UncertaintyCalculation GetKammgeneratorUncertaintyCalculationLogMagnitude(string deviceModel)
        {
            return CreateUncertaintyCalculation(deviceModel, new _TEMCellUncertaintyCalculationLogMagnitude(_uncertaintyEditor));
        }

        public UncertaintyCalculation GetKammgeneratorUncertaintyCalculationFieldstrength(string deviceModel)
        {
            return CreateUncertaintyCalculation(deviceModel, new _TEMCellUncertaintyCalculationFieldstrength(_uncertaintyEditor));
        }

        public UncertaintyCalculation GetMonopoleUncertaintyCalculation(string deviceModel)
        {
            return CreateUncertaintyCalculation(deviceModel, new _MonopoleUncertaintyCalculation(_uncertaintyEditor));
        }

        /// <summary>
        /// The monopole entries also carry read-only or editable cal-kit and cal-kit-factor
        /// parameters; see the monopole ParseFromColumn.
        /// </summary>
        public Parameters.DeviceUnderTestList GetMonopoleDeviceModelData()
        {
            return ParseDeviceUnderTestList(new _MonopoleUncertaintyCalculation(_uncertaintyEditor));
        }

        public Parameters.DeviceUnderTestList GetFieldprobeDeviceModelData()
        {
            return ParseDeviceUnderTestList(new _FieldProbeUncertaintyCalculation(_uncertaintyEditor));
        }

        /// <summary>
        /// Only the biconical list gets impedance data, so its devices can offer impedance series
        /// names as choices; the Impedance sheet is reread on every call.
        /// </summary>
        public Parameters.DeviceUnderTestList GetBiconicalAntennaModelData()
        {
            return ParseDeviceUnderTestList(new clsAntennaPerformance("Biconical", _uncertaintyEditor, GetImpedanceData(FrequencyUnit.MHz)));
        }

        public Parameters.DeviceUnderTestList GetLPDAAntennaModelData()
        {
            return ParseDeviceUnderTestList(new clsAntennaPerformance("LPDA", _uncertaintyEditor));
        }

        public Parameters.DeviceUnderTestList GetBilogAntennaModelData()
        {
            return ParseDeviceUnderTestList(new clsAntennaPerformance("Bilog", _uncertaintyEditor));
        }

        public Parameters.DeviceUnderTestList GetHornAntennaModelData()
        {
            return ParseDeviceUnderTestList(new clsAntennaPerformance("Horn", _uncertaintyEditor));
        }

        public Parameters.DeviceUnderTestList GetDipoleAntennaModelData()
        {
            return ParseDeviceUnderTestList(new clsAntennaPerformance("Dipole", _uncertaintyEditor));
        }

        public Parameters.DeviceUnderTestList GetCircularAntennaModelData()
        {
            return ParseDeviceUnderTestList(new clsAntennaPerformance("Circular", _uncertaintyEditor));
        }

        /// <summary>
        /// Tries the antenna sheets in a fixed order and takes the first one whose device list
        /// finds the model, so a model listed on two sheets resolves to the earlier one. Each probe
        /// parses a whole sheet again, and the biconical probe also rereads the impedance sheet.
        /// </summary>
        public AntennaUncertaintyCalculator GetAntennaUncertaintyCalculation(string deviceModel)
        {
            string deviceType = null;
            if (GetBiconicalAntennaModelData().SetByName(deviceModel) != null) { deviceType = "Biconical"; }
            else if (GetLPDAAntennaModelData().SetByName(deviceModel) != null) { deviceType = "LPDA"; }
            else if (GetBilogAntennaModelData().SetByName(deviceModel) != null) { deviceType = "Bilog"; }
            else if (GetHornAntennaModelData().SetByName(deviceModel) != null) { deviceType = "Horn"; }
            else if (GetDipoleAntennaModelData().SetByName(deviceModel) != null) { deviceType = "Dipole"; }
            else if (GetCircularAntennaModelData().SetByName(deviceModel) != null) { deviceType = "Circular"; }
            if (deviceType == null) { return null; }
            // The descriptor built here gets no impedance data, because CreateCalculator reads
            // only the uncertainty series.
            return CreateAntennaUncertaintyCalculator(deviceModel, new clsAntennaPerformance(deviceType, _uncertaintyEditor));
        }

        /// <summary>
        /// Reads a fixed block of the "AntennaPerformance" sheet chosen by antenna type and by
        /// measurement type combined with the site. Returns null for any unrecognised antenna type
        /// or measurement/site combination. For a recognised one, the result has one log-magnitude
        /// calculator per row until the frequency cell is empty.
        /// </summary>
        public UncertaintyCalculation GetAntennaPerformanceUncertaintyCalculation(string antennaType, string site,
            string measurementType)
        {
            int rowOffset = -1;
            int columnOffset = -1;
            string nominalValue, frequency, tolerance;
            UncertaintyCalculation cals;

            // Each antenna type owns three adjacent columns: frequency, nominal value, tolerance.
            // For example, "Horn Antenna" reads columns 11, 12 and 13.
            switch (antennaType)
            {
                case "Biconical Antenna":
                    columnOffset = 2;
                    break;
                case "Log.-Periodical Antenna":
                    columnOffset = 5;
                    break;
                case "Hybrid Antenna":
                    columnOffset = 8;
                    break;
                case "Horn Antenna":
                    columnOffset = 11;
                    break;
            }
            // The start row depends on the measurement type and on the site name beginning with a
            // test-site enum member name. "Antenna Symmetry" is recognised only for AlteFFHalle.
            // "Cross Polarisation" starts at row 19 for Nahfeld and at row 28 for MessstelleD. Any
            // other site leaves rowOffset at -1.
            switch (measurementType)
            {
                case "Antenna Symmetry":
                    if (site != null && site.StartsWith(Hardware.Drivers.Parameter.TestSiteEnum.AlteFFHalle.ToString())) { rowOffset = 10; }
                    break;
                case "Cross Polarisation":
                    if (site != null && site.StartsWith(Hardware.Drivers.Parameter.TestSiteEnum.Nahfeld.ToString())) { rowOffset = 19; }
                    else if (site != null && site.StartsWith(Hardware.Drivers.Parameter.TestSiteEnum.MessstelleD.ToString())) { rowOffset = 28; }
                    break;
            }
            // Both offsets must have been set. For example, "Horn Antenna" with "Antenna Symmetry"
            // at a site that does not start with AlteFFHalle returns null even though the column
            // is known.
            if (columnOffset == -1) { return null; }
            if (rowOffset == -1) { return null; }

            cals = new UncertaintyCalculation();
            object beaconConfig = _uncertaintyEditor.GetSheet("AntennaPerformance");
            int row = rowOffset;
            frequency = Convert.ToString(_uncertaintyEditor.GetCellValue(beaconConfig, row, columnOffset));
            // An empty frequency cell at the start row yields an empty calculation rather than
            // null.
            while (!string.IsNullOrEmpty(frequency))
            {
                nominalValue = Convert.ToString(_uncertaintyEditor.GetCellValue(beaconConfig, row, columnOffset + 1));
                tolerance = Convert.ToString(_uncertaintyEditor.GetCellValue(beaconConfig, row, columnOffset + 2));
                cals.AddCalculator(new UncertaintyCalculatorLogMagnitude(frequency, nominalValue, tolerance));
                row = row + 1;
                frequency = Convert.ToString(_uncertaintyEditor.GetCellValue(beaconConfig, row, columnOffset));
            }
            return cals;
        }

        public UncertaintyCalculation GetLoopTEMUncertaintyCalculationAFH(string deviceModel)
        {
            return CreateUncertaintyCalculation(deviceModel, new _LoopTEMUncertaintyCalculationMagneticField(_uncertaintyEditor));
        }

        public UncertaintyCalculation GetLoopTEMUncertaintyCalculationAFE(string deviceModel)
        {
            return CreateUncertaintyCalculation(deviceModel, new _LoopTEMUncertaintyCalculationElectricField(_uncertaintyEditor));
        }

        public Parameters.DeviceUnderTestList GetLoopTEMDeviceModelData()
        {
            return ParseDeviceUnderTestList(new _LoopTEMUncertaintyCalculationMagneticField(_uncertaintyEditor));
        }

        public UncertaintyCalculation GetLoopHelmholtzUncertaintyCalculationAFH(string deviceModel)
        {
            return CreateUncertaintyCalculation(deviceModel, new _LoopHelmholtzUncertaintyCalculationMagneticField(_uncertaintyEditor));
        }

        public UncertaintyCalculation GetLoopHelmholtzUncertaintyCalculationAFE(string deviceModel)
        {
            return CreateUncertaintyCalculation(deviceModel, new _LoopHelmholtzUncertaintyCalculationElectricField(_uncertaintyEditor));
        }

        public Parameters.DeviceUnderTestList GetLoopHelmholtzDeviceModelData()
        {
            return ParseDeviceUnderTestList(new _LoopHelmholtzUncertaintyCalculationMagneticField(_uncertaintyEditor));
        }

        /// <summary>
        /// Pairs frequencies[j] with rows[startIndex + j] and keeps only the entries that parse as
        /// numbers. For example, with startIndex 3, three frequencies and five rows, rows 3 and 4
        /// are used and the third frequency is dropped because index 5 is past the end. Returns
        /// null when an input is null or startIndex is not between 1 and rows.Count - 1.
        /// </summary>
        protected static XYDataSeries ParseUncertaintySeries(string name, IList<double> frequencies, IList<string> rows,
            int startIndex)
        {
            if (frequencies != null && rows != null && startIndex > 0 && startIndex < rows.Count)
            {
                XYDataSeries uncertainty = new XYDataSeries(name);
                // The x unit is always set to MHz, whatever unit the frequency labels were written
                // in.
                uncertainty.XUnit = "MHz";
                decimal frequency;
                double value;
                int i;
                for (int j = 0; j < frequencies.Count; j++)
                {
                    frequency = Convert.ToDecimal(frequencies[j]);
                    value = double.NaN;
                    i = startIndex + j;
                    if (i < rows.Count && Elvadex.Common.IO.Utils.StringToDouble(rows[i], ref value)) {
                        uncertainty.Add(frequency, Convert.ToDecimal(value));
                    }
                }
                return uncertainty;
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Starts at column 1 instead of the descriptor's first column, because antenna descriptors
        /// declare -1 there. It steps by the descriptor's column step until the normalized names
        /// match. An empty model cell before a match returns null.
        /// </summary>
        private AntennaUncertaintyCalculator CreateAntennaUncertaintyCalculator(string deviceModel, _UncertaintyCalculationField calculationField)
        {
            if (deviceModel == null) { return null; }
            deviceModel = Parameters.DeviceUnderTestList.NormalizeName(deviceModel);
            int column = 1;
            object celWorkSheet = _uncertaintyEditor.GetSheet(calculationField.GetWorksheetName());
            string modelNumberExcel = Convert.ToString(_uncertaintyEditor.GetCellValue(celWorkSheet, ModelNumberRow, column));
            while (true)
            {
                if (string.IsNullOrEmpty(modelNumberExcel)) { return null; }
                modelNumberExcel = Parameters.DeviceUnderTestList.NormalizeName(modelNumberExcel);
                if (modelNumberExcel == deviceModel) { break; }
                column += calculationField.GetColumnStep();
                modelNumberExcel = Convert.ToString(_uncertaintyEditor.GetCellValue(celWorkSheet, ModelNumberRow, column));
            }
            // The frequency argument is null and the row is the descriptor's first value row; the
            // cast holds only for descriptors whose CreateCalculator returns an
            // AntennaUncertaintyCalculator, as clsAntennaPerformance does.
            return (AntennaUncertaintyCalculator)calculationField.CreateCalculator(calculationField.GetFirstValueRow(), column, null);
        }

        /// <summary>
        /// Locates the model column, then walks down from the first value row. Each non-empty
        /// frequency cell in that column yields one calculator, built by the descriptor from the
        /// same row. For example, with first column 2 and step 3, models sit in columns 2, 5, 8 and
        /// so on. For the model in column 5, frequencies come from column 5, and the cable-loss
        /// descriptors read uncertainty from column 6 and tolerance from column 7.
        /// </summary>
        private UncertaintyCalculation CreateUncertaintyCalculation(string deviceModel,
            _UncertaintyCalculationField calculationField)
        {
            if (deviceModel == null) { return null; }
            object celWorkSheet = _uncertaintyEditor.GetSheet(calculationField.GetWorksheetName());
            int column = calculationField.GetFirstColumn();
            string modelNumberExcel = Convert.ToString(_uncertaintyEditor.GetCellValue(celWorkSheet, ModelNumberRow, column));
            // Both sides are normalized before comparing, so the lookup ignores differences that
            // NormalizeName removes.
            deviceModel = Parameters.DeviceUnderTestList.NormalizeName(deviceModel);
            while (true)
            {
                // Reaching an empty model cell means the model is not on the sheet, so callers get
                // null rather than an empty calculation.
                if (string.IsNullOrEmpty(modelNumberExcel)) { return null; }
                modelNumberExcel = Parameters.DeviceUnderTestList.NormalizeName(modelNumberExcel);
                if (modelNumberExcel == deviceModel) { break; }
                column += calculationField.GetColumnStep();
                modelNumberExcel = Convert.ToString(_uncertaintyEditor.GetCellValue(celWorkSheet, ModelNumberRow, column));
            }
            UncertaintyCalculation loss = new UncertaintyCalculation();
            int row = calculationField.GetFirstValueRow();
            string frequency = Convert.ToString(_uncertaintyEditor.GetCellValue(celWorkSheet, row, column));
            while (!string.IsNullOrEmpty(frequency))
            {
                loss.AddCalculator(calculationField.CreateCalculator(row, column, frequency));
                row = row + 1;
                frequency = Convert.ToString(_uncertaintyEditor.GetCellValue(celWorkSheet, row, column));
            }
            return loss;
        }

        /// <summary>
        /// Reads the "Impedance" sheet column by column. Column 0 holds a unit header such as
        /// 'f[MHz]' followed by frequencies, which are converted to the target unit only when the
        /// units differ. Each later column holds a series name followed by impedance values in Ohm,
        /// matched to the frequencies by position. The scan ends at the first column for which
        /// GetColumnRows returns no rows.
        /// </summary>
        public Dictionary<string, XYDataSeries> GetImpedanceData(FrequencyUnit frequencyTargetUnit = FrequencyUnit.MHz)
        {
            int headerRow = 0;
            List<string> rows = _uncertaintyEditor.GetColumnRows(headerRow, ImpedanceParameter, 0, 3);

            string firstHeader = rows[0];
            FrequencyUnit frequencyUnit;
            // Column 0 needs a header carrying the unit; if the unit does not parse as a
            // FrequencyUnit, the method throws InvalidDataException instead of returning partial
            // data.
            if (!Enum.TryParse<FrequencyUnit>(MeasurementDataTableParser.GetUnitString(ref firstHeader), true, out frequencyUnit))
            {
                throw new InvalidDataException("Unable to parse frequency unit from the first column header. Correct format is e.g. 'f[MHz]'.");
            }
            List<decimal> frequencies = new List<decimal>();
            for (int i = 1; i < rows.Count; i++)
            {
                decimal freq = Elvadex.Common.IO.Utils.StringToDecimal(rows[i]);
                if (frequencyTargetUnit != frequencyUnit) { freq = new FrequencyMagnitude(freq, frequencyUnit).GetValue(frequencyTargetUnit).Value; }
                frequencies.Add(freq);
            }
            Dictionary<string, XYDataSeries> datasets = new Dictionary<string, XYDataSeries>();
            while (true)
            {
                // headerRow serves as the column counter here, so the columns read are 1, 2, 3 and
                // so on.
                int column = ++headerRow;
                rows = _uncertaintyEditor.GetColumnRows(column, ImpedanceParameter, 0, 3);
                if (rows.Count == 0) { break; }

                XYDataSeries series = new XYDataSeries(rows[0]);
                series.XUnit = frequencyTargetUnit.ToString();
                series.YUnit = "Ohm";
                for (int i = 1; i < rows.Count; i++)
                    series.Add(frequencies[i - 1], Elvadex.Common.IO.Utils.StringToDecimal(rows[i]));

                // Series names must be unique, because Dictionary.Add throws ArgumentException on
                // a repeated key.
                datasets.Add(series.Name, series);
            }
            return datasets;
        }

        /// <summary>
        /// Removes spaces, dots, commas and underscores, then lowercases. For example, "HL 562_E"
        /// becomes "hl562e". The value must be a string, or the cast throws InvalidCastException.
        /// </summary>
        private static string GetNormalizedModelName(object value)
        {
            return ((string)value).Replace(" ", "").Replace(".", "").Replace(",", "").Replace("_", "").ToLower();
        }

        /// <summary>
        /// Produces one DeviceUnderTest per non-empty model cell, starting at FirstDataColumn and
        /// moving by the descriptor's column step. What each entry holds beyond the base fields
        /// depends on the descriptor's ParseFromColumn override.
        /// </summary>
        private Parameters.DeviceUnderTestList ParseDeviceUnderTestList(_UncertaintyCalculationField modelHandler)
        {
            object worksheet = _uncertaintyEditor.GetSheet(modelHandler.GetWorksheetName());
            Parameters.DeviceUnderTestList deviceModels = new Parameters.DeviceUnderTestList();
            int column = FirstDataColumn;
            string modelNumberExcel = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, ModelNumberRow, column));
            while (!string.IsNullOrEmpty(modelNumberExcel))
            {
                deviceModels.Add(modelHandler.ParseFromColumn(column));
                column += modelHandler.GetColumnStep();
                modelNumberExcel = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, ModelNumberRow, column));
            }
            return deviceModels;
        }

        private partial class _CableLossUncertaintyCalculationField : _UncertaintyCalculationField
        {
            /// <summary>
            /// Uncertainty comes from the cell right of the frequency column and tolerance from the
            /// next one, both in the given row; the frequency text is passed through unchanged.
            /// </summary>
            public override IUncertaintyCalculator CreateCalculator(int row, int column, string frequency)
            {
                object worksheet = _uncertaintyEditor.GetSheet(GetWorksheetName());
                string uncertainty = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, row, column + 1));
                string tolerance = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, row, column + 2));
                return new UncertaintyCalculatorLogMagnitude(frequency, uncertainty, tolerance);
            }
        }

        private partial class _CableLossCurrentProbeUncertaintyCalculationField : _UncertaintyCalculationField
        {
            /// <summary>
            /// Same cell layout as the cable-loss descriptor: uncertainty at column + 1 and
            /// tolerance at column + 2.
            /// </summary>
            public override IUncertaintyCalculator CreateCalculator(int row, int column, string frequency)
            {
                object worksheet = _uncertaintyEditor.GetSheet(GetWorksheetName());
                string uncertainty = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, row, column + 1));
                string tolerance = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, row, column + 2));
                return new UncertaintyCalculatorLogMagnitude(frequency, uncertainty, tolerance);
            }
        }

        private partial class _CableLossBCIProbeUncertaintyCalculationField : _UncertaintyCalculationField
        {
            /// <summary>
            /// Same cell layout again, building a log-magnitude calculator for each row.
            /// </summary>
            public override IUncertaintyCalculator CreateCalculator(int row, int column, string frequency)
            {
                object worksheet = _uncertaintyEditor.GetSheet(GetWorksheetName());
                string uncertainty = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, row, column + 1));
                string tolerance = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, row, column + 2));
                return new UncertaintyCalculatorLogMagnitude(frequency, uncertainty, tolerance);
            }
        }

        private partial class _vswrUncertaintyCalculation : _UncertaintyCalculationField
        {
            /// <summary>
            /// Delegates to the two-argument constructor with the name "VSWR".
            /// </summary>
            public _vswrUncertaintyCalculation(XlsEditorGemBox excelEditor) : this("VSWR", excelEditor)
            {
            }

            /// <summary>
            /// VSWR rows have no tolerance: only the cell at column + 1 is read.
            /// </summary>
            public override IUncertaintyCalculator CreateCalculator(int row, int column, string frequency)
            {
                object worksheet = _uncertaintyEditor.GetSheet(GetWorksheetName());
                string uncertainty = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, row, column + 1));
                return new UncertaintyCalculatorVSWR(frequency, uncertainty);
            }
        }

        private partial class _TEMCellUncertaintyCalculationLogMagnitude : _UncertaintyCalculationField
        {
            /// <summary>
            /// Log-magnitude variant for the TEM cell sheet, with uncertainty at column + 1 and
            /// tolerance at column + 2.
            /// </summary>
            public override IUncertaintyCalculator CreateCalculator(int row, int column, string frequency)
            {
                object worksheet = _uncertaintyEditor.GetSheet(GetWorksheetName());
                string uncertainty = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, row, column + 1));
                string tolerance = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, row, column + 2));
                return new UncertaintyCalculatorLogMagnitude(frequency, uncertainty, tolerance);
            }
        }

        private partial class _TEMCellUncertaintyCalculationFieldstrength : _UncertaintyCalculationField
        {
            /// <summary>
            /// Same cells as the log-magnitude variant, but each row builds a field-strength
            /// calculator.
            /// </summary>
            public override IUncertaintyCalculator CreateCalculator(int row, int column, string frequency)
            {
                object worksheet = _uncertaintyEditor.GetSheet(GetWorksheetName());
                string uncertainty = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, row, column + 1));
                string tolerance = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, row, column + 2));
                return new UncertaintyCalculatorFieldstrength(frequency, uncertainty, tolerance);
            }
        }

        private partial class _MonopoleUncertaintyCalculation : _UncertaintyCalculationField
        {
            /// <summary>
            /// Monopole rows have a single uncertainty value at column + 1 and no tolerance.
            /// </summary>
            public override IUncertaintyCalculator CreateCalculator(int row, int column, string frequency)
            {
                object worksheet = _uncertaintyEditor.GetSheet(GetWorksheetName());
                string uncertainty = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, row, column + 1));
                return new SingleValueUncertaintyCalculator(frequency, uncertainty);
            }

            /// <summary>
            /// Replaces the parameters of the base entry with the cal kit from row 5 and its factor
            /// from row 6. Both parameters are read-only unless the column's model name is the
            /// undefined marker, so only the placeholder column lets users edit them.
            /// </summary>
            public override Parameters.DeviceUnderTest ParseFromColumn(int column)
            {
                object worksheet = _uncertaintyEditor.GetSheet(GetWorksheetName());
                Parameters.DeviceUnderTest dut = base.ParseFromColumn(column);
                bool isReadonly = dut.Name != UndefinedMarker;
                dut.Parameters = new IDeviceParameter[]
                {
                    new StringParameter(CalKitParameter, Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, 5, column))) { IsReadonly = isReadonly },
                    new DoubleParameter(CalKitFactorParameter, Convert.ToDouble(_uncertaintyEditor.GetCellValue(worksheet, 6, column))) { IsReadonly = isReadonly }
                };
                return dut;
            }
        }

        private partial class _FieldProbeUncertaintyCalculation : _UncertaintyCalculationField
        {
            /// <summary>
            /// Yields no calculator; the handler uses this descriptor to list field probe models.
            /// </summary>
            public override IUncertaintyCalculator CreateCalculator(int row, int column, string frequency)
            {
                return null;
            }

            /// <summary>
            /// Adds a probe type parameter from row 7, limited to the E and H enum names. It stays
            /// editable but rejects values outside that list.
            /// </summary>
            public override Parameters.DeviceUnderTest ParseFromColumn(int column)
            {
                Parameters.DeviceUnderTest dut = base.ParseFromColumn(column);
                object worksheet = _uncertaintyEditor.GetSheet(GetWorksheetName());
                dut.Parameters = new IDeviceParameter[]
                {
                    new StringParameter(ProbeTypeParameter, Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, 7, column)),
                        new string[] { Elvadex.Hardware.Drivers.FieldProbeSpecification.FIELDPROBETYPE.E.ToString(), Elvadex.Hardware.Drivers.FieldProbeSpecification.FIELDPROBETYPE.H.ToString() })
                    { IsReadonly = false, CanHaveCustomValue = false }
                };
                return dut;
            }
        }

        private partial class _LoopTEMUncertaintyCalculationMagneticField : _UncertaintyCalculationField
        {
            /// <summary>
            /// Magnetic-field TEM loop rows, with uncertainty at column + 1 and tolerance at column
            /// + 2. The electric-field subclass inherits this reading unchanged.
            /// </summary>
            public override IUncertaintyCalculator CreateCalculator(int row, int column, string frequency)
            {
                object worksheet = _uncertaintyEditor.GetSheet(GetWorksheetName());
                string uncertainty = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, row, column + 1));
                string tolerance = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, row, column + 2));
                return new UncertaintyCalculatorLogMagnitude(frequency, uncertainty, tolerance);
            }

            /// <summary>
            /// Row 4 names the TEM cell used with the device. It is stored as custom data, not as a
            /// parameter.
            /// </summary>
            public override Parameters.DeviceUnderTest ParseFromColumn(int column)
            {
                Parameters.DeviceUnderTest dut = base.ParseFromColumn(column);
                object worksheet = _uncertaintyEditor.GetSheet(GetWorksheetName());
                string temCell = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, 4, column));
                dut.SetCustomData(TEMCellParameter, temCell);
                return dut;
            }
        }

        private partial class _LoopTEMUncertaintyCalculationElectricField : _LoopTEMUncertaintyCalculationMagneticField
        {
        }

        private partial class _LoopHelmholtzUncertaintyCalculationMagneticField : _UncertaintyCalculationField
        {
            /// <summary>
            /// Magnetic-field Helmholtz loop rows, with the same three-column layout. The
            /// electric-field subclass inherits this unchanged.
            /// </summary>
            public override IUncertaintyCalculator CreateCalculator(int row, int column, string frequency)
            {
                object worksheet = _uncertaintyEditor.GetSheet(GetWorksheetName());
                string uncertainty = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, row, column + 1));
                string tolerance = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, row, column + 2));
                return new UncertaintyCalculatorLogMagnitude(frequency, uncertainty, tolerance);
            }

            /// <summary>
            /// Row 4 here names the Helmholtz coil, stored as custom data under its own key.
            /// </summary>
            public override Parameters.DeviceUnderTest ParseFromColumn(int column)
            {
                Parameters.DeviceUnderTest dut = base.ParseFromColumn(column);
                object worksheet = _uncertaintyEditor.GetSheet(GetWorksheetName());
                string helmholtzCoil = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, 4, column));
                dut.SetCustomData(HelmholtzCoilParameter, helmholtzCoil);
                return dut;
            }
        }

        private partial class _LoopHelmholtzUncertaintyCalculationElectricField : _LoopHelmholtzUncertaintyCalculationMagneticField
        {
        }

        /// <summary>
        /// Descriptor for the antenna sheets, each named by antenna type. It declares first column
        /// -1, first value row 0 and step 1, so every adjacent column is a model. Its frequency
        /// range comes from rows 6 and 7.
        /// </summary>
        private class clsAntennaPerformance : _UncertaintyCalculationField
        {
            /// <summary>
            /// Impedance series keyed by name. Only the biconical list passes them in, and
            /// otherwise the field is null.
            /// </summary>
            private Dictionary<string, XYDataSeries> _impedanceData;

            public clsAntennaPerformance(string worksheetName, XlsEditorGemBox excelEditor,
                Dictionary<string, XYDataSeries> impedanceData = null) : base(worksheetName, -1, 0, 1, excelEditor)
            {
                _startFrequencyRow = 6;
                _endFrequencyRow = 7;
                _impedanceData = impedanceData;
            }

            /// <summary>
            /// Replaces the base parameters with a serial number from row 3 that may be null.
            /// Biconical sheets also get an impedance choice from row 9, limited to the marker plus
            /// the impedance series names. With no impedance data the only choice is the marker.
            /// </summary>
            public override Parameters.DeviceUnderTest ParseFromColumn(int column)
            {
                object worksheet = _uncertaintyEditor.GetSheet(GetWorksheetName());
                Parameters.DeviceUnderTest deviceModel = base.ParseFromColumn(column);
                List<IDeviceParameter> parameters = new List<IDeviceParameter>();
                StringParameter para = new StringParameter(SerialNumberParameter, Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, 3, column)));
                para.IsNullValueAllowed = true;
                parameters.Add(para);
                if (GetWorksheetName() == "Biconical")
                {
                    string impedanceValueExcel = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, 9, column));
                    List<string> values = new List<string>() { UncertaintyDefinitionHandler.UndefinedMarker };
                    if (_impedanceData != null) { values.AddRange(_impedanceData.Keys); }
                    StringParameter impedance = new StringParameter(ImpedanceParameter, impedanceValueExcel, values.ToArray());
                    impedance.CanHaveCustomValue = false;
                    parameters.Add(impedance);
                }
                deviceModel.Parameters = parameters.ToArray();
                return deviceModel;
            }

            /// <summary>
            /// Ignores row and frequency. It reads the label column (index 0) and the model's
            /// column (index column - 1) in full. Wherever a label U_AF, U_VSWR or U_Bal appears at
            /// index s, the x-values are parsed from the label column starting at s + 1, and the
            /// model's values are taken from the same positions. For example, U_AF at index 10
            /// pairs label-column entry 11 with model-column entry 11.
            /// </summary>
            public override IUncertaintyCalculator CreateCalculator(int row, int column, string frequency)
            {
                List<string> headerRows = _uncertaintyEditor.GetColumnRows(0, GetWorksheetName(), 0, 4);
                List<string> worksheetRows = _uncertaintyEditor.GetColumnRows(column - 1, GetWorksheetName(), 0, 4);
                int s = 0;
                List<XYDataSeries> uncertaintySeriesList = new List<XYDataSeries>();
                List<double> frequencies = null, uncertaintyBalun = null, uncertaintyVSWR = null;
                foreach (string headerValue in headerRows)
                {
                    switch (headerValue)
                    {
                        case "U_AF":
                            frequencies = XlsEditorGemBox.ParseValuesFromRows(headerRows, s + 1);
                            // A null series returned by ParseUncertaintySeries is still added,
                            // which is why the getters on AntennaUncertaintyCalculator skip null
                            // entries.
                            uncertaintySeriesList.Add(UncertaintyDefinitionHandler.ParseUncertaintySeries(
                                "U_AF", frequencies, worksheetRows, s + 1));
                            break;
                        case "U_VSWR":
                            uncertaintyVSWR = XlsEditorGemBox.ParseValuesFromRows(headerRows, s + 1);
                            uncertaintySeriesList.Add(UncertaintyDefinitionHandler.ParseUncertaintySeries(
                                "U_VSWR", uncertaintyVSWR, worksheetRows, s + 1));
                            break;
                        case "U_Bal":
                            uncertaintyBalun = XlsEditorGemBox.ParseValuesFromRows(headerRows, s + 1);
                            uncertaintySeriesList.Add(UncertaintyDefinitionHandler.ParseUncertaintySeries(
                                "U_Bal", uncertaintyBalun, worksheetRows, s + 1));
                            break;
                    }
                    s++;
                }
                return new AntennaUncertaintyCalculator(GetWorksheetName(), uncertaintySeriesList);
            }
        }

        /// <summary>
        /// Holds the named uncertainty series for one antenna. Callers read them through the series
        /// getters, because the per-value lookup throws.
        /// </summary>
        public class AntennaUncertaintyCalculator : IUncertaintyCalculator
        {
            public readonly string AntennaModel;
            private List<XYDataSeries> _uncertaintySeries;
            private readonly string _unit;

            public AntennaUncertaintyCalculator(string antennaModel, List<XYDataSeries> uncertaintySeriesList)
            {
                this.AntennaModel = antennaModel;
                _uncertaintySeries = uncertaintySeriesList;
            }

            public string Unit
            {
                get { return _unit; }
            }

            /// <summary>
            /// Point lookup is not supported for antennas, so any caller that uses the generic
            /// IUncertaintyCalculator interface gets NotSupportedException.
            /// </summary>
            public double GetUncertainty(decimal frequency, decimal value)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Returns the first non-null series named "U_AF", or null when the sheet had no such
            /// label or its values failed the index check.
            /// </summary>
            public XYDataSeries GetAFSeries()
            {
                foreach (XYDataSeries series in _uncertaintySeries)
                {
                    if (series != null && series.Name == "U_AF")
                    {
                        return series;
                    }
                }
                return null;
            }

            /// <summary>
            /// Same search for the balun series "U_Bal".
            /// </summary>
            public XYDataSeries GetBalunSeries()
            {
                foreach (XYDataSeries series in _uncertaintySeries)
                {
                    if (series != null && series.Name == "U_Bal")
                    {
                        return series;
                    }
                }
                return null;
            }

            /// <summary>
            /// Same search for the VSWR series "U_VSWR".
            /// </summary>
            public XYDataSeries GetVSWRSeries()
            {
                foreach (XYDataSeries series in _uncertaintySeries)
                {
                    if (series != null && series.Name == "U_VSWR")
                    {
                        return series;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Describes the layout of one worksheet for the shared readers. It holds the sheet name,
        /// the first model column, the first value row, the distance between model columns, and the
        /// rows holding each model's frequency range. Subclasses decide what one value row or one
        /// model column turns into.
        /// </summary>
        private abstract class _UncertaintyCalculationField
        {
            protected readonly string _worksheetName;
            protected readonly int _columnStep;
            protected readonly XlsEditorGemBox _uncertaintyEditor;
            protected int _firstColumn;
            protected int _firstValueRow;
            /// <summary>
            /// These default to 0 unless a subclass sets them, as clsAntennaPerformance does with
            /// rows 6 and 7.
            /// </summary>
            protected int _startFrequencyRow;
            protected int _endFrequencyRow;

            /// <summary>
            /// Receives the row and the model column of one frequency cell, plus that cell's text;
            /// the shared readers call it once per non-empty frequency row.
            /// </summary>
            public abstract IUncertaintyCalculator CreateCalculator(int row, int column, string frequency);

            protected _UncertaintyCalculationField(string worksheetName, int firstColumn, int firstValueRow, int columnStep,
                XlsEditorGemBox uncertaintyEditor)
            {
                _worksheetName = worksheetName;
                _firstColumn = firstColumn;
                _firstValueRow = firstValueRow;
                _columnStep = columnStep;
                _uncertaintyEditor = uncertaintyEditor;
            }

            public string GetWorksheetName()
            {
                return _worksheetName;
            }

            public int GetFirstColumn()
            {
                return _firstColumn;
            }

            public int GetFirstValueRow()
            {
                return _firstValueRow;
            }

            public int GetColumnStep()
            {
                return _columnStep;
            }

            /// <summary>
            /// Builds the base device entry from fixed rows: name from the model row, serial number
            /// from the serial row, and a frequency range parsed by FrequencyMagnitude from the two
            /// frequency rows. Overrides extend it by replacing Parameters or adding custom data.
            /// </summary>
            public virtual Parameters.DeviceUnderTest ParseFromColumn(int column)
            {
                object worksheet = _uncertaintyEditor.GetSheet(GetWorksheetName());
                string startFrequency = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, _startFrequencyRow, column));
                string endFrequency = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, _endFrequencyRow, column));
                Parameters.DeviceUnderTest dut = new Parameters.DeviceUnderTest();
                dut.Name = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, ModelNumberRow, column));
                dut.SerialNumber = Convert.ToString(_uncertaintyEditor.GetCellValue(worksheet, SerialNumberRow, column));
                dut.FrequencyRange = new Parameters.FrequencyRange(new Elvadex.Common.Data.FrequencyMagnitude(startFrequency), new Elvadex.Common.Data.FrequencyMagnitude(endFrequency));
                return dut;
            }
        }
    }
}
