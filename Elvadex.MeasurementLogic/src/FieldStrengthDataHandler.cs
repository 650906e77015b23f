/*
 * Callback delivering a params batch of frequency field-strength items, possibly empty.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic
{
    public delegate void FieldStrengthDataHandler(params FrequencyFieldStrengthItem[] data);
}
