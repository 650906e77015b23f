/*
 * Callback delivering a params batch of frequency unitless items, possibly empty.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic
{
    public delegate void FrequencyUnitLessDataHandler(params FrequencyUnitLessItem[] data);
}
