/*
 * Callback delivering a params batch of frequency log-magnitude items, possibly empty.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic
{
    public delegate void SweepDataHandler(params FrequencyLogMagnitudeItem[] data);
}
