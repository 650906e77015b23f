/*
 * Exercises the common magnitude, series, file and charting code through xUnit facts, each of
 * which builds its own inputs. The Series helper turns flat x/y pairs into a MHz/dBm series, which
 * the interpolation, merge, save and chart facts reuse. TempFile gives each file-writing fact a
 * fresh path in the temp folder. The culture fact switches the current culture and restores it
 * afterwards, and the zoom fact drives a ZoomController with mouse events before feeding it data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Gui.Charting;
using Xunit;

namespace Elvadex.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Reads xy as alternating x and y values, so (100, 10, 200, 20) adds the points (100, 10)
        /// and (200, 20); an odd count fails at xy[i + 1] with an index error.
        /// </summary>
        static FrequencyLogMagnitudeSeries Series(string name, params decimal[] xy)
        {
            var series = new FrequencyLogMagnitudeSeries(name, FrequencyUnit.MHz, LogUnit.dBm);
            for (int i = 0; i < xy.Length; i += 2)
                series.Add(xy[i], xy[i + 1]);
            return series;
        }

        static string TempFile(string extension)
        {
            // The GUID in "N" form is 32 hex digits without hyphens, so each call yields a
            // distinct file name.
            return Path.Combine(Path.GetTempPath(), "elvadex-tests-" + Guid.NewGuid().ToString("N") + extension);
        }

        [Fact]
        public void MagnitudesAreParsedAndConverted()
        {
            // Expects unit parsing and conversions: 10 MHz is 10^7 Hz, 1 V/m is 120 dBµV/m because
            // 20·log10(10^6) = 120, the reverse gives 1, 30 dBm equals 0 dBW, and a comma decimal
            // string reads as 1.5.
            Assert.Equal(10000000m, new FrequencyMagnitude("10 MHz").GetValue(FrequencyUnit.Hz));
            Assert.Equal(120m, new FieldStrengthMagnitude(1, FieldStrengthUnit.Vperm).GetValue(FieldStrengthUnit.dBuVperm));
            Assert.Equal(1m, new FieldStrengthMagnitude(120, FieldStrengthUnit.dBuVperm).GetValue(FieldStrengthUnit.Vperm));
            Assert.Equal(0m, new LogMagnitude(30, LogUnit.dBm).GetValue(LogUnit.dBW));
            Assert.Equal(1.5, "1,5".StringToDouble());
        }

        [Fact]
        public void UnitLessMagnitudesCompareBothWays()
        {
            // Both orderings are checked, so a comparison that always returns the same sign cannot
            // pass.
            Assert.Equal(-1, new UnitLessMagnitude(1m).CompareTo(new UnitLessMagnitude(2m)));
            Assert.Equal(1, new UnitLessMagnitude(2m).CompareTo(new UnitLessMagnitude(1m)));
        }

        [Fact]
        public void SeriesAreInterpolatedAndMerged()
        {
            FrequencyLogMagnitudeSeries first = Series("a", 100, 10, 200, 20), second = Series("b", 200, 30, 300, 40);
            // Halfway between (100, 10) and (200, 20), x = 150 interpolates to 15; the two series
            // share only x = 200, where the test expects 20 + 30 = 50, the sum of the dB values.
            Assert.Equal(15m, first.GetYInterpolated(150));
            Assert.Equal(50m, first.GetIntersectionProduct(second).GetY(0));

            XYDataSeries merged = DataUtils.Merge(new List<XYDataSeries> { first, second });
            // x = 100 and x = 300 each come from one series, while the shared x = 200 is expected
            // to hold the mean (20 + 30) / 2 = 25.
            Assert.Equal(new[] { 10m, 25m, 40m }, new[] { merged.GetY(0), merged.GetY(1), merged.GetY(2) });
        }

        [Fact]
        public void SeriesIsSavedAndLoadedAsDataContract()
        {
            string file = TempFile(".xml");
            ObjectUtils.SaveDataContract(Series("a", 100, 10, 200, 20), file);

            var loaded = ObjectUtils.LoadDataContract<FrequencyLogMagnitudeSeries>(file);
            Assert.Equal(2, loaded.Count);
            Assert.Equal(20m, loaded.GetY(1));
            Assert.Equal(LogUnit.dBm, loaded.AmplitudeUnit);

            // A 10000-character name checks that neither the file round trip nor the in-memory
            // clone shortens long strings.
            var longName = Series(new string('a', 10000), 100, 10);
            ObjectUtils.SaveDataContract(longName, file);
            Assert.Equal(10000, ObjectUtils.LoadDataContract<FrequencyLogMagnitudeSeries>(file).Name.Length);
            Assert.Equal(10000, ((XYDataSeries)ObjectUtils.CloneDataContract((object)longName)).Name.Length);
        }

        [Fact]
        public void ConditionRangesAreParsed()
        {
            Assert.Equal(Tuple.Create(20m, 27m), Format.ParseRange("20-27"));
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The German culture uses a comma as decimal separator; the finally block restores the
            // previous culture even when the assertion fails, so later facts are not affected.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(Tuple.Create(22.5m, 23.5m), Format.ParseRange("22,5 - 23,5"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LineChartAndPolarChartAreDrawnToImages()
        {
            var line = new LineChart { Width = 400, Height = 300 };
            line.Data.Add(Series("a", 100, 10, 200, 20).ToChartSeries());
            string lineFile = TempFile(".png");
            line.SaveToFile(lineFile, ImageFormat.Png);

            var pattern = new ChartSeries("pattern");
            // Thirteen angles from -180 to 180 in steps of 30, with radii running from 10 - 3 = 7
            // up to 10 + 3 = 13.
            for (int angle = -180; angle <= 180; angle += 30)
                pattern.Add(new ChartPoint(angle, 10 + angle / 60.0));
            var polar = new PolarChart { Width = 400, Height = 400 };
            polar.Data.Add(pattern);
            string polarFile = TempFile(".png");
            polar.SaveToFile(polarFile, ImageFormat.Png);

            // Only checks that each PNG was written with some bytes, not what it shows.
            Assert.True(new FileInfo(lineFile).Length > 0);
            Assert.True(new FileInfo(polarFile).Length > 0);
        }

        [Fact]
        public void ZoomedLineCrossesTheEdgesInXOrder()
        {
            var zoom = ZoomController.AddTo(new LineChart());
            var range = new AxisRangeInfo(0, 10, 1, 1, new List<decimal>(), 0, 0);
            // Drags with the left button from (0, 0) to (100, 100); the empty ProcessChartData
            // call passes in the 100 by 100 plot area and the axis ranges before the mouse-up ends
            // the drag.
            zoom.OnMouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            zoom.OnMouseMove(null, new MouseEventArgs(MouseButtons.Left, 1, 100, 100, 0));
            zoom.ProcessChartData(Point.Empty, new Size(100, 100), range, range, new List<ChartSeries>());
            zoom.OnMouseUp(null, new MouseEventArgs(MouseButtons.Left, 1, 100, 100, 0));

            // Rises from below the range to above it: in at the bottom edge, out at the top.
            var line = new ChartSeries("a") { new ChartPoint(5, -5), new ChartPoint(7, 15) };
            // The segment from (5, -5) to (7, 15) rises 10 per x unit, so it meets y = 0 at x =
            // 5.5 and y = 10 at x = 6.5, the two x values expected in that order.
            ChartSeries zoomed = zoom.ProcessChartData(Point.Empty, new Size(100, 100), range, range, new List<ChartSeries> { line })[0];
            Assert.Equal(new[] { 5.5, 6.5 }, new[] { zoomed[0].XValue, zoomed[1].XValue });
        }
    }
}
