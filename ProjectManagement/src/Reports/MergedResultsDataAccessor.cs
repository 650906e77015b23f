/*
 * Merges one kind of result curve from several measurement modules into a single series per
 * measurement position, then writes the merged curves, their uncertainties and each module's own
 * curves into a spreadsheet report. The constructor does all the merging. It checks that the
 * modules agree on position count and, unless the policy allows otherwise, on module name. It
 * groups each position's series by name or by index, gathers the Description, Site and Method text
 * across modules, and merges each group with DataUtils.Merge. WriteMeasurementData reads
 * PositionsData and ModulesData afterwards and calls WriteUncertaintyData between the merged block
 * and the per-module block.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.Report;
using Elvadex.ProjectManagement.Data;
using Elvadex.MeasurementModules;
using System;
using System.Collections.Generic;

namespace Elvadex.ProjectManagement.Reports
{
    public class MergedResultsDataAccessor : IResultsDataAccessor
    {
        readonly FactorData Factor;

        /// <summary>
        /// One entry per position that received at least one series, each holding its merged
        /// series; assigned only at the end of the constructor.
        /// </summary>
        public readonly List<PositionData> PositionsData;
        /// <summary>
        /// One entry per module, in the order the modules were passed, holding the series that
        /// module contributed.
        /// </summary>
        public readonly List<ModuleData> ModulesData;

        public string Description { get; protected set; }
        public string Method { get; protected set; }
        public string Site { get; protected set; }

        /// <summary>
        /// Taken from the first position's merged series; null when no position had any series.
        /// </summary>
        public XYDataSeries ModelSeries
        {
            get
            {
                if (PositionsData != null && PositionsData.Count != 0)
                {
                    return (XYDataSeries)PositionsData[0].MergedSeries;
                }
                return null;
            }
        }

        public string ResultName
        {
            get
            {
                XYDataSeries modelSeries = ModelSeries;
                if (modelSeries == null) return null;
                return modelSeries.YLabel;
            }
        }

        public int ResultsCount { get { return PositionsData.Count; } }
        public int MergedCount { get { return ModulesData.Count; } }
        /// <summary>
        /// Returns 1 when the model series carries uncertainty values and 0 otherwise.
        /// </summary>
        public virtual int UncertaintiesCount { get { return (ModelSeries?.UncertaintyValues != null && true) ? 1 : 0; } }
        public int LimitsCount { get { return Factor == null ? 0 : Factor.DataSeriesCollection.Count; } }

        /// <summary>
        /// Groups one position's series across all modules; Name is the name the first module gave
        /// that position, even when positions are matched by index.
        /// </summary>
        public class PositionData
        {
            public string Name { get; private set; }

            public XYDataSeries MergedSeries { get; set; }
            public List<XYDataSeries> Individual { get; private set; }

            public PositionData(string name)
            {
                Name = name;
                Individual = new List<XYDataSeries>();
            }
        }

        /// <summary>
        /// Holds the series one module contributed, in position order, without the positions whose
        /// getter returned null.
        /// </summary>
        public class ModuleData
        {
            public MeasurementModule Module { get; private set; }
            public List<XYDataSeries> Individual { get; private set; }

            public ModuleData(MeasurementModule module)
            {
                Module = module;
                Individual = new List<XYDataSeries>();
            }
        }

        public MergedResultsDataAccessor(OrderDetailDir orderDetailDir, List<MeasurementModule> modules, Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> resultDataGetter, MergeDataPolicy mergePolicy = null)
        {
            // Without a policy, the defaults of a new MergeDataPolicy decide how positions are
            // matched and whether module names may differ.
            if (mergePolicy == null) mergePolicy = new MergeDataPolicy();

            OrderDetail orderDetail = orderDetailDir?.GetOrderDetail();

            Dictionary<string, PositionData> positionsData = new Dictionary<string, PositionData>();
            ModulesData = new List<ModuleData>();

            // The first module sets the reference count that every module must match. With no
            // modules it is 0, and both lists end up empty.
            int positionsCount = (modules.Count > 0 ? modules[0].GetPositionsWithResults(resultDataGetter).Count : 0);
            string firstModuleName = (modules.Count > 0 ? modules[0].Name : "");

            foreach (MeasurementModule module in modules)
            {
                List<MeasurementPositionData<XYDataSeries>> positions = module.GetPositionsWithResults(resultDataGetter);

                if (positions.Count != positionsCount) throw new ArgumentException("Unable to merge. Measurements must have the same number of positions.");
                // Module names are compared with the first module's name, so mixing measurement
                // types is rejected unless the policy allows it.
                if (!mergePolicy.AllowDifferentMeasurements && module.Name != firstModuleName) throw new ArgumentException("Unable to merge. Measurements must be of the same type.");

                MeasurementInfoCategoryData conditionsData = module.MeasurementInfo.GetCategoryData("Conditions");

                OrderDetailMeasurement orderMeasurement = orderDetail?.GetMeasurement(module.File);

                // Description and Site collect text from every module through AppendIfNotContains,
                // with ';' as the separator.
                Description = Elvadex.Common.IO.Utils.AppendIfNotContains(Description, orderMeasurement?.GetMeasurementParametersString(), ";");
                Site = Elvadex.Common.IO.Utils.AppendIfNotContains(Site, conditionsData.GetParameter("Site")?.ValueAsString, ";");

                ModuleData moduleData = new ModuleData(module);
                ModulesData.Add(moduleData);

                string resultName = null;

                for (int i = 0; i < positions.Count; ++i)
                {
                    MeasurementPositionData<XYDataSeries> position = positions[i];
                    string name = position.Name;
                    // When matching by order, the keys are "0", "1" and so on, so modules whose
                    // positions carry different names still line up by index.
                    if (mergePolicy.MergePositionsByOrder) name = i.ToString();

                    // Only the first module to reach a key creates the entry, so its position name
                    // is the one used later as the column header.
                    if (!positionsData.ContainsKey(name)) positionsData.Add(name, new PositionData(position.Name));
                    PositionData posData = positionsData[name];

                    // A null result is skipped, so a position can end up with no series at all.
                    XYDataSeries series = resultDataGetter.Invoke(position);
                    if (series != null)
                    {
                        // After the loop, resultName holds the YLabel of this module's last
                        // non-null series.
                        resultName = series.YLabel;
                        posData.Individual.Add(series);
                        moduleData.Individual.Add(series);
                    }
                }

                // Method defaults to the order's method and stays null without an order detail;
                // the module names below replace it with the result label or a prefixed Standard
                // parameter.
                string resultType = orderDetail?.KalMethode;

                if (module.Name == "VSWR Measurement" || module.Name == "Experimental Measurement" || module.Name == "Cable Loss Measurement") resultType = resultName;
                else if (module.Name == "Antenna Factor Loop (TEM)")
                {
                    MeasurementInfoCategoryData conditions = module.MeasurementInfo.GetCategoryData("Conditions");
                    resultType = "TEM, " + conditions.GetParameter("Standard")?.ValueAsString;
                }
                else if (module.Name == "Antenna Factor Loop (Helmholtz)")
                {
                    MeasurementInfoCategoryData conditions = module.MeasurementInfo.GetCategoryData("Conditions");
                    resultType = "HH, " + conditions.GetParameter("Standard")?.ValueAsString;
                }
                else if (module.Name == "Antenna Factor Monopole")
                {
                    MeasurementInfoCategoryData conditions = module.MeasurementInfo.GetCategoryData("Conditions");
                    resultType = "ECSM, " + conditions.GetParameter("Standard")?.ValueAsString;
                }

                Method = Elvadex.Common.IO.Utils.AppendIfNotContains(Method, resultType, ";");
            }

            // Name mismatches show up here. If module A has positions "P1" and "P2" and module B
            // has "X" and "Y", matching by name gives 4 keys against a count of 2, so this throws.
            // A name repeated within one module gives fewer keys than the count and also throws.
            if (positionsData.Count != positionsCount)
                throw new ArgumentException("Unable to merge. Measurement position names/count must match.");

            PositionsData = new List<PositionData>();

            foreach (KeyValuePair<string, PositionData> posDataKvp in positionsData)
            {
                // Positions with no series are left out, so ResultsCount can be lower than the
                // position count.
                if (posDataKvp.Value.Individual.Count == 0)
                    continue;
                posDataKvp.Value.MergedSeries = DataUtils.Merge(posDataKvp.Value.Individual);
                PositionsData.Add(posDataKvp.Value);
            }
        }

        public PositionInSheet WriteMeasurementData(IXlsEditor reportEditor, object sheet)
        {
            // Col starts at 0, so the first merged series begins in column 1 and each later one
            // begins after the column the previous write returned.
            PositionInSheet position = new PositionInSheet(1, 0);

            for (int i = 0; i < PositionsData.Count; ++i)
            {
                PositionData posData = PositionsData[i];
                // The last argument is true only for the first position.
                position = (PositionInSheet)XlsReportUtils.WriteSeriesData(posData.MergedSeries, sheet, 1, position.Col + 1, reportEditor, false, null, posData.Name, i == 0);
            }

            // The uncertainty columns start on row 1, directly right of the merged block.
            position.Row = 1;
            position = WriteUncertaintyData(sheet, position, reportEditor, PositionsData);

            // Leaves one empty column before the per-module series.
            int colOffset = position.Col + 2;
            string prefix = "Res";
            PositionInSheet lastPosition = null;
            XYDataSeries firstSeries = null;

            for (int moduleIndex = 0; moduleIndex < ModulesData.Count; ++moduleIndex)
            {
                ModuleData moduleData = ModulesData[moduleIndex];

                for (int i = 0; i < moduleData.Individual.Count; ++i)
                {
                    // The first frequency series written fixes the frequency unit shown for all
                    // later frequency series.
                    if (firstSeries == null && moduleData.Individual[i] is IFrequencyDataSeries) firstSeries = moduleData.Individual[i];

                    XYDataSeries series = moduleData.Individual[i];

                    if (series is IFrequencyDataSeries)
                    {
                        // The unit is set on the object returned by Copy, not on the series held
                        // in ModulesData.
                        series = series.Copy(false);
                        series.XUnit = ((IFrequencyDataSeries)firstSeries).FrequencyUnit.ToString();
                    }

                    // The header suffix is the first character after the first space. For example,
                    // the second module's series "Pos A" gets the header "Res2A"; a name without a
                    // space gets no suffix.
                    int index = series.Name.IndexOf(' ');
                    string suffix = index != -1 ? series.Name.Substring(index + 1, 1) : "";

                    lastPosition = (PositionInSheet)XlsReportUtils.WriteSeriesData(series, sheet, 1, colOffset, reportEditor, false, null,
                        prefix + (moduleIndex + 1).ToString() + suffix, i == 0);
                    colOffset = lastPosition.Col + 1;
                }

                // Leaves an empty column between modules.
                colOffset++;
            }

            // Null when no module contributed any series.
            return lastPosition;
        }

        /// <summary>
        /// Writes the merged uncertainty values beside the data starting at column pos.Col + 1. It
        /// writes a single "U" column when all positions share the same values, otherwise one "U
        /// name" column per position, and returns the last row written and the last column used.
        /// </summary>
        public static PositionInSheet WriteUncertaintyData(object outSheet, PositionInSheet pos, IXlsEditor reportEditor, List<PositionData> positionsDataList, string numberFormat = null)
        {
            if (positionsDataList == null || positionsDataList.Count == 0) return new PositionInSheet(pos.Row, pos.Col);

            List<ValuesList<double>> uncertaintyValues = new List<ValuesList<double>>();
            List<string> headers = new List<string>();
            bool rangesVaries = false;

            foreach (PositionData posData in positionsDataList)
            {
                XYDataSeries ser = posData.MergedSeries;
                if (ser?.UncertaintyValues != null)
                {
                    uncertaintyValues.Add(ser.UncertaintyValues);
                    headers.Add("U " + posData.Name);
                    // The first list found is the reference that every later list is compared
                    // with.
                    if (uncertaintyValues.Count == 1) continue;

                    for (int i = 0; i < ser.UncertaintyValues.Count; ++i)
                    {
                        // Positions where both values are NaN count as equal; without this check
                        // NaN != NaN would always mark the lists as different.
                        if (double.IsNaN(ser.UncertaintyValues[i]) && double.IsNaN(uncertaintyValues[0][i])) continue;
                        // Values are compared after rounding to 5 decimals. For example, 0.123456
                        // and 0.123459 both become 0.12346 and count as equal.
                        if (Math.Round(ser.UncertaintyValues[i], 5) != Math.Round(uncertaintyValues[0][i], 5))
                        {
                            rangesVaries = true;
                            break;
                        }
                    }
                }
            }

            // Identical uncertainties collapse to one column, keeping only the first list.
            if (!rangesVaries && uncertaintyValues.Count > 0)
            {
                uncertaintyValues = uncertaintyValues.GetRange(0, 1);
                headers.Clear();
                headers.Add("U");
            }

            int colOffset = pos.Col + 1;
            int row = pos.Row;

            for (int i = 0; i < uncertaintyValues.Count; ++i)
                row = XlsUtils.WriteData(uncertaintyValues[i],
                     headers[i], true, true, outSheet, pos.Row, colOffset++, reportEditor, "±", numberFormat);

            // Returns the last column written. For example, with pos.Col 4 and two columns, the
            // data goes to columns 5 and 6, colOffset ends at 7, and 6 is returned. With no
            // uncertainty data, it returns pos.Row and pos.Col.
            return new PositionInSheet(row, colOffset > pos.Col ? colOffset - 1 : colOffset);
        }
    }
}
