/*
 * Stores six frequency series (P6, P3, P3amp, P2, P1 and P1sg) as settable properties behind
 * ICellPowerLimitCalculationData, with no logic beyond storage. GetPowerSeries returns all six in
 * a single list.
 */
using Elvadex.Common.Data;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Elvadex.MeasurementLogic.Procedures
{
    public class TemCellPowerLimitLimitsCalculationData : ICellPowerLimitCalculationData

    {
        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TemCellPowerLimitLimitsCalculationData()
        {

        }
        #endregion
        public FrequencyLogMagnitudeSeries P6 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public FrequencyLogMagnitudeSeries P3 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public FrequencyLogMagnitudeSeries P3amp { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public FrequencyLogMagnitudeSeries P2 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public FrequencyLogMagnitudeSeries P1 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public FrequencyLogMagnitudeSeries P1sg { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<FrequencyLogMagnitudeSeries> GetPowerSeries()
        {
            // Builds a new list on each call, in the same order as the property declarations,
            // holding the values present at call time. Assigning a property later does not change
            // a list that was already returned.
            return new List<FrequencyLogMagnitudeSeries> { P6, P3, P3amp, P2, P1, P1sg };
        }
    }
}
