/*
 * Converts between watts and dBm, and rescales values between units that differ only by an SI
 * prefix, which is found by reading the first character of the unit text as a UnitScale name.
 */
namespace Elvadex.Common.Data
{
	using System;
	using Elvadex.Common.IO;

    public class UnitConversions
	{
		static public double WattTodBm(double value)
		{
			// 0 W is reported as 0 dBm instead of the negative infinity Log10 would give; 0.001 W
			// also gives 0 dBm, and 1 W gives 30.
			if (value == 0) {
				return 0;
			} else {
                return 10 * Math.Log10(value / 0.001);
            }
		}

		static public double dBToWatt(double value)
		{
			return Math.Pow(10, value / 10) * 0.001;

		}

		static public string Convert(string valueToConvert, string fromUnitString, string toUnitString)
		{
			string fromUnitBase = GetBaseUnitString(fromUnitString);
			string toUnitBase = GetBaseUnitString(toUnitString);
			if (!fromUnitBase.Equals(toUnitBase))
			{
				throw new ArgumentException("Units are not identical.");
			}

			// For "kHz" to "MHz" both bases are "Hz" and the multiplier is 1e3/1e6, so "500"
			// becomes "0.5".
			double multiplier = Convert(fromUnitString, ParseUnitScale(toUnitString));

			return Utils.DoubleToString(Utils.StringToDouble(valueToConvert) * multiplier);
		}

		public static double Convert(string unit, UnitScale scale)
		{
			double multiplierFrom = GetUnitScaleMultiplier(ParseUnitScale(unit));
			double multiplierTo = GetUnitScaleMultiplier(scale);

			return multiplierFrom / multiplierTo;
		}

		public static UnitScale ParseUnitScale(string unit)
		{
			UnitScale result;
			// Single-character units such as "m" or "s" have no prefix, and dB-based units are
			// skipped so that "dBm" is not read as deci-Bm.
			if (!String.IsNullOrEmpty(unit) && unit.Length > 1 && !unit.StartsWith("dB") && Enum.TryParse(unit.Substring(0, 1), out result))
			{
				return result;
			}
			return UnitScale.ONE;
		}

		public static string GetBaseUnitString(string unit)
		{
			UnitScale scale = ParseUnitScale(unit);
			if (scale == UnitScale.ONE)
			{
				return unit;
			}
			else
			{
				return unit.Substring(1);
			}
		}

		public static double GetUnitScaleMultiplier(UnitScale unitScale)
		{
			switch (unitScale)
			{
				case UnitScale.p:
					return 1e-12;
				case UnitScale.n:
					return 1e-9;
				case UnitScale.µ:
				case UnitScale.u:
					return 1e-6;
				case UnitScale.m:
					return 1e-3;
				case UnitScale.c:
					return 1e-2;
				case UnitScale.d:
					return 1e-1;
				case UnitScale.k:
					return 1e+3;
				case UnitScale.M:
					return 1e+6;
				case UnitScale.G:
					return 1e+9;
				default:
					return 1;
			}
		}
	}
}
