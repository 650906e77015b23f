/*
 * Holds an E1 field-strength series and a limiting branch name, and supplies a list of power
 * series for the calculation.
 */
using Elvadex.Common.Data;
using System.Collections.Generic;

namespace Elvadex.MeasurementLogic.Procedures
{
    public interface ICellFieldStrengthLimitsCalculationData
    {
        FrequencyFieldStrengthDataSeries E1 { get; set; }

        string LimitingBranchName { get; set; }

        List<FrequencyLogMagnitudeSeries> GetPowerSeries();
    }
}
