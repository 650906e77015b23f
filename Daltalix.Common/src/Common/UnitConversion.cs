using System.Collections.Generic;

namespace Daltalix.Common
{
    /// <summary>
    /// Unit names used in the device descriptions, and the conversion between units of one
    /// quantity. The basic units, in which values are handed to the drivers, are MHz, s and cm.
    /// </summary>
    public static class UnitConversion
    {
        public const string FREQUENCY_UNIT = "MHz";
        public const string DBM_UNIT = "dBm";
        public const string DB_UNIT = "dB";
        public const string PERCENT_UNIT = "%";

        // Basic unit of each unit's quantity (MHz, s, cm) and the unit's size in the SI unit
        // (Hz, s, m). Other units (dBm, dB, %) are basic and SI units of their own.
        private static readonly Dictionary<string, KeyValuePair<string, double>> units = new Dictionary<string, KeyValuePair<string, double>>
        {
            { "Hz", new KeyValuePair<string, double>(FREQUENCY_UNIT, 1) },
            { "kHz", new KeyValuePair<string, double>(FREQUENCY_UNIT, 1e3) },
            { "MHz", new KeyValuePair<string, double>(FREQUENCY_UNIT, 1e6) },
            { "GHz", new KeyValuePair<string, double>(FREQUENCY_UNIT, 1e9) },
            { "ns", new KeyValuePair<string, double>("s", 1e-9) },
            { "us", new KeyValuePair<string, double>("s", 1e-6) },
            { "ms", new KeyValuePair<string, double>("s", 1e-3) },
            { "s", new KeyValuePair<string, double>("s", 1) },
            { "mm", new KeyValuePair<string, double>("cm", 1e-3) },
            { "cm", new KeyValuePair<string, double>("cm", 1e-2) },
            { "m", new KeyValuePair<string, double>("cm", 1) },
        };

        /// <summary>
        /// Converts a value to the basic unit of its quantity, e.g. 10 kHz to 0.01 MHz or 100 ms to
        /// 0.1 s; unit is set to the basic unit.
        /// </summary>
        public static double ToBasicUnit(double value, ref string unit)
        {
            KeyValuePair<string, double> basic;
            if (unit == null || !units.TryGetValue(unit, out basic))
                return value;
            value = value * basic.Value / units[basic.Key].Value;
            unit = basic.Key;
            return value;
        }

        /// <summary>
        /// Converts a value to the SI unit of its quantity, e.g. 100 MHz to 100000000 (Hz).
        /// </summary>
        public static double ToSIUnit(double value, string unit)
        {
            KeyValuePair<string, double> basic;
            return unit != null && units.TryGetValue(unit, out basic) ? value * basic.Value : value;
        }

        /// <summary>
        /// Converts a value from one unit to another of the same quantity. A value without a unit is
        /// taken as already being in the target unit. Returns false when the units cannot be
        /// converted.
        /// </summary>
        public static bool TryConvert(double value, string fromUnit, string toUnit, out double result)
        {
            result = value;
            if (string.IsNullOrEmpty(fromUnit) || fromUnit == toUnit)
                return true;
            KeyValuePair<string, double> from, to;
            if (toUnit == null || !units.TryGetValue(fromUnit, out from) || !units.TryGetValue(toUnit, out to) || from.Key != to.Key)
                return false;
            result = value * from.Value / to.Value;
            return true;
        }
    }
}
