/*
 * Returns the second character of a position ID as a one-character string.
 */
namespace Elvadex.MeasurementLogic.Data
{
    public class NSAXYZLoopPositionUtils
    {
        public static string GetCoordinate(string posId)
        {
            return posId.Substring(1,1);
        }
    }
}
