/*
 * Typed accessor exposing a settable FactorDataGeneric over a series type based on XYDataSeries.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Data
{
    public interface FactorDataGenericAccessor<T> where T : XYDataSeries
    {
        FactorDataGeneric<T> FactorData { get; set; }
    }
}
