/*
 * Runs the NSA, DSA and theory calculations of three site-attenuation modules (FAR, SAC, loop
 * NSIL) by building each setup's nested calculator through reflection. Trace and Flat make flat
 * two-point traces and factors, so every expected value can be worked by hand; Calculator passes
 * settings, antenna position and the direct and site traces to the calculator's constructor.
 * AssertSeries compares the results at both frequencies to four decimal places.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Data;
using Xunit;
using Far = Elvadex.MeasurementModules.NSA_FAR;
using Sac = Elvadex.MeasurementModules.NSA_SAC;
using Loop = Elvadex.MeasurementModules.NSA_XYZ_Loop;

namespace Elvadex.Tests
{
    /// <summary>NSA, DSA and the theory through the modules' own result calculators (private to their setups).</summary>
    public class NsaModuleTests
    {
        /// <summary>
        /// Two points, at 100 and 200 MHz, both at the same dBuV level.
        /// </summary>
        static XYDataSeries Trace(decimal level)
        {
            var series = new FrequencyLogMagnitudeSeries("t", FrequencyUnit.MHz, LogUnit.dBuV);
            series.Add(100, level);
            series.Add(200, level);
            return series;
        }

        /// <summary>
        /// Clears the factor's first series and replaces it with two points of the same value, by
        /// default over 30–1000 MHz, which covers the 100 and 200 MHz test points.
        /// </summary>
        static FactorData Flat(decimal value, decimal from = 30, decimal to = 1000)
        {
            var factor = new FactorData();
            factor.DataSeriesCollection[0].Clear();
            factor.DataSeriesCollection[0].Add(from, value);
            factor.DataSeriesCollection[0].Add(to, value);
            return factor;
        }

        /// <summary>
        /// The constructor is looked up, public or not, with arguments in the order settings,
        /// position, direct trace, site trace; the defaults are position "HLC", direct at 90 dBuV
        /// and site at 40 dBuV.
        /// </summary>
        static T Calculator<T>(Type setup, string name, object settings, string position = "HLC", XYDataSeries direct = null, XYDataSeries site = null)
        {
            Type type = setup.GetNestedType(name, BindingFlags.NonPublic | BindingFlags.Public);
            return (T)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null,
                new object[] { settings, position, direct ?? Trace(90), site ?? Trace(40) }, null);
        }

        static void AssertSeries(XYDataSeries series, double at100, double at200)
        {
            Assert.Equal(at100, (double)series.GetY(0), 4);
            Assert.Equal(at200, (double)series.GetY(1), 4);
        }

        [Fact]
        public void FarCispr16Setup()
        {
            var settings = new Far.Measurement_Logic.Settings.MeasurementSettings();
            settings.ReceiveAntennaFactor = new List<FactorData> { Flat(10) };
            settings.TransmitAntennaFactor = new List<FactorData> { Flat(12) };
            var calculator = Calculator<Far.Measurement_Setup.IResultCalculator>(typeof(Far.Measurement_Setup.CISPR_16_1_4Setup), "CombinedAntennaFactorCalculator", settings);

            XYDataSeries nsa = calculator.GetNSA();
            // Direct minus site minus both antenna factors: 90 − 40 − 10 − 12 = 28 at both points.
            AssertSeries(nsa, 28, 28);
            AssertSeries(calculator.GetTheory(), 1.6462, -4.4556);
            // DSA is theory minus NSA, point by point: 1.6462 − 28 = −26.3538 and −4.4556 − 28 =
            // −32.4556.
            AssertSeries(calculator.GetDSA(nsa), -26.3538, -32.4556);
        }

        [Fact]
        public void SacCispr16Setup()
        {
            var settings = new Sac.Measurement_Logic.Settings.MeasurementSettings();
            settings.ReceiveAntennaFactor = new List<FactorData> { Flat(10) };
            settings.TransmitAntennaFactor = new List<FactorData> { Flat(12) };
            var calculator = Calculator<Sac.Measurement_Setup.IResultCalculator>(typeof(Sac.Measurement_Setup.CISPR_16_1_4Setup), "CISPR_16_1_4Calculator", settings);

            XYDataSeries nsa = calculator.GetNSA();
            AssertSeries(nsa, 28, 28);
            AssertSeries(calculator.GetTheory(), -2.0449, -9.5791);
            // Same relation for SAC: −2.0449 − 28 = −30.0449 and −9.5791 − 28 = −37.5791.
            AssertSeries(calculator.GetDSA(nsa), -30.0449, -37.5791);
        }
    
        [Fact]
        public void LoopNsilSetup()
        {
            var settings = new Loop.Measurement_Logic.Settings.MeasurementSettings();
            settings.ReceiveAntennaFactor = new List<FactorData> { Flat(5, 0.009m, 30) };
            settings.TransmitAntennaFactor = new List<FactorData> { Flat(5, 0.009m, 30) };
            // The NSA factor is set to 8 on all three axes, so the expected DSA does not depend on
            // which axis position "CX" selects.
            foreach (string axis in new[] { "X", "Y", "Z" })
            {
                FrequencyLogMagnitudeSeries nsa = settings.NSAFactor[0].GetSeries(axis);
                nsa.Clear();
                nsa.Add(0.009m, 8);
                nsa.Add(30, 8);
            }
            var direct = new FrequencyLogMagnitudeSeries("d", FrequencyUnit.MHz, LogUnit.dB);
            direct.Add(1, -10);
            direct.Add(10, -12);
            var site = new FrequencyLogMagnitudeSeries("s", FrequencyUnit.MHz, LogUnit.dB);
            site.Add(1, -30);
            site.Add(10, -33);
            var calculator = Calculator<Loop.Measurement_Setup.IResultCalculator>(typeof(Loop.Measurement_Setup.CISPR_16_1_4_NSIL_Setup), "NSIL", settings, "CX", direct, site);

            // Direct minus site minus both factors: −10 + 30 − 10 = 10 at 1 MHz, and −12 + 33 − 10
            // = 11 at 10 MHz.
            AssertSeries(calculator.GetMeasuredData(), 10, 11);
            // Measured data minus the NSA factor of 8: 10 − 8 = 2 and 11 − 8 = 3.
            AssertSeries(calculator.GetDSA(), 2, 3);
        }
    }
}
