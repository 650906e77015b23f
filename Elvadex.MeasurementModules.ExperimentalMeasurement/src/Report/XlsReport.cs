/*
 * Fills an Excel template embedded in the assembly with one experimental measurement's
 * information, raw and result data, correction factors, limits, settings and instruments, then
 * saves the workbook to the given path. WriteToFile loads the template into the inherited Editor
 * and writes one sheet after another from the module's settings and the inherited measurement
 * data. It deletes each limits sheet for which no suitable limit data exists, and saves only at
 * the end.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Elvadex.MeasurementModules.Report;
using Elvadex.Common.IO;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.Resources;

namespace Elvadex.MeasurementModules.ExperimentalMeasurement.Report
{
    public class XlsReport : XlsReportAdapter
    {
        public XlsReport(ExperimentalMeasurementImpl module) : base(module)
        {
        }

        public void WriteToFile(string filePath)
        {
            // The settings are cast to this module's MeasurementSettings type, so any other
            // settings type throws InvalidCastException here.
            MeasurementSettings ex = (MeasurementSettings)MeasurementModule.MeasurementSettings;
            DevicesCombination instruments = MeasurementModule.Instruments;
            string limitsSheetName = ResourceFile.KEY_LEVEL_LIMITS;
            string deviationLimitsSheetName = ResourceFile.KEY_DEVIATION_LIMITS;
            string path = GetType().Namespace + ".reporttemplate.xlsx";

            // The template is read from resources embedded in the assembly that defines this
            // report type, under the name built from this class's namespace plus
            // ".reporttemplate.xlsx". Loading must finish before any sheet is looked up.
            using(Stream stream = GetType().Assembly.GetManifestResourceStream(path))
            {
                Editor.Load(stream, ExcelFiletype.Xlsx);
            }// using (Stream stream = GetType().Assembly.GetManifestResourceStream(path))

            XlsReportUtils.Write(MeasurementModule.MeasurementInfo, GetSheet("Measurement Info"), 1, 1, Editor);

            XlsReportUtils.WriteMeasurementData(_measurementData, true, GetSheet("Measurements"), 1, 1, Editor);

            var resultsSheet = GetSheet("Result Data");
            // Each active trace's ResultsData1 is selected through null-conditional access, so a
            // missing trace or missing data yields null instead of throwing; the returned position
            // is reused below for the uncertainty block.
            PositionInSheet block = XlsReportUtils.WriteSeriesData(_measurementData, o => o?.ActiveTrace?.ResultsData1,
                            true, resultsSheet, 1, 1, Editor);

            if (MeasurementModule.IsAdvancedMode)
            {
                // Only the row of the position returned by the series write is reset to 1, so in
                // advanced mode the uncertainty data starts at the top of the same sheet.
                block.Row = 1;
                XlsReportUtils.WriteUncertaintyData(resultsSheet, block, Editor, _measurementData, o => o?.ActiveTrace?.ResultsData1);
            }// if (MeasurementModule.IsAdvancedMode)

            XlsReportUtils.WriteResultsData(_measurementData, true, GetSheet("Deviation"), 1, 1, Editor);

            XlsReportUtils.Write(ex.ReceiveAntennaFactor, true, GetSheet("Receive Antenna Factor"), 1, 1, Editor, null);

            XlsReportUtils.Write(ex.CableLossFactor, true, GetSheet("Cable Loss"), 1, 1, Editor, null);

            // Unlike the two factor writes above, which pass null, this one passes the segment
            // frequencies in the current frequency unit and needs the settings cast to
            // FrequencyScanMeasurementSettings.
            XlsReportUtils.Write(((FrequencyScanMeasurementSettings)ex).ProtectiveAttenuatorFactor, true, GetSheet("Protective Attenuator"), 1, 1, Editor,
                _frequencySegments.GetFrequencies(_frequencyUnit, null));

	        List<XYDataSeries> data = _measurementData.GetPositionsActiveTracesResultsData1();
            // The level limits sheet stays only if a limit is actually written into it below.
            bool deleteSheet = true;

            // The amplitude unit of the first series alone picks the limit set: dBuV uses
            // LimitsLevel[0], dBuVperm uses LimitsFieldStrength[0]. Any other unit, no data or
            // unavailable limits leave the sheet to be deleted.
            if (data.Count > 0)
            {
                FrequencyLogMagnitudeSeries datas = (FrequencyLogMagnitudeSeries)data[0];
                if (datas.AmplitudeUnit == LogUnit.dBuV)
                {
                    if (ResultCalculation.IsDataAvailable(ex.LimitsLevel[0]))
                    {
                        WriteLimits(GetSheet(limitsSheetName), ex.LimitsLevel[0], data[0], true);
                        deleteSheet = false;
                    }
                }
                else if (datas.AmplitudeUnit == LogUnit.dBuVperm)
                {
                    if (ResultCalculation.IsDataAvailable(ex.LimitsFieldStrength[0]))
                    {
                        WriteLimits(GetSheet(limitsSheetName), ex.LimitsFieldStrength[0], data[0], true);
                        deleteSheet = false;
                    }
                }
            }// if (data.Count > 0)

            if (deleteSheet)
            {
                Editor.DeleteSheet(GetSheet(limitsSheetName));
            }

            // The deviation limits sheet follows the same keep-or-delete rule, using all result
            // data and LimitsDeviation[0] without any unit check.
            data = _measurementData.GetPositionsActiveTracesResultsData();
            deleteSheet = true;

            if (data.Count > 0 && ResultCalculation.IsDataAvailable(ex.LimitsDeviation[0]))
            {
                WriteLimits(GetSheet(deviationLimitsSheetName), ex.LimitsDeviation[0], data[0], true);
                deleteSheet = false;
            }

            if (deleteSheet)
            {
                Editor.DeleteSheet(GetSheet(deviationLimitsSheetName));
            }

            // Sections are stacked from row 2 downward, each one starting at the row the previous
            // Write returned plus one. For example, if the frequency range write returns 5, the
            // height scan starts at row 6, so the order of these calls sets the layout.
            int row = XlsReportUtils.Write(ex.FrequencyRange, GetSheet("Measurement Settings"), 2, 1, Editor);

            row = XlsReportUtils.Write(ex.HeightScan, GetSheet("Measurement Settings"), row + 1, 1, Editor);

            row = XlsReportUtils.Write(ex.GetFrequencyTable(instruments), GetSheet("Measurement Settings"), row + 1, 1, Editor);

            XlsReportUtils.Write(ex.FrequencySegments, GetSheet("Measurement Settings"), row + 1, 1, Editor);

            XlsReportUtils.Write(instruments, GetSheet("Instruments"), 2, 1, Editor);

            // The workbook is saved only after every sheet is written and the unused limit sheets
            // have been removed.
            Editor.SaveAndQuit(filePath);
        }
    }
}
