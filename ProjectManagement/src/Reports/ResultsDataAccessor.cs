/*
 * Collects the report metadata and result counts for one measurement module's results, then writes
 * its series, uncertainty and limit columns to a sheet. The constructor derives the description,
 * method, site, model series and counts from the order detail and the module's measurement info.
 * WriteMeasurementData later writes the columns with the same data getter, so the counts and the
 * written columns come from one source.
 */
using System;
using System.Collections.Generic;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules;
using Elvadex.MeasurementModules.Report;
using Elvadex.ProjectManagement.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;
using static Elvadex.MeasurementModules.Report.XlsReportUtils;

namespace Elvadex.ProjectManagement.Reports
{
    public class ResultsDataAccessor : IResultsDataAccessor
    {
        /// <summary>
        /// Sets nothing, leaving all properties at their defaults for derived classes to fill.
        /// </summary>
        protected ResultsDataAccessor()
        {
        }

        /// <summary>
        /// Convenience constructor which calls the other constructor with resultDataGetter=null.
        /// </summary>
        public ResultsDataAccessor(OrderDetailDir orderDetailDir, MeasurementModule module)
            : this(orderDetailDir, module, null) { }
        /// <summary>
        /// seriesDataGetter chooses which XYDataSeries of each position is the result. It is used
        /// here for counting and kept for WriteMeasurementData.
        /// </summary>
        public ResultsDataAccessor(
            OrderDetailDir orderDetailDir,
            MeasurementModule module,
            Func<MeasurementPositionData<XYDataSeries>,
            XYDataSeries> seriesDataGetter)
        {
            _module = module;
            resultDataGetter = seriesDataGetter;
            OrderDetailDir = orderDetailDir;

            // A null orderDetailDir or missing order makes order and detail null. Description and
            // the default Method then stay null instead of throwing.
            OrderDetail order = orderDetailDir?.GetOrderDetail();
            OrderDetailMeasurement detail = order?.GetMeasurement(module.File);

            Description = detail?.GetMeasurementParametersString();

            List<XYDataSeries> dataSeriesList = new List<XYDataSeries>();
            // Reference positions are skipped, and so are positions whose getter returns null. For
            // example, four positions with one reference and one null series give ResultsCount 2.
            foreach (MeasurementPositionData<XYDataSeries> positionData in module.MeasurementData.PositionsData)
            {
                if (!positionData.IsReference)
                {
                    XYDataSeries series = seriesDataGetter(positionData);
                    if (series != null)
                        dataSeriesList.Add(series);

                }
            }

            // ModelSeries is the first collected series, or null when none was found.
            if (dataSeriesList.Count > 0)
                ModelSeries = dataSeriesList[0];

            // The device under test's ResultName takes precedence. Otherwise the model series' Y
            // label is used, which is null when there are no series.
            if (module.DeviceUnderTest?.ResultName != null)
                ResultName = module.DeviceUnderTest.ResultName;
            else
                ResultName = ModelSeries?.YLabel;

            ResultsCount = dataSeriesList.Count;
            ColumnNameSource = ColumnNameSource.PositionName;

            #region Method description by module
            // The order's method is the default; the exact module-name matches below overwrite it.
            Method = order?.KalMethode;

            MeasurementInfoCategoryData devProps = module.MeasurementInfo.GetCategoryData("Device");
            // These three modules describe the method as the result name plus the "Device"
            // parameter of the "Device" category.
            if (module.Name == "Experimental Measurement" || module.Name == "Cable Loss Measurement" || module.Name == "VSWR Measurement")
            {
                Method = ResultName;
                Method += ", " + devProps.GetParameter("Device");
            }
            else if (module.Name == "Antenna Factor SAM")
            {
                MeasurementInfoCategoryData conditions = module.MeasurementInfo.GetCategoryData("Conditions");
                Method = "SAM, " + conditions.GetParameter( "Standard" )?.ValueAsString;
                // SAM, SSM and Antenna Performance switch column headers to series names. The loop
                // modules below keep PositionName.
                ColumnNameSource = ColumnNameSource.SeriesName;
            }
            else if (module.Name == "Antenna Factor SSM")
            {
                MeasurementInfoCategoryData conditions = module.MeasurementInfo.GetCategoryData("Conditions");
                Method = "SSM, " + conditions.GetParameter("Standard")?.ValueAsString;
                ColumnNameSource = ColumnNameSource.SeriesName;
            }
            else if (module.Name == "Antenna Performance")
            {
                MeasurementInfoCategoryData conditions = module.MeasurementInfo.GetCategoryData("Conditions");
                Method = ResultName + ", " + conditions.GetParameter("Standard")?.ValueAsString;
                ColumnNameSource = ColumnNameSource.SeriesName;
            }
            else if (module.Name == "Antenna Factor Loop (TEM)")
            {
                MeasurementInfoCategoryData conditions = module.MeasurementInfo.GetCategoryData("Conditions");
                Method = "TEM, " + conditions.GetParameter("Standard")?.ValueAsString;
            }
            else if (module.Name == "Antenna Factor Loop (Helmholtz)")
            {
                MeasurementInfoCategoryData conditions = module.MeasurementInfo.GetCategoryData("Conditions");
                Method = "HH, " + conditions.GetParameter("Standard")?.ValueAsString;
            }
            else if (module.Name == "Antenna Factor Monopole")
            {
                MeasurementInfoCategoryData conditions = module.MeasurementInfo.GetCategoryData("Conditions");
                Method = "ECSM, " + conditions.GetParameter("Standard")?.ValueAsString;
            }
            // Site is read from "Conditions" for every module, whichever branch ran above.
            MeasurementInfoCategoryData siteSProps = module.MeasurementInfo.GetCategoryData("Conditions");
            Site = siteSProps.GetParameter("Site")?.ValueAsString;
            #endregion


            // Uses the same getter as the series count, so the uncertainty columns match the
            // results.
            UncertaintiesCount = XlsReportUtils.GetUncertaintyDataCount(_module.MeasurementData, resultDataGetter);

            // Only the first of the module's limits is used; LimitsCount counts the series of that
            // one entry.
            limitData = module.Limits != null && module.Limits.Count > 0 ? module.Limits[0] : null;
        }

        public string Description { get; protected set; }
        public string Method { get; protected set; }
        public string Site { get; protected set; }
        public XYDataSeries ModelSeries { get; protected set; }
        public string ResultName { get; set; }
        public int ResultsCount { get; protected set; }
        public int UncertaintiesCount { get; set; }
        public int LimitsCount => limitData?.DataSeriesCollection.Count ?? 0;

        /// <summary>
        /// This accessor merges nothing, so the count is always 0.
        /// </summary>
        public int MergedCount => 0;

        public ColumnNameSource ColumnNameSource { get; set; }

        private readonly FactorData limitData = null;
        protected readonly MeasurementModule _module;
        private readonly Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> resultDataGetter;
        protected OrderDetailDir OrderDetailDir;

        /// <summary>
        /// Write the data of the module to a given sheet, i.e. the measurement results and information about uncertainties.
        /// </summary>
        /// <param name="reportEditor">Excel writer.</param>
        /// <param name="sheet">Sheet object to write to.</param>
        public virtual PositionInSheet WriteMeasurementData(IXlsEditor reportEditor, object sheet)
        {
            // Series are written from row 1, column 1. The returned position tells where the next
            // block may start.
            PositionInSheet currPos = XlsReportUtils.WriteSeriesData(_module.MeasurementData, resultDataGetter, true, ColumnNameSource, sheet, 1, 1, reportEditor);

            currPos.Row = 1;                 // header before series columns 

            // Uncertainty columns continue to the right of the series columns.
            currPos = XlsReportUtils.WriteUncertaintyData(sheet, currPos, reportEditor, _module.MeasurementData, resultDataGetter);

            // Limits go two columns past the end of the uncertainty block, starting at row 1. The
            // row Write returns replaces currPos.Row, while Col stays at the uncertainty end.
            currPos.Row = XlsReportUtils.Write(limitData, false, sheet, 1, currPos.Col + 2, reportEditor);

            return currPos;
        }
    }
}
