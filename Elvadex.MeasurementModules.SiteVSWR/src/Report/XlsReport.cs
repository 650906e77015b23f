/*
 * Builds an Excel report for a site VSWR measurement: it loads an xlsx template embedded in the
 * assembly, fills the named sheets through the inherited Editor, and saves the result to a path.
 * WriteToFile runs the whole flow. It writes measurement info, then the result traces of the
 * positions chosen by GetPositionData, then the first limit, the settings, the frequency tables
 * and the instruments. The template is loaded before any sheet is written, and SaveAndQuit is the
 * last call.
 */
using System.Collections.Generic;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementModules.Report;
using Elvadex.MeasurementModules.SiteVSWR.Measurement_Logic.Settings;
using System.IO;

namespace Elvadex.MeasurementModules.SiteVSWR.Report
{
    public class XlsReport : XlsReportAdapter
    {
        public XlsReport(SiteVSWRImpl module) : base(module)
        {
        }

        public void WriteToFile(string filePath)
        {
            string TemplatePath = GetType().Namespace + ".reporttemplate.xlsx";
            // The template is read from the assembly that defines this report type, so it is
            // found only if that assembly embeds a resource with this namespace-derived name.
            Stream TemplateStream = GetType().Assembly.GetManifestResourceStream(TemplatePath);

            int reportRow;

            // Every later sheet write goes through Editor, so the template has to be loaded first.
            Editor.Load(TemplateStream, ExcelFiletype.Xlsx);

            // The cast throws InvalidCastException if MeasurementModule is not a SiteVSWRImpl.
            MeasurementSettings MeasurementSettings = ((SiteVSWRImpl)MeasurementModule).MeasurementLogic.MeasurementSettings;
            DevicesCombination Devices = MeasurementModule.Instruments;
            // The frequency table depends on both the settings and the connected instruments, and
            // it is written to the settings sheet further down.
            FrequencySegments Factors = MeasurementSettings.GetFrequencyTable(Devices);

            MeasurementModule.MeasurementInfo.Write(GetSheet("Measurement Info"), 1, 1, Editor);

            List<MeasurementPositionData<XYDataSeries>> positionData = GetPositionData();

            WriteData(GetSheet("Result Data"), positionData, true, true);

            // Both counts are checked because index 0 is read from each list. Only the first limit
            // is written, using the first position's first trace as the reference series. That
            // trace exists because GetPositionData keeps only positions with at least one trace.
            if (positionData.Count > 0 && MeasurementSettings.Limits.Count > 0)
            {
                WriteLimits(GetSheet("Limits"), MeasurementSettings.Limits[0], positionData[0].TraceData[0].DataSeries, true);
            }

            // Each Write returns the row where the next block should start, and reportRow carries
            // that row through the settings sheet from row 2.
            reportRow = MeasurementSettings.FrequencyRange.Write(GetSheet("Measurement Settings"), 2, 1, Editor);

            reportRow = XlsUtils.Write("Scan Distance", MeasurementSettings.ScanDistance.StartValueParameter.ValueAsString + " - " + MeasurementSettings.ScanDistance.StopValueParameter.ValueAsString, GetSheet("Measurement Settings"), reportRow, 1, Editor);
            reportRow = MeasurementSettings.Distance.Write(GetSheet("Measurement Settings"), reportRow, 1, Editor);
            reportRow = MeasurementSettings.Diameter.Write(GetSheet("Measurement Settings"), reportRow, 1, Editor);

            // Adding 1 leaves one blank row between blocks; for example, if Diameter returns row
            // 7, the factor table starts at row 8.
            reportRow = XlsReportUtils.Write(Factors, GetSheet("Measurement Settings"), reportRow + 1, 1, Editor);
            reportRow = MeasurementSettings.FrequencySegments.Write(GetSheet("Measurement Settings"), reportRow + 1, 1, Editor);
            // The returned row is not kept because nothing else is written to this sheet.
            MeasurementSettings.ScanDistanceSegments.Write(GetSheet("Measurement Settings"), reportRow + 1, 1, Editor);

            XlsReportUtils.Write(Devices, GetSheet("Instruments"), 2, 1, Editor);

            Editor.SaveAndQuit(filePath);
        }

        /// <summary>
        /// Keeps active positions that have at least one trace and returns horizontal ones first,
        /// then vertical ones, each group in its original order. Positions that are neither
        /// horizontal nor vertical are dropped.
        /// </summary>
        private List<MeasurementPositionData<XYDataSeries>> GetPositionData()
        {
            List<MeasurementPositionData<XYDataSeries>> horzPositionData = new List<MeasurementPositionData<XYDataSeries>>();
            List<MeasurementPositionData<XYDataSeries>> vertPositionData = new List<MeasurementPositionData<XYDataSeries>>();

            foreach (MeasurementPositionData<XYDataSeries> posData in _measurementData.PositionsData)
            {
                if (posData.Active && posData.TraceData.Count > 0)
                {
                    if (SiteVSWRPositionUtils.IsHorizontal(posData.Id))
                    {
                        horzPositionData.Add(posData);
                    }
                    else if (SiteVSWRPositionUtils.IsVertical(posData.Id))
                    {
                        vertPositionData.Add(posData);
                    }
                }
            }
            // For example, input order H1, V1, H2 becomes H1, H2, V1.
            horzPositionData.AddRange(vertPositionData);

            return horzPositionData;
        }

        /// <summary>
        /// Column 1 gets the X values, converted to the global frequency unit, from the first
        /// position that has an active trace. Each position with an active trace then gets the next
        /// column for its Y values, so three such positions fill columns 2 to 4. Positions without
        /// an active trace use no column.
        /// </summary>
        private void WriteData(object worksheet, List<MeasurementPositionData<XYDataSeries>> positionData, bool writeXValues = true, bool writeYValues = true)
        {
            bool xValuesWritten = false;
            int col = 1;

            foreach (MeasurementPositionData<XYDataSeries> posData in positionData)
            {
                if (posData.ActiveTrace != null)
                {
                    if (!xValuesWritten)
                    {
                        XlsUtils.WriteXData(XlsReportUtils.ConvertToGlobalFrequencyUnit(posData.ActiveTrace.DataSeries), true, worksheet, 1, col++, Editor);

                        xValuesWritten = true;
                    }

                    if (col != -1)
                    {
                        // Y data starts in row 1 when X values are requested and in row 2
                        // otherwise.
                        XlsUtils.WriteYData(posData.ActiveTrace.DataSeries, null, writeXValues, writeYValues, worksheet, writeXValues ? 1 : 2, col++, Editor, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same column layout as WriteData, but only for positions whose AuxiliaryData is
        /// an XYDataSeries; all other positions are skipped.
        /// </summary>
        private void WriteAuxiliaryData(object worksheet, List<MeasurementPositionData<XYDataSeries>> positionData, bool writeXValues = true, bool writeYValues = true)
        {
            bool xValuesWritten = false;
            int col = 1;

            foreach (MeasurementPositionData<XYDataSeries> posData in positionData)
            {
                if (posData.AuxiliaryData is XYDataSeries)
                {
                    XYDataSeries auxiliaryData = (XYDataSeries)posData.AuxiliaryData;

                    if (!xValuesWritten)
                    {
                        XlsUtils.WriteXData(XlsReportUtils.ConvertToGlobalFrequencyUnit(auxiliaryData), true, worksheet, 1, col++, Editor);

                        xValuesWritten = true;
                    }

                    if (col != -1)
                    {
                        XlsUtils.WriteYData(auxiliaryData, null, writeXValues, writeYValues, worksheet, writeXValues ? 1 : 2, col++, Editor, null, null);
                    }
                }
            }
        }
    }
}
