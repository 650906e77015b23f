/*
 * Looks up Y at a given X in an XYDataSeries of decimals, either as an exact match or by
 * interpolating between neighbouring points. The interpolation can run on linear or log10 scales
 * for either axis. GetY scans from a cursor left by the previous hit and rewinds once on a miss.
 * GetY0 handles single-point series, exact matches and the four scale combinations through Line in
 * double, then converts the result back to decimal.
 */
using Elvadex.Common.Data;
using System;

namespace Elvadex.Common.Algo
{
    public class XYDataSeriesInterpolation
    {
        private readonly XYDataSeries _series;

        /// <summary>
        /// Index of the right-hand point of the last matched segment. It starts at 1 because each
        /// step reads points i-1 and i.
        /// </summary>
        private int _lastFoundIndex = 1;

        public XYDataSeriesInterpolation(XYDataSeries series)
        {
            _series = series ?? throw new ArgumentNullException();
        }

        public decimal? GetY(decimal x)
        {
            return GetY(x, false, false);
        }

        /// <summary>
        /// logX and logY choose the space in which the straight line is drawn. Null means x lies
        /// outside the series or the series is empty.
        /// </summary>
        public decimal? GetY(decimal x, bool logX, bool logY)
        {
            decimal? result = GetY0(x, logX, logY);
            if (!result.HasValue && _lastFoundIndex>1)
            {
                _lastFoundIndex = 1;
                result = GetY0(x, logX, logY);
            }
            return result;
        }

        private decimal? GetY0(decimal x, bool logX, bool logY)
        {
            decimal? result = null;

            // The scan loop starts at index 1, so a single point can only match exactly.
            if (_series.Count == 1)
            {
                if (_series.GetX(0) == x)
                {
                    result = _series.GetY(0);
                }
            }
            else if (_series.Count > 1)
            {
                _lastFoundIndex = _lastFoundIndex < 1 ? 1 : _lastFoundIndex;
                decimal xx = x;
                for (int i = _lastFoundIndex; i < _series.Count; ++i)
                {
                    decimal x1 = _series.GetX(i - 1);
                    decimal x2 = _series.GetX(i);

                    if (x1 == xx)
                    {
                        result = _series.GetY(i - 1);
                        _lastFoundIndex = i;
                        break;
                    }
                    if (x2 == xx)
                    {
                        result = _series.GetY(i);
                        _lastFoundIndex = i;
                        break;
                    }

                    if (x1 < xx && xx < x2)
                    {
                        decimal y1 = _series.GetY(i - 1);
                        decimal y2 = _series.GetY(i);

                        double y;
                        // A straight line in log10(y) against log10(x) is a power law. Example:
                        // (10, 1) and (1000, 100) at x = 100 give logs (1, 0) and (3, 2), so k = 1
                        // and q = -1; log10(100) = 2 maps to 1, and y = 10.
                        if (logX && logY)
                        {
                            // Zeros are replaced by a tiny positive value so Log10 stays finite.
                            // Values on a log axis must not be negative: Log10 then gives NaN,
                            // which Convert.ToDecimal rejects with an OverflowException.
                            if (x1 == decimal.Zero)
                            {
                                x1 = 0.000000000000000000000000001M;
                            }
                            if (x2 == decimal.Zero)
                            {
                                x2 = 0.000000000000000000000000001M;
                            }
                            if (y1 == decimal.Zero)
                            {
                                y1 = 0.000000000000000000000000001M;
                            }
                            if (y2 == decimal.Zero)
                            {
                                y2 = 0.000000000000000000000000001M;
                            }

                            Line line = new Line(Math.Log10((double)x1), Math.Log10((double)x2), Math.Log10((double)y1), Math.Log10((double)y2));
                            y = Math.Pow(10, line.ComputeY(Math.Log10((double)xx)));
                        }
                        else if (logX)
                        {
                            if (x1 == decimal.Zero)
                            {
                                x1 = 0.000000000000000000000000001M;
                            }
                            if (x2 == decimal.Zero)
                            {
                                x2 = 0.000000000000000000000000001M;
                            }
                            Line line = new Line(Math.Log10((double)x1), Math.Log10((double)x2), (double)y1, (double)y2);
                            y = line.ComputeY(Math.Log10((double)xx));
                        }
                        else if (logY)
                        {
                            if (y1 == decimal.Zero)
                            {
                                y1 = 0.000000000000000000000000001M;
                            }
                            if (y2 == decimal.Zero)
                            {
                                y2 = 0.000000000000000000000000001M;
                            }
                            Line line = new Line((double)x1, (double)x2, Math.Log10((double)y1), Math.Log10((double)y2));
                            y = Math.Pow(10, line.ComputeY((double)xx));
                        }
                        else
                        {
                            Line line = new Line((double)x1, (double)x2, (double)y1, (double)y2);
                            y = line.ComputeY((double)xx);
                        }
                        

                        // A result outside the decimal range, infinite or NaN, makes this
                        // conversion throw OverflowException.
                        result = Convert.ToDecimal(y);
                        _lastFoundIndex = i;
                        break;
                    }
                }
            }

            return result;
        }
    }
}
