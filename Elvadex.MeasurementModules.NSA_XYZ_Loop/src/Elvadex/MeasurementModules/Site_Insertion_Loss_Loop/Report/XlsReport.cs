/*
 * Builds an Excel report for a site insertion loss loop measurement by loading an embedded xlsx
 * template into Editor, filling its sheets and saving it to a path. WriteToFile writes the
 * measurement info, per-position traces, factor data, limits, settings and instruments. It deletes
 * template sheets that do not fit the selected CISPR 16-1-4 setup (NSIL, NSIL Annex M or RSM) or
 * whose factor is empty. Data comes from the inherited state of XlsReportAdapter
 * (_measurementData, _frequencySegments, _frequencyUnit, _devicesCombination) and from the
 * module's MeasurementSettings. Editor must be loaded before any sheet is touched and is saved and
 * closed last.
 */
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Setup;
using Elvadex.MeasurementModules.Report;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Elvadex.MeasurementModules.Site_Insertion_Loss_Loop.Report
{
    public class XlsReport : XlsReportAdapter
    {
        /// <summary>
        /// Read once from the module's measurement logic in the constructor; every factor, limit
        /// and settings write below reads through it.
        /// </summary>
        private readonly MeasurementSettings _settings;

        public XlsReport(NSA_XYZ_Loop.Site_Insertion_Loss_Loop module) : base(module)
        {
            _settings = module.MeasurementLogic.MeasurementSettings;
        }

        public void WriteToFile(string filePath)
        {
            // The resource name is built from this class's namespace, so moving the class to
            // another namespace, or renaming the embedded template, makes the lookup find nothing.
            string templateName = GetType().Namespace + ".reporttemplate.xlsx";
            Stream template = Assembly.GetExecutingAssembly().GetManifestResourceStream(templateName);
            Editor.Load(template, ExcelFiletype.Xlsx);

            var module = (NSA_XYZ_Loop.Site_Insertion_Loss_Loop)MeasurementModule;
            // First free row on the Measurement Settings sheet; each XlsReportUtils.Write below
            // returns the next row to use.
            int row = 2;

            XlsReportUtils.Write(MeasurementModule.MeasurementInfo, GetSheet("Measurement Info"), 1, 1, Editor);

            WriteVdirectDataToPosColumns(_measurementData);

            // Null-propagating selector, so a position with no active trace yields a null series.
            XYDataSeries GetDataSeries(MeasurementPositionData<XYDataSeries> positionData) => positionData?.ActiveTrace?.DataSeries;
            WriteResultsDataToColumns(GetSheet("V site"), _measurementData, GetDataSeries);

            // The NSIL and Annex M setups fill the AN sheets and drop the SA sheets, RSM does the
            // reverse; any other setup leaves all four template sheets untouched.
            if (module.MeasurementSetups.Selected is CISPR_16_1_4_NSIL_Setup || module.MeasurementSetups.Selected is CISPR_16_1_4_NSIL_AnnexM_Setup)
            {
                Editor.DeleteSheet(GetSheet("SA Measured"));
                Editor.DeleteSheet(GetSheet("SA Reference"));

                Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> getXyDataSeries = o => o?.ActiveTrace?.ResultsData1;
                WriteResultsDataToColumns(GetSheet("AN Measured"), _measurementData, getXyDataSeries);

                // Only the first entry of the factor array is checked; an empty one means there is
                // nothing theoretical to show, so the sheet is removed.
                if (_settings.NSAFactor[0].IsEmpty())
                {
                    Editor.DeleteSheet(GetSheet("AN Theoretical"));
                }
                else
                {
                    // Factor data is looked up per position name from the whole NSAFactor array.
                    Func<string, FrequencyLogMagnitudeSeries> getNsa = o => Theoretical_NSIL.GetFactorDataForPosition(o, _settings.NSAFactor);
                    WritePositionsFactorData(GetSheet("AN Theoretical"), null, _measurementData, getNsa, 1, Editor);
                }
            }
            else if (module.MeasurementSetups.Selected is CISPR_16_1_4_RSM_Setup)
            {
                Editor.DeleteSheet(GetSheet("AN Measured"));
                Editor.DeleteSheet(GetSheet("AN Theoretical"));

                Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> getXyDataSeries = o => o?.ActiveTrace?.ResultsData1;
                WriteResultsDataToColumns(GetSheet("SA Measured"), _measurementData, getXyDataSeries);

                if (_settings.SiteReferenceFactor[0].IsEmpty())
                {
                    Editor.DeleteSheet(GetSheet("SA Reference"));
                }
                else
                {
                    Func<string, FrequencyLogMagnitudeSeries> getSitRef = o => Theoretical_NSIL.GetFactorDataForPosition(o, _settings.SiteReferenceFactor);
                    WritePositionsFactorData(GetSheet("SA Reference"), null, _measurementData, getSitRef, 1, Editor);
                }
            }

            // Antenna factor sheets depend on the setup: NSIL uses separate transmit and receive
            // factors, Annex M a dual antenna factor, RSM none of them.
            if (module.MeasurementSetups.Selected is CISPR_16_1_4_NSIL_Setup)
            {
                Editor.DeleteSheet(GetSheet("DAF"));

                if (_settings.TransmitAntennaFactor[0].IsEmpty())
                {
                    Editor.DeleteSheet(GetSheet("AF Tx"));
                }
                else
                {
                    WriteFactorDataToPositionColumns(GetSheet("AF Tx"), null, _settings.TransmitAntennaFactor[0], _measurementData, Editor);
                }

                if (_settings.ReceiveAntennaFactor[0].IsEmpty())
                {
                    Editor.DeleteSheet(GetSheet("AF Rx"));
                }
                else
                {
                    WriteFactorDataToPositionColumns(GetSheet("AF Rx"), null, _settings.ReceiveAntennaFactor[0], _measurementData, Editor);
                }
            }
            else if (module.MeasurementSetups.Selected is CISPR_16_1_4_NSIL_AnnexM_Setup)
            {
                Editor.DeleteSheet(GetSheet("AF Tx"));
                Editor.DeleteSheet(GetSheet("AF Rx"));

                if (_settings.DualAntennaFactor[0].IsEmpty())
                {
                    Editor.DeleteSheet(GetSheet("DAF"));
                }
                else
                {
                    WriteFactorDataToPositionColumns(GetSheet("DAF"), null, _settings.DualAntennaFactor[0], _measurementData, Editor);
                }
            }
            else if (module.MeasurementSetups.Selected is CISPR_16_1_4_RSM_Setup)
            {
                Editor.DeleteSheet(GetSheet("AF Tx"));
                Editor.DeleteSheet(GetSheet("AF Rx"));
                Editor.DeleteSheet(GetSheet("DAF"));
            }

            // The deviation sheet reads ResultData, while the measured sheets above read
            // ResultsData1.
            Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> getDeviation = o => o?.ActiveTrace?.ResultData;
            WriteResultsDataToColumns(GetSheet("Deviation"), _measurementData, getDeviation);

            WriteLimits(GetSheet("Limits"));

            // Written from row 2 against the frequencies of the measurement segments in the
            // report's frequency unit.
            XlsReportUtils.Write(_settings.ProtectiveAttenuatorFactor, true, GetSheet("Protective Attenuator"), 2, 1, Editor, _frequencySegments.GetFrequencies(_frequencyUnit, null));

            row = XlsReportUtils.Write(_settings.FrequencyRange, GetSheet("Measurement Settings"), row, 1, Editor);
            row = XlsReportUtils.Write(_settings.Distance, GetSheet("Measurement Settings"), row, 1, Editor);
            row = XlsReportUtils.Write(_settings.Diameter, GetSheet("Measurement Settings"), row, 1, Editor);
            row = XlsReportUtils.Write(_settings.AntennaHeightSettings.RxHeight, GetSheet("Measurement Settings"), row, 1, Editor);
            row = XlsReportUtils.Write(_settings.AntennaHeightSettings.TxHeight, GetSheet("Measurement Settings"), row, 1, Editor);

            var settingsSheet = GetSheet("Measurement Settings");
            // Passing row + 1 leaves one blank row between the antenna heights and the segment
            // block.
            row = XlsReportUtils.Write(_frequencySegments, settingsSheet, row + 1, 1, Editor);

            // Parallel lists: a title and its factor are always added together, so index i in both
            // refers to the same factor.
            List<FactorData> files = new List<FactorData>();
            List<string> titles = new List<string>();

            if (module.MeasurementSetups.Selected is CISPR_16_1_4_NSIL_Setup)
            {
                if (!_settings.TransmitAntennaFactor[0].IsEmpty())
                {
                    titles.Add("Transmit Antenna Factor");
                    files.Add(_settings.TransmitAntennaFactor[0]);
                }

                if (!_settings.ReceiveAntennaFactor[0].IsEmpty())
                {
                    titles.Add("Receive Antenna Factor");
                    files.Add(_settings.ReceiveAntennaFactor[0]);
                }

                if (!_settings.NSAFactor[0].IsEmpty())
                {
                    titles.Add("NSA Factor");
                    files.Add(_settings.NSAFactor[0]);
                }
            }
            else if (module.MeasurementSetups.Selected is CISPR_16_1_4_NSIL_AnnexM_Setup)
            {
                if (!_settings.DualAntennaFactor[0].IsEmpty())
                {
                    titles.Add("Dual Antenna Factor");
                    files.Add(_settings.DualAntennaFactor[0]);
                }

                if (!_settings.NSAFactor[0].IsEmpty())
                {
                    titles.Add("NSA Factor");
                    files.Add(_settings.NSAFactor[0]);
                }
            }
            else if (module.MeasurementSetups.Selected is CISPR_16_1_4_RSM_Setup)
            {
                if (!_settings.SiteReferenceFactor[0].IsEmpty())
                {
                    titles.Add("Site Reference Factor");
                    files.Add(_settings.SiteReferenceFactor[0]);
                }
            }

            // Each factor takes two rows, its title and then its file. Example: an NSIL setup with
            // all three factors set, starting at row 20, fills rows 20 to 25 and leaves row at 26.
            for (int i = 0; i < files.Count; i++)
            {
                XlsUtils.Write(titles[i], "", settingsSheet, row++, 1, Editor);
                XlsUtils.Write("File: ", files[i].File, settingsSheet, row++, 1, Editor);
            }

            // Again row + 1 keeps a blank row before this block.
            XlsReportUtils.Write(_settings.FrequencySegments, settingsSheet, row + 1, 1, Editor);

            XlsReportUtils.Write(_devicesCombination, GetSheet("Instruments"), 2, 1, Editor);

            // Must stay last, since it writes the workbook to filePath and closes the editor.
            Editor.SaveAndQuit(filePath);
        }

        /// <summary>
        /// Fills the Limits sheet with the first limit's Min and Max lines; if that limit is empty,
        /// the sheet is left as the template has it.
        /// </summary>
        private void WriteLimits(object sheet)
        {
            FactorData limit = _settings.Limits[0];

            if (limit.IsEmpty())
            {
                return;
            }

            FrequencyLogMagnitudeSeries minLine = (FrequencyLogMagnitudeSeries)XlsReportUtils.ConvertToGlobalFrequencyUnit((FrequencyLogMagnitudeSeries)limit.GetSeries("Min"));
            FrequencyLogMagnitudeSeries maxLine = (FrequencyLogMagnitudeSeries)XlsReportUtils.ConvertToGlobalFrequencyUnit((FrequencyLogMagnitudeSeries)limit.GetSeries("Max"));

            // Both series are required; a missing one stops the whole report with an
            // ArgumentException.
            if (minLine == null || maxLine == null)
            {
                throw new ArgumentException("Min or Max series doesn't exist in the limit.");
            }

            // The loop writes at most once: at the first non-reference position, and only while
            // the reference position has an active trace. With no such position, or no reference
            // trace, the sheet stays unwritten.
            bool written = false;
            foreach (var positionData in _measurementData.PositionsData)
            {
                if (positionData.IsReference)
                {
                    continue;
                }

                if (_measurementData.ReferencePosition.ActiveTrace == null)
                {
                    continue;
                }

                if (written)
                {
                    continue;
                }

                // Column 1 gets the Min line's frequencies from row 1; columns 2 and 3 get the Y
                // number format used for the values.
                XlsUtils.WriteXData(minLine, true, sheet, 1, 1, Editor, null);
                Editor.SetColumnNumberFormat(sheet, 2, XlsUtils.YValueNumberFormatExcel);
                Editor.SetColumnNumberFormat(sheet, 3, XlsUtils.YValueNumberFormatExcel);

                // Both lines are sampled at the Min line's frequencies, so the columns stay
                // aligned even if Max has other points. Example: Min at 30 and 1000 MHz, Max at
                // 30, 200 and 1000 MHz gives two rows, with Max read at 30 and 1000.
                for (int i = 0; i < minLine.Count; i++)
                {
                    decimal f = minLine.GetX(i);

                    Editor.SetCellValue(sheet, i + 2, 2, minLine.GetYInterpolated(f));
                    Editor.SetCellValue(sheet, i + 2, 3, maxLine.GetYInterpolated(f));
                }

                written = true;
            }
        }

        /// <summary>
        /// Writes a non-empty factor from row 2, column 1, with no frequency list passed; an empty
        /// factor removes its sheet instead.
        /// </summary>
        private void WriteFactorData(object sheet, FactorData factor)
        {
            if (!factor.IsEmpty())
            {
                XlsReportUtils.Write(factor, true, sheet, 2, 1, Editor, (List<decimal>)null);
            }
            else
            {
                Editor.DeleteSheet(sheet);
            }
        }
    }
}
