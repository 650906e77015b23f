/*
 * Exercises the measurement calculations through xUnit facts, each building small series,
 * parameters or factor data in memory and checking one computed result against expected numbers.
 * Most facts use the Series helper to turn alternating x,y values into a series, pass two such
 * series to a static calculation, and read back Y values by index. Other facts parse tab-separated
 * frequency segment text, run settings checks that pass by not throwing, and round-trip factor
 * data through a temporary file. The copy/paste fact writes CopyPaste's static clipboard and reads
 * it back later in the same method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using Xunit;

namespace Elvadex.Tests
{
    public class MeasurementLogicTests
    {
        /// <summary>
        /// Builds a series from alternating x,y values, so Series(100, -10, 200, -12) yields the
        /// points (100, -10) and (200, -12); it expects an even number of values.
        /// </summary>
        static XYDataSeries Series(params decimal[] xy)
        {
            var series = new FrequencyLogMagnitudeSeries("s", FrequencyUnit.MHz, LogUnit.dBm);
            for (int i = 0; i < xy.Length; i += 2)
                series.Add(xy[i], xy[i + 1]);
            return series;
        }

        [Fact]
        public void TheoreticalSiteAttenuationOfFarAndSac()
        {
            // Far-field values at 100 and 1000 with distance 3 are checked to six decimals; the
            // SAC overload, given 100 and 3, then four zeros and 1, is expected to reduce to 32 -
            // 20·log10(100/3), about 1.542.
            Assert.Equal(1.646195216, ResultsCalculationNSA_FAR.ComputeNSATheo(100, 3), 6);
            Assert.Equal(-18.461272158, ResultsCalculationNSA_FAR.ComputeNSATheo(1000, 3), 6);
            Assert.Equal(32 - 20 * Math.Log10(100 / 3.0), ResultsCalculationNSA_SAC.ComputeNSATheo(100, 3, 0, 0, 0, 0, 1), 6);
        }

        [Fact]
        public void SiteVswrFromSweepsAtTwoDistances()
        {
            // Each sweep has one point at 1000, and the far one reads 1 dB lower; the far sweep
            // also sits 0.4 m further out.
            XYDataSeries near = Series(1000, -20), far = Series(1000, -21);
            near.Distance = new DistanceMagnitude(0, DistanceUnit.m);
            far.Distance = new DistanceMagnitude(0.4m, DistanceUnit.m);

            // The expected value pairs the argument 3 with the extra 0.4 m: 20·log10(3.4/3) ≈
            // 1.087, minus the 1 dB drop from -20 to -21, gives ≈ 0.087.
            XYDataSeries vswr = SiteVSWRComputations.ComputeVSWRResults("HLF", new List<XYDataSeries> { near, far }, 1, 3);
            Assert.Equal(20 * Math.Log10(3.4 / 3) - 1, (double)vswr.GetY(0), 5);
        }

        [Fact]
        public void DeviationFromReference()
        {
            // Expected values are first minus second, point by point: -10 - (-13) = 3 and -12 -
            // (-12.5) = 0.5.
            XYDataSeries deviation = ResultCalculation.CalculateDeviation(Series(100, -10, 200, -12), Series(100, -13, 200, -12.5m));
            Assert.Equal(new[] { 3m, 0.5m }, new[] { deviation.GetY(0), deviation.GetY(1) });
        }

        [Fact]
        public void CableLossModuleResults()
        {
            // With the flag true, the expected result is second minus first: 10 - (-10) = 20 and 8
            // - (-12) = 20.
            XYDataSeries gain = ResultCalculation.CalculateDeviation(Series(100, -10, 200, -12), Series(100, 10, 200, 8), true);
            Assert.Equal(new[] { 20m, 20m }, new[] { gain.GetY(0), gain.GetY(1) });
            // Only the first point is checked, where the inputs differ by 10 dB; the expected
            // 43.979... is numerically 20·log10(50) + 10.
            XYDataSeries impedance = ResultCalculation.CalculateTransferImpedance(Series(100, -20, 200, -20), Series(100, -10, 200, -14));
            Assert.Equal(43.9794000867204, (double)impedance.GetY(0), 6);
        }

        [Fact]
        public void ExperimentalModuleResults()
        {
            var trace = new FrequencyLogMagnitudeSeries("t", FrequencyUnit.MHz, LogUnit.dBuV);
            trace.Add(100, 40);
            trace.Add(200, 50);
            // Cable loss is given only at 50 and 300, so both trace points need interpolation: 1 +
            // 50/250 = 1.2 at 100 and 1 + 150/250 = 1.6 at 200, which, added to 40 and 50, give
            // 41.2 and 51.6.
            var cableLoss = new FactorData(FactorDataType.CableLossFactor);
            cableLoss.DataSeriesCollection[0].Add(50, 1);
            cableLoss.DataSeriesCollection[0].Add(300, 2);
            XYDataSeries level = ResultCalculation.ComputeLevel(trace, new List<FactorData> { cableLoss });
            Assert.Equal(new[] { 41.2m, 51.6m }, new[] { level.GetY(0), level.GetY(1) });

            // The expected factors equal the third argument plus first minus second: 5 - 20 + 30 =
            // 15 and 5 - 20 + 25 = 10.
            XYDataSeries antennaFactor = ResultCalculation.CalculateAntennaFactor(Series(100, -20, 200, -20), Series(100, -30, 200, -25), 5);
            Assert.Equal(new[] { 15m, 10m }, new[] { antennaFactor.GetY(0), antennaFactor.GetY(1) });
        }

        [Fact]
        public void FrequencySegmentsAreParsedFromText()
        {
            // A Start/Stop/Step header followed by CRLF rows gives one segment per data row, and
            // the stop keeps its own unit text, "1 GHz".
            FrequencySegments segments = FrequencySegments.Parse("Start\tStop\tStep\r\n30 MHz\t200 MHz\t10 MHz\r\n200 MHz\t1 GHz\t50 MHz");
            Assert.Equal(2, segments.Count);
            Assert.Equal("1 GHz", segments[1].Stop.ValueAsString);
            // A single-column frequency list still yields exactly one segment, not one per listed
            // frequency.
            Assert.Single(FrequencySegments.Parse("f [MHz]\r\n30\r\n40"));
            // For 1 to 5 MHz in 1 MHz steps, the list is expected to end exactly on the stop
            // value, 5.
            List<decimal> divided = FrequencySegments.Parse("Start\tStop\tStep\r\n1 MHz\t5 MHz\t1 MHz").GetFrequencies(FrequencyUnit.MHz, 0.1, new FrequencyMagnitude(10, FrequencyUnit.MHz));
            Assert.Equal(5m, divided[divided.Count - 1]);
        }

        [Fact]
        public void FieldStrengthLevelsAndLimits()
        {
            // A 0.3 dB variation in 0.1 dB steps is expected to give 7 segments, consistent with
            // levels from -0.3 to +0.3 dB, and a range top of 0.1·10^(0.3/20) ≈ 0.1035 V/m.
            var center = new FieldStrengthCenter(new FieldStrengthParameter("Center", "100 mV/m"),
                new LogMagnitudeParameter("Variation", new LogMagnitude(0.3m, LogUnit.dB), null, null), new LogMagnitudeParameter("Step", new LogMagnitude(0.1m, LogUnit.dB), null, null));
            Assert.Equal(7, center.GetSegments().Count);
            Assert.Equal(0.1 * Math.Pow(10, 0.3 / 20), (double)center.GetRange().Stop.Magnitude.GetValue(FieldStrengthUnit.Vperm), 6);

            // 300 / f^0.7 and 660 / f^0.7 V/m with f in MHz; the curves hold their frequencies in Hz.
            var icnirp = new ICNIRPParameter { ValueAsString = "E ICNIRP 2020 Gen. Pub." };
            // At 1 MHz, written here as 1000000 Hz, f^0.7 is 1, so each curve should read its bare
            // coefficient.
            Assert.Equal(300, (double)icnirp.Selected.GetYInterpolated(1000000, true, true), 0);
            // Assigning ValueAsString alone switches which curve Selected returns.
            icnirp.ValueAsString = "E ICNIRP 2020 Occ.";
            Assert.Equal(660, (double)icnirp.Selected.GetYInterpolated(1000000, true, true), 0);

            // A 50 % target of a 20 V/m curve is 10 V/m, inside a 1-100 V/m probe range.
            var curve = new FrequencyFieldStrengthDataSeries("c", FrequencyUnit.MHz, FieldStrengthUnit.Vperm);
            curve.Add(100, 20);
            curve.Add(200, 20);
            // No assertion follows; this check passes as long as CheckRange returns without
            // throwing.
            Elvadex.MeasurementLogic.Settings.SettingsCheck.CheckRange(new FieldStrengthMagnitude(50, FieldStrengthUnit.perc), curve, new Elvadex.Hardware.Drivers.Parameter.FieldStrengthRange("R",
                new FieldStrengthMagnitude(10, FieldStrengthUnit.Vperm), new FieldStrengthMagnitude(1, FieldStrengthUnit.Vperm), new FieldStrengthMagnitude(100, FieldStrengthUnit.Vperm)));

            // The same 10 V/m, plain and as an ICNIRP segment's percent, lies inside 1000-100000 mV/m
            // limits, so neither check warns.
            var segments = FrequencySegments.Parse("Start\tStop\tStep\r\n100 MHz\t200 MHz\t100 MHz");
            var target = new FieldStrengthParameter("Target", "50 %");
            FieldStrengthMagnitude min = new FieldStrengthMagnitude(1000, FieldStrengthUnit.mVperm), max = new FieldStrengthMagnitude(100000, FieldStrengthUnit.mVperm);
            Elvadex.MeasurementLogic.Settings.SettingsCheck.CheckTargetFieldstrengthRanges(min, max, target, curve, segments);
            // The segment now carries its own 50 % target, and the shared target is marked ICNIRP
            // before the second check.
            segments[0].Parameters = new List<IDeviceParameter> { new FieldStrengthParameter("Target", "50 %") };
            target.SpecialValue = "ICNIRP";
            Elvadex.MeasurementLogic.Settings.SettingsCheck.CheckTargetFieldstrengthRanges(min, max, target, curve, segments);
        }

        [Fact]
        public void FreshSettingsHaveNoDeviceParameters()
        {
            var settings = new Elvadex.MeasurementLogic.Settings.FrequencyScanMeasurementSettings();
            // A fresh settings object starts empty, and a lookup by device and parameter name
            // gives null rather than throwing.
            Assert.Empty(settings.DeviceParameters);
            Assert.Null(settings.GetDeviceParameter("Signal Generator", "Power"));

            var fieldStrength = Elvadex.MeasurementLogic.Settings.FieldStrengthScanMeasurementSettings.CreateDefault();
            fieldStrength.SetLock(true, false);
            // The table is read after SetLock(true, false) and is expected to hold three entries.
            Assert.Equal(3, fieldStrength.GetFieldStrengthTable(null).Count);
        }

        [Fact]
        public void FactorDataIsSavedLoadedAndParsed()
        {
            var factor = new FactorData(FactorDataType.CableLossFactor);
            factor.DataSeriesCollection[0].Add(30, 1.5m);
            factor.DataSeriesCollection[0].Add(1000, 4.25m);
            // A GUID-named folder keeps runs apart while the file name stays fixed, because the
            // loaded Name is expected to be that name without its extension.
            string file = Path.Combine(Path.GetTempPath(), "elvadex-" + Guid.NewGuid().ToString("N"), "Cable A.cff");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            factor.SaveToFile(file);

            // LoadFromFile is called on a blank instance, and its return value is what gets
            // checked.
            FactorData loaded = new FactorData().LoadFromFile(file);
            Assert.Equal("Cable A", loaded.Name);
            Assert.Equal(FactorDataType.CableLossFactor, loaded.FactorType);
            Assert.Equal(4.25m, loaded.DataSeriesCollection[0].GetY(1));

            var shunt = new ShuntFactorGeneric();
            // These rows are split by bare \n, unlike the CRLF segment text above.
            shunt.ParseDataFromText("f [MHz]\tR [Ohm]\n1\t10\n10\t10.5");
            Assert.Equal(10.5m, shunt.DataSeriesCollection[0].GetY(1));

            var info = new KeyValuePairList<string, string>();
            info.Add(Theoretical_NSIL.RX_Height, "1m");
            info.Add(Theoretical_NSIL.TX_Height, "2m");
            info.Add(Theoretical_NSIL.TX_MeasurementDistance, "3m");
            var nsil = new Theoretical_NSIL();
            nsil.DataInfo = info;
            // The distance is read back from the stored "3m" text as 3 in metres.
            Assert.Equal(3m, nsil.GetTXDistance().GetValue(DistanceUnit.m));

            var oats = new DAF_OATS();
            // The info starts as a fresh instance's defaults with the distance entry removed;
            // assigning it must throw ArgumentException.
            KeyValuePairList<string, string> noDistance = new DAF_OATS().DataInfo;
            noDistance.RemoveAll(p => p.Key == DAF_OATS.TX_MeasurementDistance);
            Assert.Throws<ArgumentException>(() => oats.DataInfo = noDistance);

            var apr = new APR_FreeSpace();
            var noApr = new List<FrequencyLogMagnitudeSeries> { new FrequencyLogMagnitudeSeries("X", FrequencyUnit.MHz, LogUnit.dB) };
            // A list whose only series is not the APR position is refused, and the instance still
            // returns its APR series afterwards.
            Assert.Throws<ArgumentException>(() => apr.DataSeriesCollection = noApr);
            Assert.NotNull(apr.GetSeries(APR_FreeSpace.APR_POSITION_NAME));
        }

        [Fact]
        public void CopiedTracesArePastedIntoSeveralPositions()
        {
            var source = new MeasurementPositionData<XYDataSeries>("A", false);
            source.AddTrace(new MeasurementPositionTraceData<XYDataSeries>(1, null) { DataSeries = Series(30, -10, 1000, -20) });
            // Position A's single two-point trace goes onto the static clipboard.
            CopyPaste.CopyTraces(source, source.TraceData.ToArray());

            var range = new FrequencyRange(new FrequencyMagnitude(30), new FrequencyMagnitude(1000));
            FrequencySegments segments = FrequencySegments.Parse("Start\tStop\tStep\r\n30 MHz\t1 GHz\t10 MHz");
            var b = new MeasurementPositionData<XYDataSeries>("B", false);
            var c = new MeasurementPositionData<XYDataSeries>("C", false);
            // The same clipboard content is pasted into two positions; each pasted trace is
            // expected to take its target position's name as a prefix.
            CopyPaste.PasteTraces(b, range, segments);
            CopyPaste.PasteTraces(c, range, segments);

            Assert.StartsWith("B", b.ActiveTrace.DataSeries.Name);
            Assert.StartsWith("C", c.ActiveTrace.DataSeries.Name);
            // The clipboard trace still holds its two points after both pastes.
            Assert.Equal(2, CopyPaste.MeasurementPositionTraceDataClipboard[0].DataSeries.Count);
        }

        [Fact]
        public void UncertaintyIsLookedUpInTheShippedWorkbook()
        {
            var handler = new UncertaintyDefinitionHandler();
            // The "-" entry yields 0.3 at 100 and -40, while a name with no entry yields null.
            Assert.Equal(0.3, handler.GetCableLossUncertaintyCalculation("-").GetUncertainty(100m, -40m), 6);
            Assert.Null(handler.GetCableLossUncertaintyCalculation("ZNB8"));
        }
    }
}
