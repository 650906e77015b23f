/*
 * Converts field strength values between magnetic, electric, flux density, power density and
 * dB-scaled units, using a table of formulas for each pair that is built once in the static
 * constructor. Convert returns the value unchanged when the units match and rejects percent.
 * Otherwise it passes the value as a double, together with both units' text names, to the table
 * and turns the result back into a decimal.
 */
namespace Elvadex.Common.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public static class FieldStrengthUnitConversion
	{
	    private static readonly ConversionTable _convertor = null;

		static FieldStrengthUnitConversion()
		{
			_convertor = new ConversionTable();
		}

		public static decimal? Convert(FieldStrengthMagnitude value, FieldStrengthUnit toUnit)
		{
			FieldStrengthUnit fromUnit = value.Unit;
			// The early return keeps a null Value and skips the double round trip, so same-unit
			// requests keep full decimal precision.
			if (fromUnit == toUnit)
			{
				return value.Value;
			}

			// Percent has no entry in the table, so any pair involving it is rejected here with an
			// ArgumentException.
			if (fromUnit == FieldStrengthUnit.perc || toUnit == FieldStrengthUnit.perc)
			{
				throw new ArgumentException("Unable to convert " + fromUnit.ToString() + " to " + toUnit.ToString());
			}

			string from = fromUnit.ToText();
			string to = toUnit.ToText();

            // The table works in double, so the value makes a round trip through double; a result
            // that is infinite, NaN or beyond decimal's range makes ToDecimal throw an
            // OverflowException.
            return System.Convert.ToDecimal(_convertor.Convert(System.Convert.ToDouble(value.Value), from, to));
        }

		private class ConversionTable : UnitConversionTable
		{
			/// <summary>
			/// E = H·FreeSpaceImpedance (ohms), S = E²/FreeSpaceImpedance and B = H·VacuumPermeability.
			/// </summary>
			private const double FreeSpaceImpedance = 376.73031346177066;
			private const double VacuumPermittivity = 8.854187817E-12;
			private const double VacuumPermeability = 1.2566370614359173E-06;

			/// <summary>
			/// Each outer key is a source unit's text and each inner key a target unit's text,
			/// mapped to the formula for that pair; for example, 1 A/m gives 376.73 V/m, and 1 V/m
			/// gives 1/376.73 ≈ 0.002654 W/m².
			/// </summary>
			public ConversionTable()
			{
				Dict.Add("A/m", new Dictionary<string, Func<double, double>> {
					{ "V/m", x => {
						return x * FreeSpaceImpedance;
					} },
					{ "T", x => {
						return x * VacuumPermeability;
					} },
					{ "W/cm²", x => {
						// Power density from H is H²·Z in W/m², divided by 10000 for W/cm², so 1
						// A/m gives about 376.73 W/m², or 0.0377 W/cm².
						return x*x*FreeSpaceImpedance/10000;
					}},
					{ "W/m²", x => {
						return x*x*FreeSpaceImpedance;
					}},
					{ "G", x => {
						return x*VacuumPermeability*10000;
					}},
					{ "Oe", x => {
						return x*VacuumPermeability*1E+4;
					}},
					{ "dBµA/m", x => {
						// dBµA/m is 20·log10 of the value in µA/m: 1 A/m gives 20·log10(1E6) =
						// 120, zero gives negative infinity and a negative input gives NaN.
						return 20*Math.Log10(x/1E-6);
					}},
				});

				Dict.Add("V/m", new Dictionary<string, Func<double, double>> {
					{ "A/m", x => {
						return x/FreeSpaceImpedance;
					} },
					{ "T", x => {
						return x*VacuumPermeability/FreeSpaceImpedance;
					} },
					{ "W/cm²", x => {
						return Math.Pow(x,2)/FreeSpaceImpedance/10000;
					}},
					{ "W/m²", x => {
						return x*x/FreeSpaceImpedance;
					}},
					{ "G", x => {
						return x*VacuumPermeability*10000/FreeSpaceImpedance;
					}},
					{ "dBµV/m", x => {
						return 20*Math.Log10(x/1E-6);
					}},
					{ "Oe", x => {
						return x/FreeSpaceImpedance*VacuumPermeability*1E+4;
					}},
				});

				// The dB form converts back only to its linear unit: 120 dBµV/m gives 1E-6·10^6 =
				// 1 V/m.
				Dict.Add("dBµV/m", new Dictionary<string, Func<double, double>> {
					{ "V/m", x => {
						return 1E-06*Math.Pow(10,(x/20));
					} },
				});

				Dict.Add("T", new Dictionary<string, Func<double, double>> {
					{ "A/m", x => {
						return x/VacuumPermeability;
					} },
					{ "V/m", x => {
						return x/VacuumPermeability*FreeSpaceImpedance;
					} },
					{ "W/cm²", x => {
						return Math.Pow(x/VacuumPermeability,2)*FreeSpaceImpedance/10000;
					}},
					{ "W/m²", x => {
						return Math.Pow(x/VacuumPermeability,2)*FreeSpaceImpedance;
					}},
					{ "G", x => {
						// 1 T equals 10000 G, and G and Oe are treated here as equal in number.
						return x*10000;
					}},
					{ "Oe", x => {
						return x*10000;
					}},
				});

				Dict.Add("W/cm²", new Dictionary<string, Func<double, double>> {
					{ "A/m", x => {
						return Math.Sqrt(10*x*FreeSpaceImpedance*1000)/FreeSpaceImpedance;
					} },
					{ "V/m", x => {
						// W/cm² is first scaled to W/m² by 10·1000 = 1E4, and then E = √(S·Z); 1
						// W/cm² gives √3767303 ≈ 1941 V/m.
						return Math.Sqrt(10*x*FreeSpaceImpedance*1000);
					} },
					{ "T", x => {
						return Math.Sqrt(x*10/FreeSpaceImpedance*1000)*VacuumPermeability;
					} },
					{ "W/m²", x => {
						return x*1E+4;
					}},
					{ "G", x => {
						return Math.Sqrt(x*10/FreeSpaceImpedance*1000)*VacuumPermeability*1E+4;
					}},
				});

				Dict.Add("W/m²", new Dictionary<string, Func<double, double>> {
					{ "A/m", x => {
						return Math.Sqrt(x*FreeSpaceImpedance)/FreeSpaceImpedance;
					} },
					{ "V/m", x => {
						return Math.Sqrt(x*FreeSpaceImpedance);
					} },
					{ "T", x => {
						return Math.Sqrt(x/FreeSpaceImpedance)*VacuumPermeability;
					} },
					{ "W/cm²", x => {
						return x/10/1000;
					}},
					{ "G", x => {
						return Math.Sqrt(x/FreeSpaceImpedance)*VacuumPermeability*10000;
					}},
				});

				Dict.Add("G", new Dictionary<string, Func<double, double>> {
					{ "A/m", x => {
						return x/VacuumPermeability/10000;
					} },
					{ "V/m", x => {
						return x/VacuumPermeability*FreeSpaceImpedance/10000;
					} },
					{ "T", x => {
						return x/10000;
					} },
					{ "W/cm²", x => {
						return Math.Pow(x/VacuumPermeability/10000,2)*FreeSpaceImpedance/10/1000;
					}},
					{ "W/m²", x => {
						return Math.Pow(x/VacuumPermeability/10000,2)*FreeSpaceImpedance;
					}},
					{ "Oe", x => {
						return x;
					}},
				});

				// 1 Oe is the field of 1 G in vacuum: 1E-4 T, 1000/(4π) A/m.
				Dict.Add("Oe", new Dictionary<string, Func<double, double>> {
					{ "A/m", x => {
						return x*1E-4/VacuumPermeability;
					} },
					{ "V/m", x => {
						return x*1E-4/VacuumPermeability*FreeSpaceImpedance;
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
