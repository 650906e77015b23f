/*
 * Decodes a position ID by character position: the first character gives the polarization, the
 * second the height, and the first two together form the prefix.
 */
namespace Elvadex.MeasurementLogic.Data
{
    public class NSASACPositionUtils
    {
        public static string GetPolLevelPos(string posId)
        {
            return posId.Substring(0, 2);
        }

        public static string GetPolarization(string posId)
        {
            // Any other first character, including lowercase 'h', yields Vertical.
            if (posId[0] == 'H')
                return "Horizontal";
            else
                return "Vertical"; 
        }

        public static string GetHeight(string posId)
        {
            if (posId[1] == 'U')
                return "Upper";
            else
                return "Lower"; 
        }

    }
}
