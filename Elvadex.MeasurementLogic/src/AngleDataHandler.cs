/*
 * Callback receiving one AngleMagnitude value, named as the angle reached.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic
{
    public delegate void AngleDataHandler(AngleMagnitude angleReached);
}
