/*
 * Supplies the list of power series that a cell power limit calculation uses.
 */
using Elvadex.Common.Data;
using System.Collections.Generic;

namespace Elvadex.MeasurementLogic.Procedures
{
    public interface ICellPowerLimitCalculationData
    {
        List<FrequencyLogMagnitudeSeries> GetPowerSeries();
    }
}
