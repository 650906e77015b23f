/*
 * Callback receiving one DistanceMagnitude value, named as the height reached.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic
{
    public delegate void HeightDataHandler(DistanceMagnitude heightReached);
}
