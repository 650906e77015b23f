/*
 * Returns a FrequencyLogMagnitudeSeries from the position data of any INamed type.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Data
{
    public interface IDataSeriesGetter<T> where T : INamed
    {
        FrequencyLogMagnitudeSeries GetSeries(MeasurementPositionData<T> positionData);
    }
}
