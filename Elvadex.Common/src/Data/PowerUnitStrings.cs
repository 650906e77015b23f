/*
 * Maps power unit text to PowerUnit and back; parsing accepts both "uW" and "µW", while formatting
 * always writes "µW".
 */
namespace Elvadex.Common.Data
{
    using System;

    public static class PowerUnitStrings
    {
        public static PowerUnit Parse(string val)
        {
            if (val != null)
            {
                // Surrounding whitespace is ignored but case is not, so " mW " parses as mW, "MW"
                // means megawatt and "mw" falls through to None.
                val = val.Trim();
				switch (val)
                {
                    case "uW":
                    case "µW":
                        return PowerUnit.uW;
                    case "mW":
                        return PowerUnit.mW;
                    case "W":
                        return PowerUnit.W;
                    case "kW":
                        return PowerUnit.kW;
                    case "MW":
                        return PowerUnit.MW;
                    default:
                        break;
                }
            }
            return PowerUnit.None;
        }

        public static string ToString(PowerUnit unit)
        {
            switch (unit)
            {
                case PowerUnit.uW:
                    return "µW";
                case PowerUnit.mW:
                    return "mW";
                case PowerUnit.W:
                    return "W";
                case PowerUnit.kW:
                    return "kW";
                case PowerUnit.MW:
                    return "MW";
                default:
                    // Members without a symbol, such as None, are written by their enum name.
                    return unit.ToString();
            }
        }
    }
}
