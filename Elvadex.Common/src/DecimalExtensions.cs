using Elvadex.Common.IO;

namespace Elvadex.Common
{
    public static class DecimalExtensions
    {
        public static string ToDotValueString(this decimal? value)
        {
            return Utils.ValueToString(value);
        }
    }

    public static class DoubleExtensions
    {
        public static string ToDotValueString(this double? value)
        {
            return Utils.ValueToString(value);
        }
    }

    public static class FloatExtensions
    {
        public static string ToDotValueString(this float? value)
        {
            // The float is widened to double first. Widening keeps its binary value, so 0.1f
            // arrives as about 0.10000000149. Null stays null.
            return Utils.ValueToString(value != null ? (double?)value : null);
        }
    }
}
