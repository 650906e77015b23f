/*
 * Converts values between unit strings: units that share a base unit are rescaled by their
 * factors, and different base units go through functions that subclasses register in Dict.
 */
namespace Elvadex.Common.Data {
    using System;
    using System.Collections.Generic;

    using Elvadex.Common.IO;

    public abstract class UnitConversionTable {

        /// <summary>
        /// Keyed first by source base unit and then by target base unit; each function takes a
        /// value in the source base unit and returns one in the target base unit.
        /// </summary>
        protected Dictionary<string, Dictionary<string, Func<double, double>>> Dict = new Dictionary<string, Dictionary<string, Func<double, double>>>();

        public string Convert(string valueToConvert, string fromUnitString, string toUnitString) {
            // Parses, converts and formats through Utils, then appends the target unit string to
            // the number.
            return Utils.DoubleToString(Convert(Utils.StringToDouble(valueToConvert), fromUnitString, toUnitString)) + toUnitString;
        }

        public double Convert(double valueToConvert, string fromUnitString, string toUnitString) {

            if (fromUnitString == toUnitString) {
                return valueToConvert;
            }

            // Factors of each unit string relative to UnitScale.ONE, used to move values into and
            // out of their base units.
            double from = UnitConversions.Convert(fromUnitString, UnitScale.ONE);
            double to = UnitConversions.Convert(toUnitString, UnitScale.ONE);

            // for example linear convert ohm to kohm.
            string fromUnit = UnitConversions.GetBaseUnitString(fromUnitString);
            string toUnit = UnitConversions.GetBaseUnitString(toUnitString);
            if (fromUnit == toUnit) {
                // Example: with factors of 1 and 1000, 2500 becomes 2500 * 1 / 1000 = 2.5.
                return (valueToConvert * from / to);
            }

            // for example convert distance into step time.
            if (Dict.ContainsKey(fromUnit)) {
                Dictionary<string, Func<double, double>> temp = Dict[fromUnit];
                if (temp.ContainsKey(toUnit)) {
                    // The value is scaled into the source base unit, mapped, then divided by the
                    // target factor to reach the requested scale.
                    return temp[toUnit](valueToConvert * from) / to;
                }
            }

            throw new System.ArgumentException("Unable to convert from " + fromUnitString + " to " + toUnitString);
        }
    }
}
