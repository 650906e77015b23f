/*
 * Callback receiving a params batch of AngleUnitLessItem values, possibly empty.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic
{
    public delegate void AngleUnitLessDataHandler(params AngleUnitLessItem[] data);
}
