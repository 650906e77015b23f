/*
 * Single-method contract that copies a measurement position of XYDataSeries data.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Data
{
    public interface ICopyPosition
    {
        void Copy(MeasurementPositionData<XYDataSeries> position);
    }
}
