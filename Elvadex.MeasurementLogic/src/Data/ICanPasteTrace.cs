/*
 * Reports whether a paste is allowed into a given measurement position of XYDataSeries data.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Data
{
    public interface ICanPasteTrace
    {
        bool CanPaste(MeasurementPositionData<XYDataSeries> position);
    }
}
