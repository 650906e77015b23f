/*
 * Stores the frequency series P2, P3 and P4, the field-strength series E1 and a branch name as
 * settable properties behind ICellFieldStrengthLimitsCalculationData. Nothing is computed here:
 * callers assign the properties, and GetPowerSeries gathers the three FrequencyLogMagnitudeSeries
 * into one list.
 */
using Elvadex.Common.Data;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Elvadex.MeasurementLogic.Procedures
{
    public class TEMCellFieldstrengthLimitsCalculationData : ICellFieldStrengthLimitsCalculationData
    {
        #region Constructors

        /// <summary>
        /// NoInlining on the constructor and every accessor keeps each one a separate call that the
        /// JIT does not inline.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TEMCellFieldstrengthLimitsCalculationData()
        {

        }
        #endregion
        public FrequencyLogMagnitudeSeries P2 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public FrequencyLogMagnitudeSeries P3 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public FrequencyLogMagnitudeSeries P4 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public FrequencyFieldStrengthDataSeries E1 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public string LimitingBranchName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<FrequencyLogMagnitudeSeries> GetPowerSeries()
        {
            // Builds a new list on each call in the order P2, P3, P4, holding the values present
            // at call time, so later assignments leave earlier lists unchanged.
            return new List<FrequencyLogMagnitudeSeries> { P2, P3, P4 };
        }
    }
}
