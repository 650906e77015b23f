/*
 * Fills an embedded Excel template with the results and settings of a site measurement, then saves
 * it to the given path. WriteToFile loads the template through the base class Editor and writes
 * onto named sheets: measurement info, per-position data series, antenna and setup-specific factor
 * data, limits, settings and instruments. Sheets with nothing to show are deleted. The data comes
 * from the base fields _measurementData, _frequencySegments and _devicesCombination. The template
 * must be loaded before any write, and SaveAndQuit comes last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Setup;
using Elvadex.MeasurementModules.Report;

namespace Elvadex.MeasurementModules.NSA_SAC.Report
{
    public class XlsReport : XlsReportAdapter
    {
        /// <summary>
        /// Module settings. They are also cast to the frequency-scan and height-scan settings types
        /// below, so the object must derive from both or the casts throw InvalidCastException.
        /// </summary>
        private readonly MeasurementSettings _settings;

        public XlsReport(NSA_SACImpl module) : base(module)
        {
            _settings = module.MeasurementLogic.MeasurementSettings;
        }

        public void WriteToFile(string filePath)
        {
            // The resource name must match an embedded resource in this namespace exactly;
            // GetManifestResourceStream returns null when no resource has that name.
            string templateName = GetType().Namespace + ".reporttemplate.xlsx";
            Stream templateStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(templateName);
            Editor.Load(templateStream, ExcelFiletype.Xlsx);

            XlsReportUtils.Write(((MeasurementModule)MeasurementModule).MeasurementInfo, GetSheet("Measurement Info"), 1, 1, Editor);
            WriteVdirectDataToPosColumns(_measurementData);
            // The V site sheet gets each position's active-trace DataSeries; a missing position or
            // trace yields null for that position.
            WriteResultsDataToColumns(GetSheet("V site"), _measurementData,
                positionData => positionData == null || positionData.ActiveTrace == null ? null : positionData.ActiveTrace.DataSeries);

            // Defaults: no setup-specific factor sheet, and the transmit and receive antenna
            // factors are written.
            Func<string, FrequencyLogMagnitudeSeries> getFactorDataForPosition = null;
            string factorDataName = null;
            bool writeAntennaFactors = true;
            var selectedSetup = ((NSA_SACImpl)MeasurementModule).MeasurementSetups.Selected;

            // The branches are tried in order and the first match wins. A branch needs both the
            // setup type and a non-empty first factor entry. For example, a DualAntennaFactorSetup
            // with an empty DualAntennaFactor[0] skips its branch; unless a later branch matches,
            // Tx/Rx factors are written and Other AF is deleted. Dual-antenna and site-reference
            // factors replace the Tx/Rx sheets, while ANSI C63.4 keeps them beside the
            // geometry-specific factor.
            if (selectedSetup is DualAntennaFactorSetup && !_settings.DualAntennaFactor[0].IsEmpty())
            {
                getFactorDataForPosition = GetDualAntennaFactorData;
                factorDataName = FactorDataType.DAF_OATS.ToText();
                writeAntennaFactors = false;
            }
            else if (selectedSetup is ANSI_C634Setup && !_settings.GeometrySpecificAntennaFactor[0].IsEmpty())
            {
                getFactorDataForPosition = GetGeometrySpecificFactorData;
                factorDataName = FactorDataType.GSCF.ToText();
            }
            else if (selectedSetup is SiteReferenceMethodSetup && !_settings.SiteReferenceFactor[0].IsEmpty())
            {
                getFactorDataForPosition = GetSiteReferenceFactorData;
                factorDataName = FactorDataType.APR_OATS.ToText();
                writeAntennaFactors = false;
            }

            if (writeAntennaFactors)
            {
                // Each antenna factor sheet is removed on its own when its first factor entry is
                // empty, so a report can keep AF Tx and drop AF Rx.
                if (_settings.TransmitAntennaFactor[0].IsEmpty())
                    Editor.DeleteSheet(GetSheet("AF Tx"));
                else
                    WriteFactorDataToPositionColumns(GetSheet("AF Tx"), (string)null, _settings.TransmitAntennaFactor[0], _measurementData, Editor);

                if (_settings.ReceiveAntennaFactor[0].IsEmpty())
                    Editor.DeleteSheet(GetSheet("AF Rx"));
                else
                    WriteFactorDataToPositionColumns(GetSheet("AF Rx"), (string)null, _settings.ReceiveAntennaFactor[0], _measurementData, Editor);
            }
            else
            {
                // Both sheets are removed whenever a dual-antenna or site-reference factor was
                // chosen.
                Editor.DeleteSheet(GetSheet("AF Tx"));
                Editor.DeleteSheet(GetSheet("AF Rx"));
            }

            // Other AF is filled per position by calling the chosen lookup with the position id,
            // or removed when no branch matched.
            if (getFactorDataForPosition == null)
                Editor.DeleteSheet(GetSheet("Other AF"));
            else
                WritePositionsFactorData(GetSheet("Other AF"), factorDataName, _measurementData, getFactorDataForPosition, 1, Editor);

            // Both extractors return null for a missing position or active trace. resultData2
            // feeds the AN Theoretical sheet and is also the per-position value written to the
            // Limits sheet.
            Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> resultData =
                positionData => positionData == null || positionData.ActiveTrace == null ? null : positionData.ActiveTrace.ResultData;
            Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> resultData2 =
                positionData => positionData == null || positionData.ActiveTrace == null ? null : positionData.ActiveTrace.ResultData2;

            // The site reference method writes no measured or theoretical AN sheets.
            if (selectedSetup is SiteReferenceMethodSetup)
            {
                Editor.DeleteSheet(GetSheet("AN Measured"));
                Editor.DeleteSheet(GetSheet("AN Theoretical"));
            }
            else
            {
                WriteResultsDataToColumns(GetSheet("AN Measured"), _measurementData, resultData);
                WriteResultsDataToColumns(GetSheet("AN Theoretical"), _measurementData, resultData2);
            }

            // Deviation reads ResultsData1, which is a different member from ResultData used for
            // AN Measured.
            WriteResultsDataToColumns(GetSheet("Deviation"), _measurementData,
                positionData => positionData == null || positionData.ActiveTrace == null ? null : positionData.ActiveTrace.ResultsData1);
            WriteLimits(GetSheet("Limits"), resultData2);

            var scanSettings = (Elvadex.MeasurementLogic.Settings.FrequencyScanMeasurementSettings)_settings;
            var moduleSettings = (MeasurementSettings)_settings;

            // Protective attenuator values are written from row 2, against the frequency list that
            // the segments produce in the report frequency unit.
            XlsReportUtils.Write(scanSettings.ProtectiveAttenuatorFactor, true, GetSheet("Protective Attenuator"), 2, 1, Editor, _frequencySegments.GetFrequencies(_frequencyUnit, (Elvadex.MeasurementLogic.Parameters.FrequencyRange)null));

            // Each Write returns the next free row, so the settings blocks stack down column 1 of
            // the same sheet.
            int row = XlsReportUtils.Write(scanSettings.FrequencyRange, GetSheet("Measurement Settings"), 2, 1, Editor);
            row = XlsReportUtils.Write(scanSettings.Distance, GetSheet("Measurement Settings"), row, 1, Editor);
            row = XlsReportUtils.Write(moduleSettings.Diameter, GetSheet("Measurement Settings"), row, 1, Editor);
            // Leaves one blank row before the transmit antenna height heading.
            row++;
            Editor.SetCellValue(GetSheet("Measurement Settings"), row++, 1, "Transmit Antenna Height");

            TransmitAntennaHeightSettings heightSettings = moduleSettings.TransmitAntennaHeightSettings;
            row = XlsReportUtils.Write(heightSettings.HorizontalLower, GetSheet("Measurement Settings"), row, 1, Editor);
            row = XlsReportUtils.Write(heightSettings.HorizontalUpper, GetSheet("Measurement Settings"), row, 1, Editor);
            row = XlsReportUtils.Write(heightSettings.VerticalLower, GetSheet("Measurement Settings"), row, 1, Editor);
            row = XlsReportUtils.Write(heightSettings.VerticalUpper, GetSheet("Measurement Settings"), row, 1, Editor);

            // The pre-increment leaves one blank row between this block and the previous one; the
            // next two blocks do the same.
            row = XlsReportUtils.Write(((Elvadex.MeasurementLogic.Settings.HeightScanMeasurementMeasurementSettings)_settings).HeightScan, GetSheet("Measurement Settings"), ++row, 1, Editor);
            row = XlsReportUtils.Write(_frequencySegments, GetSheet("Measurement Settings"), ++row, 1, Editor);
            XlsReportUtils.Write(scanSettings.FrequencySegments, GetSheet("Measurement Settings"), ++row, 1, Editor);

            XlsReportUtils.Write(_devicesCombination, GetSheet("Instruments"), 2, 1, Editor);

            // Must run last; every write above goes through this Editor instance.
            Editor.SaveAndQuit(filePath);
        }

        /// <summary>
        /// Fills the given sheet from the first limit entry. If that entry is empty it returns at
        /// once and the sheet is kept unfilled, unlike the other sheets, which are deleted. Both
        /// Min and Max series must exist, or an ArgumentException is thrown. Column 1 gets X
        /// values, and columns 2 and 3 get Min and Max interpolated at each X. Columns from 4 on
        /// are located by header per id prefix.
        /// </summary>
        private void WriteLimits(object o, System.Func<Elvadex.MeasurementLogic.Data.MeasurementPositionData<Elvadex.Common.Data.XYDataSeries>, Elvadex.Common.Data.XYDataSeries> positionData)
        {
            FactorData limitData = ((Elvadex.MeasurementLogic.Settings.FrequencyScanMeasurementSettings)_settings).Limits[0];
            if (limitData.IsEmpty())
                return;
            FrequencyLogMagnitudeSeries minSeries = XlsReportUtils.ConvertToGlobalFrequencyUnit(limitData.GetSeries("Min"));
            FrequencyLogMagnitudeSeries series = XlsReportUtils.ConvertToGlobalFrequencyUnit(limitData.GetSeries("Max"));
            if (minSeries == null || series == null)
                throw new ArgumentException("Min or Max series doesn't exist in the limit.");
            bool fileCreated = false;
            var list = new List<string>();
            // Reference positions are skipped, and nothing is written at all when the reference
            // position has no active trace.
            foreach (MeasurementPositionData<XYDataSeries> pos in base._measurementData.PositionsData)
                if (!pos.IsReference && base._measurementData.ReferencePosition.ActiveTrace != null)
                {
                    XYDataSeries data = XlsReportUtils.ConvertToGlobalFrequencyUnit(positionData(pos));
                    if (data == null)
                        continue;
                    else
                    {
                        // Only the first position with data writes the X column and the Min/Max
                        // columns. Rows are indexed by point number (row i+2), so later positions
                        // are written onto those rows whatever their own X values.
                        if (!fileCreated)
                        {
                            Elvadex.Common.IO.XlsUtils.WriteXData(data, true, o, 1, 1, Editor, null);
                            Editor.SetColumnNumberFormat(o, 2, XlsUtils.YValueNumberFormatExcel);
                            Editor.SetColumnNumberFormat(o, 3, XlsUtils.YValueNumberFormatExcel);
                            for (int i = 0; i < data.Count; i++)
                            {
                                decimal d = data.GetX(i);
                                Editor.SetCellValue(o, i + 2, 2, minSeries.GetYInterpolated(d));
                                Editor.SetCellValue(o, i + 2, 3, series.GetYInterpolated(d));
                            }
                            fileCreated = true;
                        }
                        // Positions are grouped by the first two characters of their id; only the
                        // first position with data in each group is written. An id shorter than
                        // two characters makes Substring throw.
                        string itemId = pos.Id.Substring(0, 2);
                        if (list.Contains(itemId))
                            continue;
                        else
                        {
                            // FindColumn returns -1 when row 1 has no matching header from column
                            // 4 on, and that column is then skipped. With y = 10 and interpolated
                            // Min -4 and Max 4, the _th column gets 10, the _lp column gets 6 and
                            // the _ln column gets 14.
                            int thr = XlsUtils.FindColumn(o, 1, 4, itemId + "_th", Editor);
                            int lim_p = XlsUtils.FindColumn(o, 1, 4, itemId + "_lp", Editor);
                            int lim_n = XlsUtils.FindColumn(o, 1, 4, itemId + "_ln", Editor);
                            for (int i = 0; i < data.Count; i++)
                            {
                                decimal x = data.GetX(i);
                                decimal y = data.GetY(i);
                                if (thr != -1)
                                    Editor.SetCellValue(o, i + 2, thr, y);
                                if (lim_p != -1)
                                    Editor.SetCellValue(o, i + 2, lim_p, y + minSeries.GetYInterpolated(x));
                                if (lim_n != -1)
                                    Editor.SetCellValue(o, i + 2, lim_n, y + series.GetYInterpolated(x));
                            }
                            list.Add(itemId);
                            continue;
                        }
                    }
                }
        }

        /// <summary>
        /// The three lookups bind a position id to the matching factor list in the settings, so
        /// each fits the Func&lt;string, FrequencyLogMagnitudeSeries&gt; used for the Other AF
        /// sheet.
        /// </summary>
        private FrequencyLogMagnitudeSeries GetDualAntennaFactorData(string id)
        {
            return DAF_OATS.GetFactorDataForPosition(id, _settings.DualAntennaFactor);
        }

        private FrequencyLogMagnitudeSeries GetGeometrySpecificFactorData(string id)
        {
            return GSCFData.GetFactorDataForPosition(id, _settings.GeometrySpecificAntennaFactor);
        }

        private FrequencyLogMagnitudeSeries GetSiteReferenceFactorData(string id)
        {
            return APR_OATS.GetFactorDataForPosition(id, _settings.SiteReferenceFactor);
        }
    }
}
