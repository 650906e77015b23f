/*
 * Builds this module's Excel report from an xlsx template embedded in the assembly, fills its
 * sheets from the measurement data and the module's settings, and saves it to a path. The type of
 * the selected measurement setup decides which antenna-factor and attenuation sheets are filled
 * and which are deleted. The inherited Editor holds the loaded workbook for every step, so Load
 * must run first and SaveAndQuit last. WriteLimits turns the theoretical series and the limit's
 * Min and Max curves into per-prefix lower and upper bands.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic.Settings;
using Elvadex.MeasurementModules.NSA_FAR.Measurement_Setup;
using Elvadex.MeasurementModules.Report;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Elvadex.MeasurementModules.NSA_FAR.Report
{
    public class XlsReport : XlsReportAdapter
    {
        /// <summary>
        /// Captured once in the constructor, so the report uses the settings object the module's
        /// measurement logic held at construction time.
        /// </summary>
        private readonly MeasurementSettings _settings;

        public XlsReport(NSA_FARImpl module) : base(module)
        {
            _settings = module.MeasurementLogic.MeasurementSettings;
        }

        public void WriteToFile(string filePath)
        {
            // The resource name is built from this type's namespace, so moving the class to
            // another namespace changes the name that GetManifestResourceStream looks up.
            string resource = GetType().Namespace + ".reporttemplate.xlsx";
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);
            Editor.Load(stream, ExcelFiletype.Xlsx);

            XlsReportUtils.Write(MeasurementModule.MeasurementInfo, GetSheet("Measurement Info"), 1, 1, Editor);
            WriteVdirectDataToPosColumns(_measurementData);
            // The null-conditional selector gives a null series for a position without an active
            // trace instead of throwing.
            WriteResultsDataToColumns(GetSheet("V site"), _measurementData, positionData => positionData?.ActiveTrace?.DataSeries);

            NSA_FARImpl module = (NSA_FARImpl)MeasurementModule;
            FactorData otherFactor = null;
            string otherFactorTitle = null;
            // A dual-antenna or site-reference setup fills "Other AF" only when its first factor
            // entry is non-empty, and then drops both "AF Tx" and "AF Rx".
            if (module.MeasurementSetups.Selected is DualAntennaFactorSetup && !_settings.DualAntennaFactor[0].IsEmpty())
            {
                otherFactor = _settings.DualAntennaFactor[0];
                otherFactorTitle = EnumExtensions.ToText(FactorDataType.DAF_FREESPACE);
                Editor.DeleteSheet(GetSheet("AF Tx"));
                Editor.DeleteSheet(GetSheet("AF Rx"));
            }
            else if (module.MeasurementSetups.Selected is SiteReferenceMethodSetup && !_settings.SiteReferenceFactor[0].IsEmpty())
            {
                // Only the series whose name starts with "APR" is kept: the copy gets a
                // one-element collection holding that series, with default index 0, so the "Other
                // AF" sheet shows just that reference curve.
                otherFactor = Elvadex.MeasurementLogic.Data.Utils.GetFactorData(_settings.SiteReferenceFactor);
                FrequencyLogMagnitudeSeries referenceSeries = (FrequencyLogMagnitudeSeries)otherFactor.GetSeriesStartingWith("APR");
                otherFactor = ObjectExtensions.Copy(otherFactor, false);
                otherFactor.DataSeriesCollection = new List<FrequencyLogMagnitudeSeries>() { referenceSeries };
                otherFactor.DefaultSeriesIndex = 0;
                otherFactorTitle = EnumExtensions.ToText(FactorDataType.APR_FREESPACE);
                Editor.DeleteSheet(GetSheet("AF Tx"));
                Editor.DeleteSheet(GetSheet("AF Rx"));
            }
            else if (module.MeasurementSetups.Selected is CISPR_16_1_4Setup)
            {
                // For the CISPR setup, each of "AF Tx" and "AF Rx" is written only if its factor
                // has data; otherFactor stays null, so "Other AF" is deleted below.
                if (_settings.TransmitAntennaFactor[0].IsEmpty())
                    Editor.DeleteSheet(GetSheet("AF Tx"));
                else
                    WriteFactorDataToPositionColumns(GetSheet("AF Tx"), null, _settings.TransmitAntennaFactor[0], _measurementData, Editor);

                if (_settings.ReceiveAntennaFactor[0].IsEmpty())
                    Editor.DeleteSheet(GetSheet("AF Rx"));
                else
                    WriteFactorDataToPositionColumns(GetSheet("AF Rx"), null, _settings.ReceiveAntennaFactor[0], _measurementData, Editor);
            }

            if (otherFactor == null)
                Editor.DeleteSheet(GetSheet("Other AF"));
            else
                WriteFactorDataToPositionColumns(GetSheet("Other AF"), otherFactorTitle, otherFactor, _measurementData, Editor);

            Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> measuredSelector = positionData => positionData?.ActiveTrace?.ResultData;
            // The theoretical selector is reused by WriteLimits, so the limit bands are built from
            // ResultData2.
            Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> theoreticalSelector = positionData => positionData?.ActiveTrace?.ResultData2;
            // The site-reference setup writes no attenuation sheets, so both are removed from the
            // template.
            if (module.MeasurementSetups.Selected is SiteReferenceMethodSetup)
            {
                Editor.DeleteSheet(GetSheet("AN Measured"));
                Editor.DeleteSheet(GetSheet("AN Theoretical"));
            }
            else
            {
                WriteResultsDataToColumns(GetSheet("AN Measured"), _measurementData, measuredSelector);
                WriteResultsDataToColumns(GetSheet("AN Theoretical"), _measurementData, theoreticalSelector);
            }

            WriteResultsDataToColumns(GetSheet("Deviation"), _measurementData, positionData => positionData?.ActiveTrace?.ResultsData1);
            WriteLimits(GetSheet("Limits"), theoreticalSelector);

            XlsReportUtils.Write(_settings.ProtectiveAttenuatorFactor, true, GetSheet("Protective Attenuator"), 2, 1, Editor, _frequencySegments.GetFrequencies(_frequencyUnit, (FrequencyRange)null));

            MeasurementSettings settings = (MeasurementSettings)_settings;
            // Each Write returns the row where the next block starts, and that row is passed on,
            // so blocks stack one under another from row 2.
            int row = XlsReportUtils.Write(settings.FrequencyRange, GetSheet("Measurement Settings"), 2, 1, Editor);
            row = XlsReportUtils.Write(settings.Distance, GetSheet("Measurement Settings"), row, 1, Editor);
            row = XlsReportUtils.Write(settings.Diameter, GetSheet("Measurement Settings"), row, 1, Editor);
            // Leaves one blank row, writes the height header, then moves one row down before the
            // three height blocks.
            row++;
            Editor.SetCellValue(GetSheet("Measurement Settings"), row++, 1, "Transmit Antenna Height");
            row = XlsReportUtils.Write(settings.TransmitAntennaHeightSettings.Top, GetSheet("Measurement Settings"), row, 1, Editor);
            row = XlsReportUtils.Write(settings.TransmitAntennaHeightSettings.Middle, GetSheet("Measurement Settings"), row, 1, Editor);
            row = XlsReportUtils.Write(settings.TransmitAntennaHeightSettings.Bottom, GetSheet("Measurement Settings"), row, 1, Editor);
            // The prefix ++row leaves one blank row before each frequency-segment block.
            row = XlsReportUtils.Write(_frequencySegments, GetSheet("Measurement Settings"), ++row, 1, Editor);
            XlsReportUtils.Write(settings.FrequencySegments, GetSheet("Measurement Settings"), ++row, 1, Editor);

            XlsReportUtils.Write(_devicesCombination, GetSheet("Instruments"), 2, 1, Editor);

            Editor.SaveAndQuit(filePath);
        }

        /// <summary>
        /// Fills columns 1 to 3 with frequency, Min and Max from the first usable position, then
        /// for each distinct two-character position-ID prefix fills the header columns
        /// "&lt;prefix&gt;_th", "&lt;prefix&gt;_lp" and "&lt;prefix&gt;_ln". Example: theoretical
        /// 12.0 at a frequency where Min is -4 and Max is 4 gives 12.0, 8.0 and 16.0.
        /// </summary>
        private void WriteLimits(object sheet, Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> resultSelector)
        {
            FactorData limit = _settings.Limits[0];
            // Only the first limit entry is used; if it is empty, the sheet is left as the
            // template has it.
            if (limit.IsEmpty())
                return;

            XYDataSeries minimum = XlsReportUtils.ConvertToGlobalFrequencyUnit(limit.GetSeries("Min"));
            XYDataSeries maximum = XlsReportUtils.ConvertToGlobalFrequencyUnit(limit.GetSeries("Max"));
            if (minimum == null || maximum == null)
                throw new ArgumentException("Min or Max series doesn't exist in the limit.");

            bool limitsWritten = false;
            List<string> list = new List<string>();
            foreach (MeasurementPositionData<XYDataSeries> positionData in _measurementData.PositionsData)
            {
                // Reference positions are skipped, and every position is skipped when the
                // reference has no active trace, leaving the sheet unwritten.
                if (positionData.IsReference || _measurementData.ReferencePosition.ActiveTrace == null)
                    continue;

                XYDataSeries series = XlsReportUtils.ConvertToGlobalFrequencyUnit(resultSelector(positionData));
                if (series == null)
                    continue;

                // The frequency axis comes from the first non-null series. Later positions write
                // by point index into the same rows (i + 2, below the header), so their values
                // line up with this axis only if they share its frequencies.
                if (!limitsWritten)
                {
                    XlsUtils.WriteXData(series, true, sheet, 1, 1, Editor, null);
                    Editor.SetColumnNumberFormat(sheet, 2, XlsUtils.YValueNumberFormatExcel);
                    Editor.SetColumnNumberFormat(sheet, 3, XlsUtils.YValueNumberFormatExcel);
                    for (int i = 0; i < series.Count; i++)
                    {
                        decimal frequency = series.GetX(i);
                        Editor.SetCellValue(sheet, i + 2, 2, minimum.GetYInterpolated(frequency));
                        Editor.SetCellValue(sheet, i + 2, 3, maximum.GetYInterpolated(frequency));
                    }
                    limitsWritten = true;
                }

                // Substring(0, 2) throws for an ID shorter than two characters. Only the first
                // position with a given prefix is written; later ones are skipped.
                string prefix = positionData.Id.Substring(0, 2);
                if (list.Contains(prefix))
                    continue;

                // The search covers header row 1 from column 4 on. A header missing from the
                // template returns -1, and that column is simply not written.
                int theoreticalColumn = XlsUtils.FindColumn(sheet, 1, 4, prefix + "_th", Editor);
                int lowerColumn = XlsUtils.FindColumn(sheet, 1, 4, prefix + "_lp", Editor);
                int upperColumn = XlsUtils.FindColumn(sheet, 1, 4, prefix + "_ln", Editor);
                for (int i = 0; i < series.Count; i++)
                {
                    decimal frequency = series.GetX(i);
                    decimal value = series.GetY(i);
                    if (theoreticalColumn != -1)
                    {
                        Editor.SetCellValue(sheet, i + 2, theoreticalColumn, value);
                    }
                    if (lowerColumn != -1)
                    {
                        decimal? lower = value + minimum.GetYInterpolated(frequency);
                        Editor.SetCellValue(sheet, i + 2, lowerColumn, lower);
                    }
                    if (upperColumn != -1)
                    {
                        decimal? upper = value + maximum.GetYInterpolated(frequency);
                        Editor.SetCellValue(sheet, i + 2, upperColumn, upper);
                    }
                }
                list.Add(prefix);
            }
        }

        /// <summary>
        /// Writes the factor data from row 2 with no explicit frequency list, or deletes the sheet
        /// when the factor has no data.
        /// </summary>
        private void WriteFactorDataOrDeleteSheet(object sheet, FactorData factorData)
        {
            if (factorData.IsEmpty())
            {
                Editor.DeleteSheet(sheet);
                return;
            }
            XlsReportUtils.Write(factorData, true, sheet, 2, 1, Editor, (List<decimal>)null);
        }
    }
}
