/*
 * Converts between list types of data series and merges several frequency/log-magnitude series
 * into one. Merge first collects every frequency found in any input, expressed in the first
 * series' frequency unit. It then asks each series for an interpolated amplitude and uncertainty
 * at each of those frequencies and files them per frequency. MergeWeightedAveraging then writes
 * the output: frequencies with one amplitude are copied, and each unbroken run of frequencies
 * carrying two amplitudes is blended with weights that slide linearly across the run. Merge_old
 * groups points by exact frequency instead of interpolating and feeds the same blending step.
 */
namespace Elvadex.Common.Data {
    using System;
    using System.Collections.Generic;
    using Microsoft.Win32;

    public static class DataUtils {

        /// <summary>
        /// Copies the element references into a new list; a null input yields null rather than an
        /// empty list.
        /// </summary>
        public static List<XYDataSeries> ToXYDataSeriesCollection(IEnumerable<XYDataSeries> coll) {
            if (coll == null) {
                return null;
            }

            var resultList =  new List<XYDataSeries>();
            foreach (var one in coll) {
                resultList.Add(one);
            }
            return resultList;
        }

        /// <summary>
        /// Same copy as above, widening each FrequencyLogMagnitudeSeries element to XYDataSeries.
        /// </summary>
        public static List<XYDataSeries> ToXYDataSeriesCollection(ICollection<FrequencyLogMagnitudeSeries> coll) {
            if (coll == null) {
                return null;
            }

            var resultList = new List<XYDataSeries>();
            foreach (var one in coll) {
                resultList.Add(one);
            }
            return resultList;
        }

        /// <summary>
        /// Each element is cast down, so an element that is not a FrequencyLogMagnitudeSeries
        /// throws InvalidCastException partway through the copy.
        /// </summary>
        public static List<FrequencyLogMagnitudeSeries> ToFrequencyLogMagnitudeSeriesCollection(ICollection<XYDataSeries> coll) {
            if (coll == null) {
                return null;
            }

            var resultList = new List<FrequencyLogMagnitudeSeries>();
            foreach (var one in coll) {
                resultList.Add((FrequencyLogMagnitudeSeries)one);
            }
            return resultList;
        }

        /// <summary>
        /// Same widening copy for field-strength series; null in gives null out.
        /// </summary>
        public static List<XYDataSeries> ToXYDataSeriesCollection(List<FrequencyFieldStrengthDataSeries> coll) {
            if (coll == null) {
                return null;
            }

            var resultList = new List<XYDataSeries>();
            foreach (var one in coll) {
                resultList.Add(one);
            }
            return resultList;
        }

        /// <summary>
        /// Merging of frequency series (weighted averaging per frequency).
        /// </summary>
        public static XYDataSeries Merge(List<XYDataSeries> seriesList) {
            // Stays null for a null or empty input list, so callers get null without an exception.
            XYDataSeries outSeries = null;

            if (seriesList != null && seriesList.Count > 0) {
                var firstSeries = seriesList[0];

                var frequencyUnit = FrequencyUnit.MHz;
                var amplitudeUnit = LogUnit.dB;

                // Units for the whole merge come from the first series; only its type is checked
                // here, and the other series are checked in the loop below.
                if (firstSeries is FrequencyLogMagnitudeSeries) {
                    var fFirstSeries = (FrequencyLogMagnitudeSeries)firstSeries;
                    frequencyUnit = fFirstSeries.FrequencyUnit;
                    amplitudeUnit = fFirstSeries.AmplitudeUnit;
                } else {
                    throw new ArgumentException("Only merging of FrequencyLogMagnitudeSeries is implemented.\nGiven series is " + firstSeries.GetType().FullName);
                }

                // The output starts as CloneDataContract of the first series with its points
                // cleared, so it has the first series' type and units while its points come only
                // from the merge.
                outSeries = (XYDataSeries)ObjectUtils.CloneDataContract((object)firstSeries);
                outSeries.Clear();

                // Keys are frequencies in the first series' unit, and identical frequencies from
                // different series share one key. SortedDictionary keeps the keys ascending, which
                // the run detection in MergeWeightedAveraging depends on.
                var amplitudesAtFrequency = new SortedDictionary<decimal, AmplitudesContainer>();
                foreach (var series in seriesList) {
                    for (int i = 0; i < series.Count; i++) {
                        if (series is FrequencyLogMagnitudeSeries ser) {
                            var frequency = ser.GetFrequency(i, frequencyUnit);

                            if (!amplitudesAtFrequency.ContainsKey(frequency)) {
                                amplitudesAtFrequency.Add(frequency, new AmplitudesContainer());
                            }
                        } else {
                            throw new ArgumentException("Only FrequencyLogMagnitudeSeries is supported by merging.");
                        }
                    }
                }

                // Taken from the first series that has uncertainty values; any later series with a
                // different unit aborts the merge with ArgumentException.
                string uncertaintyUnit = null;
                // list amplitudes at frequencies
                foreach (var series in seriesList) {
                    if (series.Count == 0) {
                        continue;
                    }

                    var serUncertainty = series.GetUncertaintySeries();

                    // Every series is sampled at every collected frequency, including frequencies
                    // that came from other series, so where ranges overlap a key ends up with two
                    // amplitudes.
                    foreach (var index in amplitudesAtFrequency) {
                        var frequencyInListedUnit = index.Key;
                        var value = amplitudesAtFrequency[frequencyInListedUnit];

                        if (series is FrequencyLogMagnitudeSeries ser) {
                            // The key is converted back into this series' own frequency unit
                            // before interpolating, so series stored in different frequency units
                            // line up.
                            decimal frequencyInCurrentSeries = new FrequencyMagnitude(frequencyInListedUnit, frequencyUnit)
                                .GetValue(ser.FrequencyUnit).Value;

                            var yInterpolated = ser.GetYInterpolated(frequencyInCurrentSeries);
                            // Only frequencies where interpolation yields a value contribute;
                            // elsewhere this series adds nothing, which leaves a single amplitude
                            // where only one series gives a value.
                            if (yInterpolated.HasValue) {
                                // Converted into the first series' amplitude unit so both
                                // amplitudes at a key are comparable before blending.
                                var convertedValue = new LogMagnitude(yInterpolated, ser.AmplitudeUnit).GetValue(amplitudeUnit).Value;

                                // NaN marks a missing uncertainty; the max step in
                                // MergeWeightedAveraging skips NaN values.
                                double uncertainty = double.NaN;
                                if (serUncertainty != null) {
                                    var yUncertainty = serUncertainty.GetYInterpolated(frequencyInCurrentSeries);
                                    uncertainty = (yUncertainty != null) ? (double)yUncertainty : double.NaN;
                                }

                                value.Add(convertedValue, uncertainty);
                            }
                        }
                        if (series.UncertaintyValues != null) {
                            if (uncertaintyUnit == null) {
                                uncertaintyUnit = series.UncertaintyValues.Unit;
                            } else if (uncertaintyUnit != series.UncertaintyValues.Unit) {
                                throw new ArgumentException("Uncertainty units doesn't match " + uncertaintyUnit + " != " + series.UncertaintyValues.Unit);
                            }
                        }
                    }
                }

                // uncertaintyUnit is still null here when no series carries uncertainty values,
                // and the output's uncertainty list then gets a null unit.
                MergeWeightedAveraging(amplitudesAtFrequency, outSeries, uncertaintyUnit);
            }
            return outSeries;
        }


        /// <summary>
        /// Keys points by their exact frequency, converted to the output's frequency unit, and adds
        /// each series' own amplitude at that index without interpolation. Frequencies that do not
        /// coincide across series therefore remain single-amplitude points and are copied rather
        /// than blended.
        /// </summary>
        [Obsolete]
        public static XYDataSeries Merge_old(List<XYDataSeries> seriesList) {
            XYDataSeries outSeries = null;

            if (seriesList != null && seriesList.Count > 0) {
                outSeries = (XYDataSeries)ObjectUtils.CloneDataContract((object)seriesList[0]);
                outSeries.Clear();

                string uncertaintyUnit = null;

                var amplitudeAtFrequency = new SortedDictionary<decimal, AmplitudesContainer>();
                // frequency and list of amplitudes at frequencies.
                foreach (var series in seriesList) {

                    if (series.Count == 0) {
                        continue;
                    }
                    for (int i = 0; i < series.Count; i++) {
                        var x = series.GetX(i);
                        if (series is FrequencyLogMagnitudeSeries) {
                            x = ((FrequencyLogMagnitudeSeries)series).GetFrequency(i, ((FrequencyLogMagnitudeSeries)outSeries).FrequencyUnit);
                        }
                        AmplitudesContainer ampsContainer;
                        if (amplitudeAtFrequency.ContainsKey(x)) {
                            ampsContainer = amplitudeAtFrequency[x];
                        } else {
                            ampsContainer = new AmplitudesContainer();
                            amplitudeAtFrequency.Add(x, ampsContainer);
                        }

                        if (series is FrequencyLogMagnitudeSeries ser) {
                            // The amplitude is read in the output's amplitude unit; the
                            // uncertainty comes from the same index in UncertaintyValues, or NaN
                            // when the series has none.
                            ampsContainer.Add(ser.GetAmplitude(i, ((FrequencyLogMagnitudeSeries)outSeries).AmplitudeUnit), ser.UncertaintyValues?[i] ?? double.NaN);
                        } else {
                            // Non-frequency series are filed with their raw y value.
                            ampsContainer.Add(series.GetY(i), series.UncertaintyValues?[i] ?? double.NaN);
                        }

                        if (series.UncertaintyValues != null) {
                            if (uncertaintyUnit == null) {
                                uncertaintyUnit = series.UncertaintyValues.Unit;
                            } else if (uncertaintyUnit != series.UncertaintyValues.Unit) {
                                throw new ArgumentException("Uncertainty units doesn't match " + uncertaintyUnit + " != " + series.UncertaintyValues.Unit);
                            }
                        }
                    }
                }

                MergeWeightedAveraging(amplitudeAtFrequency, outSeries, uncertaintyUnit);
            }
            return outSeries;
        }

        /// <summary>
        /// Consumes the sorted map in ascending frequency order and appends to outSeries, replacing
        /// its UncertaintyValues with a new list named Uncertainty in the given unit. Each output
        /// point receives the largest non-NaN uncertainty filed at its frequency.
        /// </summary>
        private static void MergeWeightedAveraging(SortedDictionary<decimal, AmplitudesContainer> amplitudesAtFrequency, XYDataSeries outSeries, string uncertaintyUnit) {
            // Blends one run of two-amplitude frequencies. The first amplitude at a key gets
            // weight (max - f)/(max - min) and the second gets the remainder, so the run starts at
            // the first series' value and ends at the second's. Example: a run from 100 to 200
            // with f = 125 gives invDFreq = 0.01 and weights 0.75 and 0.25.
            Func<List<KeyValuePair<decimal, AmplitudesContainer>>, List<KeyValuePair<decimal, decimal>>> amplitudeProcessor = (values) => {
                var output = new List<KeyValuePair<decimal, decimal>>();

                if (values.Count == 0) {
                    return output;
                }

                if (values.Count == 1) {
                    var onlyAmps = values[0].Value.Amplitudes;
                    // A lone overlap point has no span to weight across, so its two amplitudes are
                    // averaged with equal weights.
                    if (onlyAmps.Count != 2) {
                        throw new ArgumentException("Weighted averaging merging supports only 2 series.");
                    }
                    decimal freq = values[0].Key;
                    decimal average = (onlyAmps[0] + onlyAmps[1]) / 2;
                    output.Add(new KeyValuePair<decimal, decimal>(freq, average));
                    return output;
                }

                var minFrequency = values[0].Key;
                var maxFrequency = values[0].Key;

                foreach (var curFreq in values) {
                    minFrequency = Math.Min(minFrequency, curFreq.Key);
                    maxFrequency = Math.Max(maxFrequency, curFreq.Key);
                }

                // Division by zero cannot happen here: a run reaching this point has at least two
                // distinct sorted keys, so max is greater than min.
                var invDFreq = 1M / (maxFrequency - minFrequency);

                foreach (var model in values) {
                    if (model.Value.Amplitudes.Count != 2) {
                        throw new ArgumentException("Weighted averaging merging supports only 2 series.");
                    }

                    var curFreq = model.Key;
                    // Amplitudes[0] belongs to the series earlier in the input list, because both
                    // merge methods add amplitudes in list order.
                    var amp1 = model.Value.Amplitudes[0];
                    var amp2 = model.Value.Amplitudes[1];

                    var valueByTrig = amp1 * (maxFrequency - curFreq) * invDFreq +
                            amp2 * (1M - (maxFrequency - curFreq) * invDFreq);
                    output.Add(new KeyValuePair<decimal, decimal>(curFreq, valueByTrig));
                }
                return output;
            };


            // Returns the largest value ignoring NaN; an empty or all-NaN list yields NaN.
            // Example: NaN, 0.3, 0.2 gives 0.3.
            Func<List<double>, double> maxValue = (values) => {
                double max = double.NaN;
                foreach (var curVal in values) {
                    if (!double.IsNaN(curVal)) {
                        if (double.IsNaN(max) || max < curVal) {
                            max = curVal;
                        }
                    }
                }
                return max;
            };

            // Blends and writes the pending run, then empties it so the list can collect the next
            // run. The result has one entry per input, so index i pairs a blended amplitude with
            // its own source uncertainties. Always returns true, and callers ignore the result.
            Predicate<List<KeyValuePair<decimal, AmplitudesContainer>>> flushMemory = (toProcess1) => {
                if (toProcess1.Count > 0) {
                    var result1 = amplitudeProcessor(toProcess1);
                    for (int i1 = 0; i1 < result1.Count; i1++) {
                        var prev = toProcess1[i1];
                        var curr = result1[i1];

                        outSeries.Add(curr.Key, curr.Value);
                        outSeries.UncertaintyValues.Add(maxValue(prev.Value.Uncertainties));
                    }
                    toProcess1.Clear();
                }
                return true;
            };

            outSeries.UncertaintyValues = new ValuesList<double>("Uncertainty", uncertaintyUnit);

            List<KeyValuePair<decimal, AmplitudesContainer>> toProcess = new List<KeyValuePair<decimal, AmplitudesContainer>>();
            foreach (var record in amplitudesAtFrequency) {
                // A single-amplitude key ends any pending run, so the run is flushed first to keep
                // output frequencies ascending.
                if (record.Value.Amplitudes.Count == 1) {
                    flushMemory(toProcess);
                    outSeries.Add(record.Key, record.Value.Amplitudes[0]);
                    outSeries.UncertaintyValues.Add(maxValue(record.Value.Uncertainties));
                } else if (record.Value.Amplitudes.Count == 2) {
                    toProcess.Add(record);
                } else {
                    // Zero amplitudes at a key also reach this throw, not only counts above two.
                    throw new Exception(string.Format($"There are {record.Value.Amplitudes.Count} values at frequency {record.Key}.\nOnly two values are supported for weighted average calculation."));
                }
            }
            // Flushes a run that continues to the last frequency.
            flushMemory(toProcess);
        }

        /// <summary>
        /// Writes the plain mean of all amplitudes at each frequency with the largest non-NaN
        /// uncertainty; unlike the weighted version it accepts more than two amplitudes per key.
        /// </summary>
        private static void MergeAveraging(SortedDictionary<decimal, AmplitudesContainer> amplitudesAtFrequency, XYDataSeries outSeries, string uncertaintyUnit) {
            Func<List<decimal>, decimal> averaging = (values) => {
                decimal sum = 0;
                foreach (var curVal in values) {
                    sum += curVal;
                }
                return sum / values.Count;
            };

            Func<List<double>, double> maxValue = (values) => {
                double max = double.NaN;
                foreach (var curVal in values) {
                    if (!double.IsNaN(curVal)) {
                        if (double.IsNaN(max) || max < curVal) {
                            max = curVal;
                        }
                    }
                }
                return max;
            };

            // compute merged series
            outSeries.UncertaintyValues = new ValuesList<double>("Uncertainty", uncertaintyUnit);
            foreach (var xAmpsPair in amplitudesAtFrequency) {
                outSeries.Add(xAmpsPair.Key, averaging(xAmpsPair.Value.Amplitudes));

                var uncertainty = maxValue(xAmpsPair.Value.Uncertainties);
                outSeries.UncertaintyValues.Add(uncertainty);
            }
        }
    }
}
