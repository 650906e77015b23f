/*
 * Pastes into the given measurement position of XYDataSeries data.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Data
{
    public interface IPasteTrace
    {
        void Paste(MeasurementPositionData<XYDataSeries> position);
    }
}
