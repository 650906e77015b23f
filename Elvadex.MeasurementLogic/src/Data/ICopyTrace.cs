/*
 * Copies the chosen traces of a position; the params array of traces may be empty.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Data
{
    public interface ICopyTrace
    {
        void Copy(MeasurementPositionData<XYDataSeries> position, params MeasurementPositionTraceData<XYDataSeries>[] traces);
    }
}
