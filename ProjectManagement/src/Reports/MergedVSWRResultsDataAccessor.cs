/*
 * Merged VSWR results accessor that reports one uncertainty entry per position and passes null as
 * the merged base's fourth argument.
 */
using System;
using System.Collections.Generic;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules;
using Elvadex.ProjectManagement.Data;

namespace Elvadex.ProjectManagement.Reports
{
    public class MergedVSWRResultsDataAccessor : MergedResultsDataAccessor
    {
        /// <summary>
        /// Equals the number of entries in PositionsData, so it is zero when there are no
        /// positions.
        /// </summary>
        public override int UncertaintiesCount 
        { 
            get
            {
                return PositionsData.Count;
            }
        }

        public MergedVSWRResultsDataAccessor(OrderDetailDir orderDetailDir, List<MeasurementModule> modules,
            Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> resultDataGetter)
            : base(orderDetailDir, modules, resultDataGetter, null)
        {
        }
    }
}
