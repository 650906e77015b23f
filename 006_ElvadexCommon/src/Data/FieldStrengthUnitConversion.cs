namespace Elvadex.Common.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public static class FieldStrengthUnitConversion
	{
	    private static readonly CTable _convertor = null;

		static FieldStrengthUnitConversion()
		{
			_convertor = new CTable();
		}

		public static decimal? Convert(FieldStrengthMagnitude value, FieldStrengthUnit toUnit)
		{
			FieldStrengthUnit fromUnit = value.Unit;
			if (fromUnit == toUnit)
			{
				return value.Value;
			}

			// Percent has no physical conversion, so it is rejected before the table lookup.
			if (fromUnit == FieldStrengthUnit.perc || toUnit == FieldStrengthUnit.perc)
			{
				throw new ArgumentException("Unable to convert " + fromUnit.ToString() + " to " + toUnit.ToString());
			}

			string from = fromUnit.ToText();
			string to = toUnit.ToText();

            // The table works in double, so the round trip through decimal can lose precision. It
            // can also throw OverflowException for results outside decimal range.
            return System.Convert.ToDecimal(_convertor.Convert(System.Convert.ToDouble(value.Value), from, to));
        }

		private class CTable : UnitConversionTable
		{
			/// <summary>
			/// V5 is used as the free-space wave impedance in ohms: E = H·V5 and S = E²/V5. V7
			/// converts A/m to T.
			/// </summary>
			private const double V5 = 376.73031346177066;
			private const double V6 = 8.854187817E-12;
			private const double V7 = 1.2566370614359173E-06;

			public CTable()
			{
				Dict.Add("A/m", new Dictionary<string, Func<double, double>> {
					{ "V/m", x => {
						return x * V5;
					} },
					{ "T", x => {
						return x * V7;
					} },
					{ "W/cm²", x => {
						// Power density in W/m² is H²·Z0. Dividing by 10000 gives W/cm².
						return x*x*V5/10000;
					}},
					{ "W/m²", x => {
						return x*x*V5;
					}},
					{ "G", x => {
						return x*V7*10000;
					}},
					{ "Oe", x => {
						return x*V7*1E+4;
					}},
					{ "dBµA/m", x => {
						return 20*Math.Log10(x/1E-6);
					}},
				});

				Dict.Add("V/m", new Dictionary<string, Func<double, double>> {
					{ "A/m", x => {
						return x/V5;
					} },
					{ "T", x => {
						return x*V7/V5;
					} },
					{ "W/cm²", x => {
						return Math.Pow(x,2)/V5/10000;
					}},
					{ "W/m²", x => {
						return x*x/V5;
					}},
					{ "G", x => {
						return x*V7*10000/V5;
					}},
					{ "dBµV/m", x => {
						// This gives dB relative to 1 µV/m. For example, 1 V/m gives 20·log10(1e6)
						// = 120.
						return 20*Math.Log10(x/1E-6);
					}},
					{ "Oe", x => {
						return x/V5*V7*1E+4;
					}},
				});

				Dict.Add("dBµV/m", new Dictionary<string, Func<double, double>> {
					{ "V/m", x => {
						return 1E-06*Math.Pow(10,(x/20));
					} },
				});

				Dict.Add("T", new Dictionary<string, Func<double, double>> {
					{ "A/m", x => {
						return x/V7;
					} },
					{ "V/m", x => {
						return x/V7*V5;
					} },
					{ "W/cm²", x => {
						return Math.Pow(x/V7,2)*V5/10000;
					}},
					{ "W/m²", x => {
						return Math.Pow(x/V7,2)*V5;
					}},
					{ "G", x => {
						return x*10000;
					}},
					{ "Oe", x => {
						return x*10000;
					}},
				});

				Dict.Add("W/cm²", new Dictionary<string, Func<double, double>> {
					{ "A/m", x => {
						// W/cm² is scaled by 10·1000 = 1e4 to W/m² before E = √(S·Z0). For
						// example, 1 W/cm² gives √(1e4·376.73) ≈ 1941 V/m.
						return Math.Sqrt(10*x*V5*1000)/V5;
					} },
					{ "V/m", x => {
						return Math.Sqrt(10*x*V5*1000);
					} },
					{ "T", x => {
						return Math.Sqrt(x*10/V5*1000)*V7;
					} },
					{ "W/m²", x => {
						return x*1E+4;
					}},
					{ "G", x => {
						return Math.Sqrt(x*10/V5*1000)*V7*1E+4;
					}},
				});

				Dict.Add("W/m²", new Dictionary<string, Func<double, double>> {
					{ "A/m", x => {
						return Math.Sqrt(x*V5)/V5;
					} },
					{ "V/m", x => {
						return Math.Sqrt(x*V5);
					} },
					{ "T", x => {
						return Math.Sqrt(x/V5)*V7;
					} },
					{ "W/cm²", x => {
						return x/10/1000;
					}},
					{ "G", x => {
						return Math.Sqrt(x/V5)*V7*10000;
					}},
				});

				Dict.Add("G", new Dictionary<string, Func<double, double>> {
					{ "A/m", x => {
						return x/V7/10000;
					} },
					{ "V/m", x => {
						return x/V7*V5/10000;
					} },
					{ "T", x => {
						return x/10000;
					} },
					{ "W/cm²", x => {
						return Math.Pow(x/V7/10000,2)*V5/10/1000;
					}},
					{ "W/m²", x => {
						return Math.Pow(x/V7/10000,2)*V5;
					}},
					{ "Oe", x => {
						return x;
					}},
				});

				// 1 Oe is the field of 1 G in vacuum: 1E-4 T, 1000/(4π) A/m.
				Dict.Add("Oe", new Dictionary<string, Func<double, double>> {
					{ "A/m", x => {
						return x*1E-4/V7;
					} },
					{ "V/m", x => {
						return x*1E-4/V7*V5;
					} },
					{ "T", x => {
						return x*1E-4;
					} },
					{ "G", x => {
						return x;
					}},
				});

				Dict.Add("dBµA/m", new Dictionary<string, Func<double, double>> {
					{ "A/m", x => {
						return 1E-06*Math.Pow(10,(x/20));
					} },
				});
			}
		}
	}
}
