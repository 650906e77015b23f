/*
 * Looks up a log-magnitude value at a given frequency in a FrequencyLogMagnitudeSeries. If the
 * frequency equals a stored point, that point's Y is returned; if it falls between two
 * neighbouring points, the result is a straight-line interpolation between them. The requested
 * frequency is first converted to the series' frequency unit, and the result carries the series'
 * amplitude unit. A cursor remembers the segment of the last hit, so lookups at rising frequencies
 * resume the scan there. After a miss, the public method rewinds the cursor and scans once more
 * from the start.
 */
using Elvadex.Common.Data;

namespace Elvadex.Common.Algo
{
    public class FrequencyAmplitudeInterpolation
    {
        public readonly FrequencyLogMagnitudeSeries Series;

        /// <summary>
        /// Index of the right-hand point of the last matched segment. It starts at 1 because each
        /// scan step reads points i-1 and i.
        /// </summary>
        private int _lastFoundIndex = 1;

        public FrequencyAmplitudeInterpolation(FrequencyLogMagnitudeSeries series)
        {
            Series = series ?? throw new System.ArgumentNullException();
        }

        /// <summary>
        /// When the scan from the cursor finds nothing and the cursor had moved, it is reset to 1
        /// and the scan repeats, so a frequency below the previous one is still found. For example,
        /// after a hit at index 5, a lower frequency fails from 5 and then succeeds from 1. Null
        /// means the frequency is outside the series' range.
        /// </summary>
        public LogMagnitude GetValueForFrequency(FrequencyMagnitude freq)
        {
            LogMagnitude result = FindValueForFrequency(freq);
            if (result == null && _lastFoundIndex > 1)
            {
                _lastFoundIndex = 1;
                result = FindValueForFrequency(freq);
            }
            return result;
        }

        private LogMagnitude FindValueForFrequency(FrequencyMagnitude frequencyToFind)
        {
            LogMagnitude result = null;
            if (Series != null)
            {
                _lastFoundIndex = _lastFoundIndex < 1 ? 1 : _lastFoundIndex;
                // If the conversion yields null, every lifted comparison below is false, so
                // nothing matches and null is returned.
                decimal? frequency = frequencyToFind.GetValue(Series.FrequencyUnit);
                // The loop starts at index 1 and never runs for a single point, so an exact match
                // is handled here; any other frequency gives null.
                if (Series.Count == 1)
                {
                    if (frequency == Series.GetX(0))
                    {
                        return new LogMagnitude(Series.GetY(0),Series.AmplitudeUnit);
                    }   
                }
                for (int i = _lastFoundIndex; i < Series.Count; ++i)
                {
                    decimal f1 = Series.GetX(i - 1);
                    decimal f2 = Series.GetX(i);

                    if (f1 == frequency)
                    {
                        result = new LogMagnitude(Series.GetY(i - 1), Series.AmplitudeUnit);
                        _lastFoundIndex = i;
                        break;
                    }
                    if (f2 == frequency)
                    {
                        result = new LogMagnitude(Series.GetY(i), Series.AmplitudeUnit);
                        _lastFoundIndex = i;
                        break;
                    }

                    // Example: f1 = 100, f2 = 200, y1 = -10, y2 = -20 and a frequency of 150 give
                    // -15. The arithmetic is done in double and the result is converted back to
                    // decimal.
                    if (f1 < frequency && frequency < f2)
                    {
                        decimal y1 = Series.GetY(i - 1);
                        decimal y2 = Series.GetY(i);
                        Line line = new Line((double)f1, (double)f2, (double)y1, (double)y2);
                        result = new LogMagnitude((decimal)line.ComputeY((double)frequency.Value), Series.AmplitudeUnit);
                        _lastFoundIndex = i;
                        break;
                    }
                }
            }

            return result;
        }


    }
}
