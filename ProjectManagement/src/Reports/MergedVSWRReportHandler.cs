/*
 * Builds a merged report handler whose single results accessor is a MergedVSWRResultsDataAccessor.
 * It reuses the base class's equipment merging and only swaps the accessor it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules;
using Elvadex.ProjectManagement.Data;

namespace Elvadex.ProjectManagement.Reports
{
    public class MergedVSWRReportHandler : MergedMeasurementModuleReportHandler
    {
        /// <summary>
        /// Goes through the base overload without the flag, so allowDifferentMeasurements is false.
        /// </summary>
        public MergedVSWRReportHandler(OrderDetailDir orderDetailDir, Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> resultDataGetter,
                                        params MeasurementModule[] modules) : base(orderDetailDir, resultDataGetter, modules) { }

        /// <summary>
        /// Ignores allowDifferentMeasurements and passes no MergeDataPolicy, unlike the base
        /// implementation.
        /// </summary>
        protected override MergedResultsDataAccessor CreateDataAccessor(OrderDetailDir orderDetailDir, Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> resultDataGetter, bool allowDifferentMeasurements, List<MeasurementModule> modules)
        {
            return new MergedVSWRResultsDataAccessor(orderDetailDir, modules.ToList(), resultDataGetter);
        }
    }
}
