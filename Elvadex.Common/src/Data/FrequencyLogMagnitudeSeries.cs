/*
 * Holds a series of frequency against log amplitude (dB or dBm) and combines several such series
 * point by point. Every combining method follows one path: collect each distinct X value from the
 * inputs, converted to a reference series' frequency unit, narrow them to the overlap of all input
 * ranges, sort them, then read every input at each kept frequency through
 * FrequencyAmplitudeInterpolation and combine the values by subtraction, addition, minimum or
 * maximum. Because the values stay in log units, adding or subtracting them multiplies or divides
 * the underlying linear ratios. Static factories build flat two-point limit lines over 0 to
 * 1,000,000 MHz, and a small container pairs amplitudes with uncertainties.
 */
using Elvadex.Common.Algo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{
    /// <summary>
    /// Series whose Y values are log amplitudes; their unit is held in the serialized
    /// _amplitudeUnit field and copied into the base YUnit text on every AmplitudeUnit assignment,
    /// so the two stay in step.
    /// </summary>
    [Serializable()]
    [DataContract()]
    public class FrequencyLogMagnitudeSeries :
        FrequencyDataSeriesAdapter<LogMagnitude>
    {
        public FrequencyLogMagnitudeSeries()
            : this(null)
        {
        }

        public FrequencyLogMagnitudeSeries(string name)
            : this(name, FrequencyUnit.MHz, LogUnit.dB)
        {
        }

        public FrequencyLogMagnitudeSeries(FrequencyUnit frequencyUnit, LogUnit amplitudeUnit)
            : this(null, frequencyUnit, amplitudeUnit)
        {
        }

        /// <summary>
        /// Every other constructor ends up here; the base gets null, and then name, units and the
        /// fixed X label "f" are set.
        /// </summary>
        public FrequencyLogMagnitudeSeries(string name, FrequencyUnit frequencyUnit, LogUnit amplitudeUnit)
            : base(null)
        {
            Name = name;
            FrequencyUnit = frequencyUnit; 
            // This runs the AmplitudeUnit setter on an empty series, so the unit check cannot
            // throw, and the setter writes the base YUnit text even when the requested unit equals
            // the field's default value.
            AmplitudeUnit = amplitudeUnit;
            XLabel = "f";
        }

        /// <summary>
        /// Builds a flat line of two points at minFrequencyMhz and maxFrequencyMhz, both carrying
        /// amp's value, so interpolation returns amp anywhere between them. Frequencies are taken
        /// as MHz; the amplitude unit comes from amp.
        /// </summary>
        public FrequencyLogMagnitudeSeries(string name, decimal minFrequencyMhz, decimal maxFrequencyMhz, LogMagnitude amp)
            : this(name, FrequencyUnit.MHz, amp.Unit)
        {
            Add(new FrequencyLogMagnitudeItem(new FrequencyMagnitude(minFrequencyMhz, FrequencyUnit.MHz), new LogMagnitude(amp)));
            Add(new FrequencyLogMagnitudeItem(new FrequencyMagnitude(maxFrequencyMhz, FrequencyUnit.MHz), new LogMagnitude(amp)));
        }

        [DataMember]
        private LogUnit _amplitudeUnit;

        /// <summary>
        /// Text given to YUnit is parsed into a LogUnit and routed through AmplitudeUnit, so the
        /// enum field and the base text cannot drift apart through this path.
        /// </summary>
        public override string YUnit
        {
            set
            {
                AmplitudeUnit = value.ToEnumValue<LogUnit>();
            }
        }

        public LogUnit AmplitudeUnit
        {
            get
            {
                return _amplitudeUnit;
            }
            set
            {
                if (_amplitudeUnit != value)
                {
                    // Once the series holds points, only a change from dB to dBm or from dBm to dB
                    // is allowed; any other change throws. On an allowed change the stored Y
                    // values are left as they are and only the unit label changes.
                    if ((Count > 0) && (_amplitudeUnit != LogUnit.dB || value != LogUnit.dBm) && (_amplitudeUnit != LogUnit.dBm || value != LogUnit.dB))
                    {
                        throw new NotImplementedException(string.Format("Automatic log unit conversion for {0} is not implemented for series yet.", value));
                    }
                    _amplitudeUnit = value;
                    base.YUnit = _amplitudeUnit.ToText();
                }
                else
                {
                    // The base text is rewritten even when the unit is unchanged, so a new series
                    // whose requested unit equals the field's default still gets its YUnit text.
                    base.YUnit = _amplitudeUnit.ToText();
                }
            }
        }

        /// <summary>
        /// Names the factories give their series; CreateZeroSeries also uses MAX.
        /// </summary>
        public const string MIN = "Min";

        public const string MAX = "Max";

        /// <summary>
        /// Creates a list of Min series and Max series.
        /// </summary>
        /// <param name="minAmplitudeValue">Min series amplitude value.</param>
        /// <param name="maxAmplitudeValue">Max series amplitude value.</param>
        /// <returns>Min series and Max series.</returns>
        public static List<FrequencyLogMagnitudeSeries> CreateMinMaxSeries(decimal minAmplitudeValue = -10000m, decimal maxAmplitudeValue = 10000m)
        {
            // Two flat lines from 0 to 1,000,000 MHz in dBm; with the defaults they sit at -10000
            // and 10000 dBm.
            return new List<FrequencyLogMagnitudeSeries>()
            {
                new FrequencyLogMagnitudeSeries(MIN, 0, 1000000, new LogMagnitude(minAmplitudeValue, LogUnit.dBm)),
                new FrequencyLogMagnitudeSeries(MAX, 0, 1000000, new LogMagnitude(maxAmplitudeValue, LogUnit.dBm))
            };
        }

        /// <summary>
        /// A single flat MAX line, by default at 10000 dBm over 0 to 1,000,000 MHz.
        /// </summary>
        public static List<FrequencyLogMagnitudeSeries> CreateMaxSeries(decimal maxAmplitudeValue = 10000m)
        {
            return new List<FrequencyLogMagnitudeSeries>()
            {
                new FrequencyLogMagnitudeSeries(MAX, 0, 1000000, new LogMagnitude(maxAmplitudeValue, LogUnit.dBm))
            };
        }

        public static List<FrequencyLogMagnitudeSeries> CreateZeroSeries()
        {
            List<FrequencyLogMagnitudeSeries> list = new List<FrequencyLogMagnitudeSeries>();
            // A flat line at 0 dBm, still named MAX.
            list.Add(new FrequencyLogMagnitudeSeries(MAX, 0, 1000000, new LogMagnitude(0m, LogUnit.dBm)));
            return list;
        }

        /// <summary>
        /// Gets amplitude magnitude of specific type for specified series item.
        /// </summary>
        /// <param name="i">Index of series element.</param>
        /// <param name="unit">Unit of returned value.</param>
        /// <returns>Amplitude magnitude of specified series element.</returns>
        public decimal GetAmplitude(int i, LogUnit unit)
        {
            // When the units match, the stored value is returned as is; otherwise LogMagnitude
            // converts it from the series' unit into the requested one.
            if (unit == AmplitudeUnit)
            {
                return GetY(i);
            }
            else
            {
                return new LogMagnitude(GetY(i), AmplitudeUnit).GetValue(unit).Value;
            }
        }

        /// <summary>
        /// Gets amplitude magnitude for specified series item.
        /// </summary>
        /// <param name="i">Index of series element.</param>
        /// <returns>Amplitude magnitude of specified series element.</returns>
        public LogMagnitude GetAmplitudeMagnitude(int i)
        {
            // Wraps the stored value with the series' current unit, without conversion.
            return new LogMagnitude(GetY(i), AmplitudeUnit);
        }

        /// <summary>
        /// Prints values of given series item.
        /// </summary>
        /// <param name="i">Index of series element.</param>
        public void PrintValues(int i)
        {            
            // An out-of-range index prints a message instead of throwing; -1 and Count both count
            // as out of range.
            if (i > -1 && i < this.Count)
            {                
                Console.WriteLine(i.ToString() + ": " + GetX(i).ToString() + "; " + GetY(i).ToString()); 
            }
            else
            {
                Console.WriteLine(i.ToString() + ": " + "not in range");
            }
        }

        /// <summary>
        /// Determines minimal amplitude in the amplitude series.
        /// </summary>
        /// <returns>Minimal amplitude value in the series..</returns>
        public LogMagnitude GetMinAmplitude()
        {
            // Starting at decimal.MaxValue means an empty series yields a LogMagnitude holding
            // decimal.MaxValue; GetMaxAmplitude likewise yields decimal.MinValue.
            decimal min = decimal.MaxValue;
            for (int i = 0; i < Count; ++i)
            {
                min = Math.Min(GetY(i), min);
            }
            return new LogMagnitude(min, AmplitudeUnit);
        }

        /// <summary>
        /// Determines maximal amplitude in the amplitude series.
        /// </summary>
        /// <returns>Maximal amplitude value in the series..</returns>
        public LogMagnitude GetMaxAmplitude()
        {
            decimal max = decimal.MinValue;
            for (int i = 0; i < Count; ++i)
            {
                max = Math.Max(GetY(i), max);
            }
            return new LogMagnitude(max, AmplitudeUnit);
        }

        /// <summary>
        /// Calculate difference between two series in their intersection and returns calculated amplitudes.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetIntersectionDifference(FrequencyLogMagnitudeSeries otherSeries)
        {
            FrequencyLogMagnitudeSeries diffSeries = this;
            // The result takes this series' frequency and amplitude units; a null or empty
            // otherSeries returns it with no points.
            FrequencyLogMagnitudeSeries intersectionDiffSeries = new FrequencyLogMagnitudeSeries(diffSeries.FrequencyUnit, diffSeries.AmplitudeUnit);

            if (otherSeries != null && otherSeries.Count > 0)
            {
                // The lower bound starts at 0 and rises to the largest start frequency, and the
                // upper bound starts at decimal.MaxValue and falls to the smallest end frequency,
                // which gives the overlap of both ranges.
                decimal minFrequency = 0m;
                decimal maxFrequency = decimal.MaxValue;
                List<FrequencyLogMagnitudeSeries> seriesList = new List<FrequencyLogMagnitudeSeries>();
                seriesList.Add(this);
                seriesList.Add(otherSeries);

                List<decimal> frequencies = new List<decimal>();
                foreach (FrequencyLogMagnitudeSeries series in seriesList)
                {
                    if (series.Count == 0)
                    {
                        throw new ArgumentException(otherSeries.Name + " series is empty");
                    }
                    // Only dB and dBm pass, since subtracting the values has meaning only in log
                    // units.
                    if (series.AmplitudeUnit != LogUnit.dB && series.AmplitudeUnit != LogUnit.dBm)
                    {
                        throw new ArgumentException(series.Name + " unit is " + series.AmplitudeUnit.ToString() + " -> can't be summed.");
                    }

                    // Each range end is converted to this series' frequency unit before it is
                    // compared, so series in different frequency units can be mixed.
                    minFrequency = Math.Max(minFrequency, new FrequencyMagnitude(series.MinFrequencyValue, series.FrequencyUnit).GetValue(diffSeries.FrequencyUnit).Value);
                    maxFrequency = Math.Min(maxFrequency, new FrequencyMagnitude(series.MaxFrequencyValue, series.FrequencyUnit).GetValue(diffSeries.FrequencyUnit).Value);

                    for (int i = 0; i < series.Count; ++i)
                    {
                        // The points of both series are merged into one list of distinct
                        // frequencies; a frequency present in both is kept once.
                        decimal x = new FrequencyMagnitude(series.GetX(i), series.FrequencyUnit).GetValue(diffSeries.FrequencyUnit).Value;
                        if (!frequencies.Contains(x))
                        {
                            frequencies.Add(x);
                        }
                    }
                }
                var otherSeriesInterpolation = new FrequencyAmplitudeInterpolation(otherSeries);
                var diffSeriesInterpolation = new FrequencyAmplitudeInterpolation(diffSeries);

                // Sorting makes the output ascend in X. Example: this at {1, 5, 10} MHz and the
                // other at {2, 8} MHz give {1, 2, 5, 8, 10}; the overlap is 2 to 8, so the output
                // has points at 2, 5 and 8.
                frequencies.Sort();
                for (int i = 0; i < frequencies.Count; ++i)
                {
                    decimal freq = frequencies[i];
                    if ((freq < minFrequency) || (freq > maxFrequency))
                    {
                        continue;
                    }

                    // Both series are read by interpolation at the same frequency, so a point that
                    // exists in only one series still gets a value from the other. Subtraction in
                    // log units gives a ratio: 10 dBm minus 3 dBm gives 7.
                    decimal diff = diffSeriesInterpolation.GetValueForFrequency(new FrequencyMagnitude(freq, diffSeries.FrequencyUnit)).Value.Value
                        - otherSeriesInterpolation.GetValueForFrequency(new FrequencyMagnitude(freq, diffSeries.FrequencyUnit)).Value.Value;
                    // Output X is the merged frequency, in this series' unit.
                    intersectionDiffSeries.Add(freq, diff);
                }
            }

            return intersectionDiffSeries;
        }

        /// <summary>
        /// Calculate product of two magnitude series in their intersection and returns calculated amplitudes.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetIntersectionProduct(FrequencyLogMagnitudeSeries otherSeries)
        {
            // Same frequency handling as GetIntersectionDifference. In dB a product of magnitudes
            // is the sum of their log values, so 10 dB and 3 dB give 13 dB.
            FrequencyLogMagnitudeSeries productSeries = this;
            FrequencyLogMagnitudeSeries intersectionProductSeries = new FrequencyLogMagnitudeSeries(productSeries.FrequencyUnit, productSeries.AmplitudeUnit);

            if (otherSeries != null && otherSeries.Count > 0)
            {
                decimal minFrequency = 0m;
                decimal maxFrequency = decimal.MaxValue;
                List<FrequencyLogMagnitudeSeries> seriesList = new List<FrequencyLogMagnitudeSeries>();
                seriesList.Add(this);
                seriesList.Add(otherSeries);

                List<decimal> frequencies = new List<decimal>();
                foreach (FrequencyLogMagnitudeSeries series in seriesList)
                {
                    if (series.Count == 0)
                    {
                        // An empty otherSeries has already been turned away by the check above, so
                        // this branch can only be reached through this series.
                        throw new ArgumentException(otherSeries.Name + " series is empty");
                    }
                    if (series.AmplitudeUnit != LogUnit.dB && series.AmplitudeUnit != LogUnit.dBm)
                    {
                        throw new ArgumentException(series.Name + " unit is " + series.AmplitudeUnit.ToString() + " -> can't be summed.");
                    }

                    minFrequency = Math.Max(minFrequency, new FrequencyMagnitude(series.MinFrequencyValue, series.FrequencyUnit).GetValue(productSeries.FrequencyUnit).Value);
                    maxFrequency = Math.Min(maxFrequency, new FrequencyMagnitude(series.MaxFrequencyValue, series.FrequencyUnit).GetValue(productSeries.FrequencyUnit).Value);

                    for (int i = 0; i < series.Count; ++i)
                    {
                        decimal x = new FrequencyMagnitude(series.GetX(i), series.FrequencyUnit).GetValue(productSeries.FrequencyUnit).Value;
                        if (!frequencies.Contains(x))
                        {
                            frequencies.Add(x);
                        }
                    }
                }
                var otherSeriesInterpolation = new FrequencyAmplitudeInterpolation(otherSeries);
                var productSeriesInterpolation = new FrequencyAmplitudeInterpolation(productSeries);

                frequencies.Sort();
                for (int i = 0; i < frequencies.Count; ++i)
                {
                    decimal freq = frequencies[i];
                    if ((freq < minFrequency) || (freq > maxFrequency))
                    {
                        continue;
                    }

                    // The only step that differs from GetIntersectionDifference: the two
                    // interpolated values are added instead of subtracted.
                    decimal product = productSeriesInterpolation.GetValueForFrequency(new FrequencyMagnitude(freq, productSeries.FrequencyUnit)).Value.Value
                        + otherSeriesInterpolation.GetValueForFrequency(new FrequencyMagnitude(freq, productSeries.FrequencyUnit)).Value.Value;
                    intersectionProductSeries.Add(freq, product);
                }
            }

            return intersectionProductSeries;
        }

        /// <summary>
        /// Calculate sum of two magnitude series and returns summed amplitude in their intersection.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetIntersectionSum(FrequencyLogMagnitudeSeries series)
        {
            // Wraps both series in a list for the static version, so the result's units come from
            // this series.
            return GetIntersectionSum(new List<FrequencyLogMagnitudeSeries>() { this, series });
        }

        /// <summary>
        /// Converts the amplitudes of the series to power in watts.
        /// </summary>
        /// <returns>Series of power values.</returns>
        public XYDataSeries ToPowerSeries()
        {
            // The output keeps this series' X values and frequency unit, and each stored Y value
            // is passed through UnitConversions.dBToWatt to give watts.
            XYDataSeries pwrSeries = new XYDataSeries("Power") { XUnit = this.FrequencyUnit.ToText(), YUnit = "W" };

            for (int i = 0; i < Count; ++i)
            {
                pwrSeries.Add(GetX(i), (decimal)UnitConversions.dBToWatt((double)GetY(i)));
            }

            return pwrSeries;
        }

        /// <summary>
        /// Calculate the sum of a list of magnitude series and returns the sum amplitude in their intersection.
        /// </summary>
        public static FrequencyLogMagnitudeSeries GetIntersectionSum(List<FrequencyLogMagnitudeSeries> seriesList)
        {
            // Starts as MHz and dBm, which is what a null or empty list returns; otherwise the
            // units are taken from the first list entry.
            FrequencyLogMagnitudeSeries sumSeries = new FrequencyLogMagnitudeSeries(FrequencyUnit.MHz, LogUnit.dBm);

            if (seriesList != null && seriesList.Count > 0)
            {
                FrequencyLogMagnitudeSeries firstSeries = seriesList[0];
                sumSeries.FrequencyUnit = firstSeries.FrequencyUnit;
                sumSeries.AmplitudeUnit = firstSeries.AmplitudeUnit;


                decimal minFrequency = 0m;
                decimal maxFrequency = decimal.MaxValue;

                List<FrequencyAmplitudeInterpolation> seriesInterpolations = new List<FrequencyAmplitudeInterpolation>();
                List<FrequencyLogMagnitudeSeries> addedSeriesList = new List<FrequencyLogMagnitudeSeries>();
                List<decimal> frequencies = new List<decimal>();
                foreach (FrequencyLogMagnitudeSeries series in seriesList)
                {
                    // Unlike the difference, product, min and max methods, an empty series is
                    // skipped here instead of throwing, so it neither narrows the range nor adds a
                    // term.
                    if (series.Count == 0)
                    {
                        continue;
                    }

                    if (series.AmplitudeUnit != LogUnit.dB && series.AmplitudeUnit != LogUnit.dBm)
                    {
                        throw new ArgumentException(series.Name + " unit is " + series.AmplitudeUnit.ToString() + " -> can't be summed.");
                    }
                    // addedSeriesList and seriesInterpolations grow together, so index j refers to
                    // the same series in both.
                    addedSeriesList.Add(series);

                    seriesInterpolations.Add(new FrequencyAmplitudeInterpolation(series));

                    minFrequency = Math.Max(minFrequency, new FrequencyMagnitude(series.MinFrequencyValue, series.FrequencyUnit).GetValue(firstSeries.FrequencyUnit).Value);
                    maxFrequency = Math.Min(maxFrequency, new FrequencyMagnitude(series.MaxFrequencyValue, series.FrequencyUnit).GetValue(firstSeries.FrequencyUnit).Value);

                    for (int i = 0; i < series.Count; ++i)
                    {
                        decimal x = new FrequencyMagnitude(series.GetX(i), series.FrequencyUnit).GetValue(firstSeries.FrequencyUnit).Value;
                        if (!frequencies.Contains(x))
                        {
                            frequencies.Add(x);
                        }
                    }
                }

                frequencies.Sort();

                for (int i = 0; i < frequencies.Count; ++i)
                {
                    decimal freq = frequencies[i];
                    if ((freq < minFrequency) || (freq > maxFrequency))
                    {
                        continue;
                    }

                    // Adds the interpolated value of every non-empty series at this frequency;
                    // series at 10, -3 and 2 dB give 9.
                    decimal sum = 0;
                    // Built once per frequency and reused for every series.
                    FrequencyMagnitude freqMagnitude = new FrequencyMagnitude(freq, firstSeries.FrequencyUnit);
                    for (int j = 0; j < addedSeriesList.Count; ++j)
                    {
                        sum += seriesInterpolations[j].GetValueForFrequency(freqMagnitude).Value.Value;
                    }
                    sumSeries.Add(freq, sum);
                }


            }

            return sumSeries;
        }

        /// <summary>
        /// Calculate the minimum between two magnitude series and returns their amplitudes in their intersection.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetIntersectionMin(FrequencyLogMagnitudeSeries series)
        {
            return GetIntersectionMin(this, series);
        }

        /// <summary>
        /// Calculate the minimum of a list of magnitude series and returns the minimum amplitude in their intersection.
        /// </summary>
        public static FrequencyLogMagnitudeSeries GetIntersectionMin(params FrequencyLogMagnitudeSeries[] series)
        {
            // The params form turns its array into a list for the list overload.
            return GetIntersectionMin(series.ToList());
        }

        /// <summary>
        /// Calculate the minimum of a list of magnitude series and returns the minimum amplitude in their intersection.
        /// </summary>
        public static FrequencyLogMagnitudeSeries GetIntersectionMin(List<FrequencyLogMagnitudeSeries> seriesList)
        {
            // Stays MHz and dBm until the first non-null entry supplies its units.
            FrequencyLogMagnitudeSeries minSeries = new FrequencyLogMagnitudeSeries(FrequencyUnit.MHz, LogUnit.dBm);
            FrequencyLogMagnitudeSeries firstSeries = null;

            if (seriesList != null && seriesList.Count > 0)
            {
                decimal minFrequency = 0m;
                decimal maxFrequency = decimal.MaxValue;
                List<FrequencyAmplitudeInterpolation> seriesInterpolations = new List<FrequencyAmplitudeInterpolation>();
                List<decimal> frequencies = new List<decimal>();
                foreach (FrequencyLogMagnitudeSeries series in seriesList)
                {
                    // Null entries are skipped; the first non-null one sets the reference
                    // frequency unit for all conversions.
                    if (series != null)
                    {
                        if (firstSeries == null)
                        {
                            firstSeries = series;
                            minSeries.FrequencyUnit = firstSeries.FrequencyUnit;
                            minSeries.AmplitudeUnit = firstSeries.AmplitudeUnit;
                        }
                        // A non-null empty series throws, even after it has supplied the result's
                        // units as the first entry.
                        if (series.Count == 0)
                        {
                            throw new ArgumentException(series.Name + " series is empty");
                        }
                        if (series.AmplitudeUnit != LogUnit.dB && series.AmplitudeUnit != LogUnit.dBm)
                        {
                            throw new ArgumentException(series.Name + " unit is " + series.AmplitudeUnit.ToString() + " -> can't be compared.");
                        }

                        seriesInterpolations.Add(new FrequencyAmplitudeInterpolation(series));

                        minFrequency = Math.Max(minFrequency, new FrequencyMagnitude(series.MinFrequencyValue, series.FrequencyUnit).GetValue(firstSeries.FrequencyUnit).Value);
                        maxFrequency = Math.Min(maxFrequency, new FrequencyMagnitude(series.MaxFrequencyValue, series.FrequencyUnit).GetValue(firstSeries.FrequencyUnit).Value);

                        for (int i = 0; i < series.Count; ++i)
                        {
                            decimal x = new FrequencyMagnitude(series.GetX(i), series.FrequencyUnit).GetValue(firstSeries.FrequencyUnit).Value;
                            if (!frequencies.Contains(x))
                            {
                                frequencies.Add(x);
                            }
                        }
                    }

                }

                // Tracks the single lowest value over all frequencies and series, only to choose
                // the result's name; it is not reset for each frequency.
                decimal smallestAmplitude = Decimal.MaxValue;
                FrequencyLogMagnitudeSeries smallestAmplitudeSeries = firstSeries;

                frequencies.Sort();
                for (int i = 0; i < frequencies.Count; ++i)
                {
                    decimal freq = frequencies[i];
                    if ((freq < minFrequency) || (freq > maxFrequency))
                    {
                        continue;
                    }

                    decimal minFreq = decimal.MaxValue;
                    FrequencyMagnitude freqMagnitude = new FrequencyMagnitude(freq, firstSeries.FrequencyUnit);
                    for (int j = 0; j < seriesInterpolations.Count; ++j)
                    {
                        var amplitudeValue = seriesInterpolations[j].GetValueForFrequency(freqMagnitude).Value.Value;
                        // Strict less-than keeps the earlier series when values tie.
                        if (amplitudeValue < smallestAmplitude)
                        {
                            smallestAmplitude = amplitudeValue;
                            smallestAmplitudeSeries = seriesInterpolations[j].Series;
                        }
                        // Example: values of -3 and -7 at 5 MHz give -7 for that point.
                        minFreq = Math.Min(amplitudeValue, minFreq);
                    }
                    minSeries.Add(freq, minFreq);
                }

                // The result is named after the series that holds the lowest point overall, for
                // instance MIN when that series came from CreateMinMaxSeries.
                minSeries.Name = smallestAmplitudeSeries.Name;
            }

            return minSeries;
        }

        /// <summary>
        /// Calculate the maximum of a list of magnitude series and returns the maximum amplitude in their intersection.
        /// </summary>
        public static FrequencyLogMagnitudeSeries GetIntersectionMax(params FrequencyLogMagnitudeSeries[] series)
        {
            return GetIntersectionMax(series.ToList());
        }

        /// <summary>
        /// Calculate the maximum of two magnitude series and returns their amplitudes in their intersection.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetIntersectionMax(FrequencyLogMagnitudeSeries series)
        {
            return GetIntersectionMax(this, series);
        }

        /// <summary>
        /// Calculate the maximum of a list of magnitude series and returns the maximum amplitude in their intersection.
        /// </summary>
        public static FrequencyLogMagnitudeSeries GetIntersectionMax(List<FrequencyLogMagnitudeSeries> seriesList)
        {
            // Units come from seriesList[0]; unlike GetIntersectionMin, null entries are not
            // skipped.
            FrequencyLogMagnitudeSeries maxSeries = new FrequencyLogMagnitudeSeries(FrequencyUnit.MHz, LogUnit.dBm);

            if (seriesList != null && seriesList.Count > 0)
            {
                FrequencyLogMagnitudeSeries firstSeries = seriesList[0];
                maxSeries.FrequencyUnit = firstSeries.FrequencyUnit;
                maxSeries.AmplitudeUnit = firstSeries.AmplitudeUnit;

                decimal minFrequency = 0;
                decimal maxFrequency = decimal.MaxValue;
                List<FrequencyAmplitudeInterpolation> seriesInterpolations = new List<FrequencyAmplitudeInterpolation>();
                List<decimal> frequencies = new List<decimal>();
                foreach (FrequencyLogMagnitudeSeries series in seriesList)
                {
                    if (series.Count == 0)
                    {
                        throw new ArgumentException(series.Name + " series is empty");
                    }
                    if (series.AmplitudeUnit != LogUnit.dB && series.AmplitudeUnit != LogUnit.dBm)
                    {
                        throw new ArgumentException(series.Name + " unit is " + series.AmplitudeUnit.ToString() + " -> can't be compared.");
                    }

                    seriesInterpolations.Add(new FrequencyAmplitudeInterpolation(series));

                    minFrequency = Math.Max(minFrequency, new FrequencyMagnitude(series.MinFrequencyValue, series.FrequencyUnit).GetValue(firstSeries.FrequencyUnit).Value);
                    maxFrequency = Math.Min(maxFrequency, new FrequencyMagnitude(series.MaxFrequencyValue, series.FrequencyUnit).GetValue(firstSeries.FrequencyUnit).Value);

                    for (int i = 0; i < series.Count; ++i)
                    {
                        decimal x = new FrequencyMagnitude(series.GetX(i), series.FrequencyUnit).GetValue(firstSeries.FrequencyUnit).Value;
                        if (!frequencies.Contains(x))
                        {
                            frequencies.Add(x);
                        }
                    }
                }

                // Mirrors the minimum tracking: the highest value over all points chooses the
                // name, and a tie keeps the earlier series.
                decimal biggestAmplitude = Decimal.MinValue;
                FrequencyLogMagnitudeSeries biggestAmplitudeSeries = firstSeries;

                frequencies.Sort();
                for (int i = 0; i < frequencies.Count; ++i)
                {
                    decimal freq = frequencies[i];
                    if ((freq < minFrequency) || (freq > maxFrequency))
                    {
                        continue;
                    }

                    decimal maxFreq = decimal.MinValue;
                    FrequencyMagnitude freqMagnitude = new FrequencyMagnitude(freq, firstSeries.FrequencyUnit);
                    // Loops up to seriesList.Count, which equals the number of interpolations
                    // because each entry either adds one or throws.
                    for (int j = 0; j < seriesList.Count; ++j)
                    {
                        var amplitudeValue = seriesInterpolations[j].GetValueForFrequency(freqMagnitude).Value.Value;
                        if (amplitudeValue > biggestAmplitude)
                        {
                            biggestAmplitude = amplitudeValue;
                            biggestAmplitudeSeries = seriesInterpolations[j].Series;
                        }
                        maxFreq = Math.Max(amplitudeValue, maxFreq);
                    }
                    maxSeries.Add(freq, maxFreq);
                }

                maxSeries.Name = biggestAmplitudeSeries.Name;
            }

            return maxSeries;
        }

        /// <summary>
        /// Returns {lower, upper} of the overlap in the first series' frequency unit. A null or
        /// empty list gives {0, decimal.MaxValue}, and ranges that do not overlap give lower
        /// greater than upper, so a range test against it keeps no frequency.
        /// </summary>
        public static decimal[] GetIntersectionRange(List<FrequencyLogMagnitudeSeries> seriesList)
        {
            decimal minFrequency = 0m;
            decimal maxFrequency = decimal.MaxValue;

            if (seriesList != null && seriesList.Count > 0)
            {
                FrequencyLogMagnitudeSeries firstSeries = seriesList[0];
                foreach (FrequencyLogMagnitudeSeries series in seriesList)
                {
                    minFrequency = Math.Max(minFrequency, new FrequencyMagnitude(series.MinFrequencyValue, series.FrequencyUnit).GetValue(firstSeries.FrequencyUnit).Value);
                    maxFrequency = Math.Min(maxFrequency, new FrequencyMagnitude(series.MaxFrequencyValue, series.FrequencyUnit).GetValue(firstSeries.FrequencyUnit).Value);
                }
            }

            return new decimal[] { minFrequency, maxFrequency };
        }

        /// <summary>
        /// Checks if lower series is always under upper series in their intersection.
        /// </summary>
        /// <param name="minSeries1"></param>
        /// <param name="maxSeries1"></param>
        /// <param name="minSeries2"></param>
        /// <param name="maxSeries2"></param>
        /// <returns></returns>
        public static bool CheckAmplitudeRangeOverlapping(FrequencyLogMagnitudeSeries minSeries1, FrequencyLogMagnitudeSeries maxSeries1, FrequencyLogMagnitudeSeries minSeries2, FrequencyLogMagnitudeSeries maxSeries2)
        {
            // Order matters: indices 1, 2 and 3 of the interpolation list below are maxSeries1,
            // minSeries2 and maxSeries2.
            List<FrequencyLogMagnitudeSeries> seriesList = new List<FrequencyLogMagnitudeSeries>() { minSeries1, maxSeries1, minSeries2, maxSeries2 };
            decimal[] minmaxFrequency = FrequencyLogMagnitudeSeries.GetIntersectionRange(seriesList);

            decimal minFrequency = minmaxFrequency[0];
            decimal maxFrequency = minmaxFrequency[1];

            List<FrequencyAmplitudeInterpolation> seriesInterpolations = new List<FrequencyAmplitudeInterpolation>();

            foreach (FrequencyLogMagnitudeSeries series in seriesList)
            {
                seriesInterpolations.Add(new FrequencyAmplitudeInterpolation(series));
            }

            FrequencyLogMagnitudeSeries firstSeries = minSeries1; //it really doesn't matter which one is it
            // Only minSeries1's own points inside the overlap are tested; the other three series
            // are interpolated at those points.
            for (int i = 0; i < firstSeries.Count; ++i)
            {
                decimal freq = firstSeries.GetX(i);
                if ((freq < minFrequency) || (freq > maxFrequency))
                {
                    continue;
                }

                FrequencyMagnitude freqMagnitude = new FrequencyMagnitude(freq, firstSeries.FrequencyUnit);

                decimal min1 = firstSeries.GetY(i);
                decimal max1 = seriesInterpolations[1].GetValueForFrequency(freqMagnitude).Value.Value;
                decimal min2 = seriesInterpolations[2].GetValueForFrequency(freqMagnitude).Value.Value;
                decimal max2 = seriesInterpolations[3].GetValueForFrequency(freqMagnitude).Value.Value;
                
                // The bands [min1, max1] and [min2, max2] are apart when one lies wholly above the
                // other. Example: min1 -10, max1 0, min2 5, max2 10 gives max1 < min2, so false; a
                // single such point ends the check.
                if ((min1 > max2) || (max1 < min2))
                {
                    return false;
                }
            }

            // Also true when no point of minSeries1 falls inside the overlap.
            return true;
        }

    }

    /// <summary>
    /// Keeps amplitudes and uncertainties as two parallel lists; Add appends to both, so index i of
    /// each belongs to the same entry. The properties return the lists themselves.
    /// </summary>
    internal class AmplitudesContainer
    {
        public void Add(decimal amplitude, double uncertainty)
        {
            amplitudes.Add(amplitude);
            uncertainties.Add(uncertainty);
        }

        public List<decimal> Amplitudes
        {
            get
            {
                return amplitudes;
            }
        }

        public List<double> Uncertainties
        {
            get
            {
                return uncertainties;
            }
        }

        private List<decimal> amplitudes = new List<decimal>();
        private List<double> uncertainties = new List<double>();
        
    }
}
