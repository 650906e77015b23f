/*
 * Supplies the sheet-layout constants and constructors for the uncertainty calculation classes
 * nested in UncertaintyDefinitionHandler. Each constructor passes its worksheet name,
 * FirstDataColumn, the first value row, the column step and the spreadsheet editor to its base.
 * The vswr, Monopole and FieldProbe classes and both magnetic loop classes also point the base at
 * the start and stop frequency rows. The cable loss and TEM cell constructors set no frequency
 * rows, and the electric loop classes supply only their own sheet names.
 */
using Elvadex.Common.IO;

namespace Elvadex.MeasurementLogic.Data
{
    /// <summary>
    /// Where each device kind lives in Uncertaintydefinition.xlsx. On these sheets (rows and columns
    /// from 1) the models stand side by side from column 2, three columns each: row 2 model, row 3
    /// serial number, row 4 TEM cell or Helmholtz coil, rows 5 and 6 cal kit and its factor, row 7
    /// probe type, rows 8 and 9 start and stop frequency, and from row 11 down one row per frequency
    /// range: frequency range, uncertainty, tolerance (the amplitude range it applies to).
    /// </summary>
    public partial class UncertaintyDefinitionHandler
    {
        /// <summary>
        /// Rows count from 1, as IXlsEditor counts them; value rows run downward from here, one per
        /// frequency range.
        /// </summary>
        private static readonly int FirstValueRow = 11;
        /// <summary>
        /// Distance between models. With the first model at column 2, as the layout above puts it,
        /// models start at columns 2, 5, 8 and so on.
        /// </summary>
        private static readonly int ColumnStep = 3;
        /// <summary>
        /// Rows holding each model's start and stop frequency. Only the constructors that copy them
        /// into _startFrequencyRow and _endFrequencyRow make use of them.
        /// </summary>
        private static readonly int StartFrequencyRow = 8;
        private static readonly int EndFrequencyRow = 9;

        private partial class _CableLossUncertaintyCalculationField
        {
            public _CableLossUncertaintyCalculationField(XlsEditorGemBox excelEditor)
                : base("Cable Loss", FirstDataColumn, FirstValueRow, ColumnStep, excelEditor)
            {
            }
        }

        private partial class _CableLossCurrentProbeUncertaintyCalculationField
        {
            public _CableLossCurrentProbeUncertaintyCalculationField(XlsEditorGemBox excelEditor)
                : base("Cable Loss Current Probe", FirstDataColumn, FirstValueRow, ColumnStep, excelEditor)
            {
            }
        }

        private partial class _CableLossBCIProbeUncertaintyCalculationField
        {
            public _CableLossBCIProbeUncertaintyCalculationField(XlsEditorGemBox excelEditor)
                : base("Cable Loss BCI Probe", FirstDataColumn, FirstValueRow, ColumnStep, excelEditor)
            {
            }
        }

        private partial class _vswrUncertaintyCalculation
        {
            /// <summary>
            /// Takes the sheet name from the caller, so one class can serve several sheets with the
            /// same layout.
            /// </summary>
            public _vswrUncertaintyCalculation(string worksheetName, XlsEditorGemBox excelEditor)
                : base(worksheetName, FirstDataColumn, FirstValueRow, ColumnStep, excelEditor)
            {
                // These are set after the base constructor has run, so they replace any values the
                // base set.
                _startFrequencyRow = StartFrequencyRow;
                _endFrequencyRow = EndFrequencyRow;
            }
        }

        private partial class _TEMCellUncertaintyCalculationLogMagnitude
        {
            public _TEMCellUncertaintyCalculationLogMagnitude(XlsEditorGemBox excelEditor)
                : base("TEMCell LogMagnitude", FirstDataColumn, FirstValueRow, ColumnStep, excelEditor)
            {
            }
        }

        private partial class _TEMCellUncertaintyCalculationFieldstrength
        {
            public _TEMCellUncertaintyCalculationFieldstrength(XlsEditorGemBox excelEditor)
                : base("TEMCell Fieldstrength", FirstDataColumn, FirstValueRow, ColumnStep, excelEditor)
            {
            }
        }

        private partial class _MonopoleUncertaintyCalculation
        {
            public _MonopoleUncertaintyCalculation(XlsEditorGemBox excelEditor)
                : base("Monopole", FirstDataColumn, FirstValueRow, ColumnStep, excelEditor)
            {
                _startFrequencyRow = StartFrequencyRow;
                _endFrequencyRow = EndFrequencyRow;
            }
        }

        private partial class _FieldProbeUncertaintyCalculation
        {
            public _FieldProbeUncertaintyCalculation(XlsEditorGemBox excelEditor)
                : base("FieldProbe", FirstDataColumn, FirstValueRow, ColumnStep, excelEditor)
            {
                _startFrequencyRow = StartFrequencyRow;
                _endFrequencyRow = EndFrequencyRow;
            }
        }

        private partial class _LoopTEMUncertaintyCalculationMagneticField
        {
            public _LoopTEMUncertaintyCalculationMagneticField(XlsEditorGemBox excelEditor) : this("LoopTEM AFH", excelEditor)
            {
            }

            /// <summary>
            /// Protected so that a subclass can reuse this layout and these frequency rows under
            /// another sheet name. The public constructor uses "LoopTEM AFH".
            /// </summary>
            protected _LoopTEMUncertaintyCalculationMagneticField(string worksheetName, XlsEditorGemBox excelEditor)
                : base(worksheetName, FirstDataColumn, FirstValueRow, ColumnStep, excelEditor)
            {
                _startFrequencyRow = StartFrequencyRow;
                _endFrequencyRow = EndFrequencyRow;
            }
        }

        private partial class _LoopTEMUncertaintyCalculationElectricField
        {
            /// <summary>
            /// Passes its own sheet name to a base constructor that takes a name and an editor, so
            /// the layout and frequency rows come from that base, not from here.
            /// </summary>
            public _LoopTEMUncertaintyCalculationElectricField(XlsEditorGemBox excelEditor) : base("LoopTEM AFE", excelEditor)
            {
            }
        }

        private partial class _LoopHelmholtzUncertaintyCalculationMagneticField
        {
            /// <summary>
            /// Same pattern as the LoopTEM magnetic class, on the "LoopHelmholtz AFH" sheet.
            /// </summary>
            public _LoopHelmholtzUncertaintyCalculationMagneticField(XlsEditorGemBox excelEditor) : this("LoopHelmholtz AFH", excelEditor)
            {
            }

            protected _LoopHelmholtzUncertaintyCalculationMagneticField(string worksheetName, XlsEditorGemBox excelEditor)
                : base(worksheetName, FirstDataColumn, FirstValueRow, ColumnStep, excelEditor)
            {
                _startFrequencyRow = StartFrequencyRow;
                _endFrequencyRow = EndFrequencyRow;
            }
        }

        private partial class _LoopHelmholtzUncertaintyCalculationElectricField
        {
            /// <summary>
            /// Like the LoopTEM electric class, it supplies only its sheet name.
            /// </summary>
            public _LoopHelmholtzUncertaintyCalculationElectricField(XlsEditorGemBox excelEditor) : base("LoopHelmholtz AFE", excelEditor)
            {
            }
        }
    }
}
