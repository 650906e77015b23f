/*
 * Moving-average smoothing of amplitude curves. SmoothData copies a slice of item amplitudes into
 * doubles, runs Smooth, and writes the averages back into the same items. The window width in
 * points is the frequency range times a percentage factor, divided by the step between points, and
 * is forced odd so it centres on each point. Smooth pads beyond the ends with the end values.
 * Smooth2 instead clips the window at the edges, and Smooth1 grows the window from one point at
 * the start and shrinks it near the end. A factor of zero returns the input list instance
 * unchanged.
 */
using Elvadex.Common.Data;
using System;
using System.Collections.Generic;

namespace Elvadex.Common.Algo
{
    public class Smoothing
    {
        /// <summary>
        /// Indices run from start inclusive to end exclusive. The nullable frequencies and each
        /// item's amplitude value must be set, because reading .Value on a missing one throws
        /// InvalidOperationException.
        /// </summary>
        public static void SmoothData(List<FrequencyLogMagnitudeItem> data, int start, int end, decimal? startFreq, decimal? stopFreq, decimal? step, double smoothingFactor)
        {
            List<double> points = new List<double>();
            for (int i = start; i < end; i++)
            {
                points.Add((double)data[i].Amplitude.Value.Value);
            }
            // Smooth returns one value per input, so count stays in step with i when the values
            // are written back.
            points = Smooth(points, (double)startFreq.Value, (double)stopFreq.Value, (double)step.Value, smoothingFactor);
            int count = 0;

            for (int i = start; i < end; ++i)
            {
                data[i].Amplitude.Value = (decimal)points[count++];
            }
        }

        public static List<double> Smooth(List<double> data, double startFrequency, double stopFrequency, double span, double factor)
        {
            if (factor == 0)
            {
                return data;
            }
            List<double> result = new List<double>();

            if (data != null)
            {
                // A null list skips this check and yields an empty list, except when the factor is
                // zero: that case returns before the check, so null comes back.
                if (data.Count < 3)
                {
                    throw new ArgumentException("Smoothing error: there are less than 3 data points.");
                }

                // Example: start 0, stop 1000, factor 5 and span 10 give floor(1000·5/100/10) = 5
                // points.
                double fMax = Math.Floor(((stopFrequency - startFrequency) * factor) / 100.0 / span);

                // An even width is raised by one, so 4 becomes 5 and 0 becomes 1.
                if (fMax % 2 == 0)// numbers are odd
                {
                    ++fMax;
                }

                // A width of 5 gives dev = 2, so the window covers i-2 to i+2.
                int dev = (int)Math.Floor(fMax / 2);
                for (int i = 0; i < data.Count; ++i)
                {
                    double sum = 0;
                    int begin = i - dev;
                    int end = i + dev + 1;
                    for (int j = begin; j < end; ++j)
                    {
                        // Positions past the edges repeat the first or last value. For example, at
                        // i = 0 with dev 2, data[0] is counted three times alongside data[1] and
                        // data[2].
                        if (j < 0)
                        {
                            sum = sum + data[0];
                        }
                        else if (j >= data.Count)
                        {
                            sum = sum + data[data.Count - 1];
                        }
                        else
                        {
                            sum = sum + data[j];
                        }
                    }

                    // Every window holds exactly 2·dev+1 = fMax terms, so fMax is the right
                    // divisor for each point.
                    result.Add(sum / fMax);
                }
            }
            return result;
        }

        /// <summary>
        /// Same window width as Smooth, but the window is clipped to the data and divided by the
        /// number of points actually summed. For example, at i = 0 with dev 2, the average is taken
        /// over indices 0 to 2, that is 3 values. There is no three-point minimum here.
        /// </summary>
        public static List<double> Smooth2(List<double> data, double startFrequency, double stopFrequency, double span, double factor)
        {
            if (factor == 0)
            {
                return data;
            }
            List<double> result = new List<double>();

            if (data != null)
            {
                double fMax = Math.Floor(((stopFrequency - startFrequency) * factor) / 100.0 / span);

                if (fMax % 2 == 0)// numbers are odd
                {
                    ++fMax;
                }

                int dev = (int)Math.Floor(fMax / 2);
                for (int i = 0; i < data.Count; ++i)
                {
                    int begin = Math.Max(0, i - dev);
                    int end = Math.Min(i + dev + 1, data.Count);
                    int count = end - begin;
                    double sum = 0;
                    for (int j = begin; j < end; ++j)
                    {
                        sum = sum + data[j];
                    }

                    result.Add(sum / count);
                }
            }
            return result;
        }

        /// <summary>
        /// With fMax = 5, the first points use windows of 1, 3 and then 5 points, so the left edge
        /// never needs padding. Near the end, the loop shrinks the window by 2 until it fits, and
        /// it never grows again. For N points, index N-2 uses 3 points and index N-1 uses 1.
        /// </summary>
        public static List<double> Smooth1(List<double> data, double startFrequency, double stopFrequency, double span, double factor)
        {
            if (factor == 0)
            {
                return data;
            }
            List<double> result = new List<double>();

            if (data != null)
            {
                double fMax = Math.Floor(((stopFrequency - startFrequency) * factor) / 100.0 / span);

                if (fMax % 2 == 0)// numbers are odd
                {
                    ++fMax;
                }

                int filter = 1;
                bool maxFilter = true;

                for (int i = 0; i < data.Count; ++i)
                {
                    double sum = 0;
                    int dev = (int)Math.Floor((double)filter / 2);
                    int begin = i - dev;
                    int end = i + dev + 1;
                    // Dropping one point from each side keeps the window centred on i, and filter
                    // stays equal to end - begin, which is the divisor.
                    while (end > data.Count)
                    {
                        filter -= 2;
                        ++begin;
                        --end;
                        maxFilter = false;
                    }
                    for (int j = begin; j < end; ++j)
                    {
                        sum = sum + data[j];
                    }

                    result.Add(sum / filter);

                    if (maxFilter && filter < fMax)
                    {
                        filter += 2;
                    }
                }
            }
            return result;
        }
    }
}
