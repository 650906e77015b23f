/*
 * Fills an Excel template, embedded in the assembly, with the cable loss module's measurement
 * data, results and settings, then saves it to a given path. The template is loaded into the
 * shared Editor first, because every later write targets one of its named sheets. Result data
 * comes from each position's active trace, and uncertainty data is added only in advanced mode.
 */
using System;
using System.IO;

using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.CableLoss;
using Elvadex.MeasurementModules.Report;

// ReSharper disable once CheckNamespace
namespace Elvadex.MeasurementModules.CableLoss.Report
{
	public class XlsReport : XlsReportAdapter
	{
		/// <summary>
		/// Taken from the module's measurement logic at construction; WriteToFile casts it to
		/// FrequencyScanMeasurementSettings.
		/// </summary>
		private readonly MeasurementSettings MeasurementSettings;

		public XlsReport(CableLossImpl module) : base(module)
		{
			MeasurementSettings = module.MeasurementLogic.MeasurementSettings;
		}

		public void WriteToFile(String filePath)
		{
			var cableLossMeas = (CableLossImpl) MeasurementModule;
			// The template must be embedded under this class's namespace plus this file name.
			string templateReportName = GetType().Namespace + ".reporttemplate.xlsx";
			var assembly = GetType().Assembly;
			using (Stream stream = assembly.GetManifestResourceStream(templateReportName))
			{
				this.Editor.Load(stream, ExcelFiletype.Xlsx);

				XlsReportUtils.Write(MeasurementModule.MeasurementInfo, GetSheet("Measurement Info"), 1, 1, Editor);
				XlsReportUtils.WriteMeasurementData(_measurementData, true, GetSheet("Measurements"), 1, 1, Editor);

				var resultsSheet = GetSheet("Result Data");

				var selectedResult = this.MeasurementSettings.DevicesUnderTest.Selected;
				Editor.SetSheetName(resultsSheet, selectedResult.ResultName);

				// Returns null for a missing position or a missing active trace.
				Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> selectActiveTrace = (positionData) =>
				{
					if (positionData == null || positionData.ActiveTrace == null) return null;
					return positionData.ActiveTrace.ResultData;
				};

				PositionInSheet positionInfo = XlsReportUtils.WriteSeriesData(_measurementData, selectActiveTrace, true, resultsSheet, 1, 1, Editor);

				if (MeasurementModule.IsAdvancedMode)
				{
					// Keeps the rest of the returned position but resets the row, so uncertainty
					// data starts at the top.
					positionInfo.Row = 1;
					XlsReportUtils.WriteUncertaintyData(resultsSheet, positionInfo, Editor, _measurementData, selectActiveTrace);
				}

				XlsReportUtils.Write(MeasurementSettings.ProtectiveAttenuatorFactor, true, GetSheet("Protective Attenuator"), 2, 1, Editor, _frequencySegments.GetFrequencies(_frequencyUnit));

				var frequencyRange = ((FrequencyScanMeasurementSettings) MeasurementSettings).FrequencyRange;
				int row = XlsReportUtils.Write(frequencyRange, GetSheet("Measurement Settings"), 2, 1, Editor);
				// ++row starts each block one row after the row the previous write returned, so
				// the blocks stack down the sheet.
				row = XlsReportUtils.Write(_frequencySegments, GetSheet("Measurement Settings"), ++row, 1, Editor);
				XlsReportUtils.Write(((FrequencyScanMeasurementSettings) MeasurementSettings).FrequencySegments, GetSheet("Measurement Settings"), ++row, 1, Editor);

				XlsReportUtils.Write(cableLossMeas.Instruments, GetSheet("Instruments"), 2, 1, Editor);

				this.Editor.SaveAndQuit(filePath);
			}
		}
	}
}
