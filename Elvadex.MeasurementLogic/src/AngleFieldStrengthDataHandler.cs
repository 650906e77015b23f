/*
 * Callback receiving a params batch of AngleFieldStrengthItem values, possibly empty.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic
{
    public delegate void AngleFieldStrengthItemDataHandler(params AngleFieldStrengthItem[] data);
}
