/*
 * Obsolete pair working in double. XYSeries holds parallel x and y lists with a name, serialized
 * by data contract, and lazily creates an XYInterpolation on itself for GetYInterpolated.
 * XYInterpolation scans from a cursor for an exact x or for a segment that brackets x, and
 * interpolates linearly in that segment. It returns NaN instead of null when nothing matches,
 * rewinding the cursor once to retry.
 */
using Elvadex.Common.Data;
using System;
using System.Collections.Generic;

namespace Elvadex.Common.Algo
{
    [Obsolete]
    public class XYInterpolation
    {
        private readonly XYSeries _series;

        /// <summary>
        /// Index of the right-hand point of the last matched segment; it persists between calls.
        /// </summary>
        private int _lastFoundIndex = 1;

        public XYInterpolation(XYSeries series)
        {
            _series = series ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// NaN signals a miss and triggers one rescan from the start. A stored Y that is itself NaN
        /// also triggers that rescan.
        /// </summary>
        public double GetY(double x)
        {
            double result = FindValueForFrequency(x);
            if (double.IsNaN(result) && _lastFoundIndex > 1)
            {
                _lastFoundIndex = 1;
                result = FindValueForFrequency(x);
            }
            return result;
        }

        /// <summary>
        /// Unlike the decimal interpolators, a single-point series never matches, because the loop
        /// starts at index 1. A NaN x fails every comparison, so NaN is returned.
        /// </summary>
        private double FindValueForFrequency(double x)
        {
            double result = double.NaN;
            if (_series != null)
            {
                _lastFoundIndex = _lastFoundIndex < 1 ? 1 : _lastFoundIndex;
                for (int i = _lastFoundIndex; i < _series.Count; ++i)
                {
                    double x1 = _series.GetX(i - 1);
                    double x2 = _series.GetX(i);

                    if (x1 == x)
                    {
                        result = _series.GetY(i - 1);
                        _lastFoundIndex = i;
                        break;
                    }
                    if (x2 == x)
                    {
                        result = _series.GetY(i);
                        _lastFoundIndex = i;
                        break;
                    }

                    if (x1 < x && x < x2)
                    {
                        double y1 = _series.GetY(i - 1);
                        double y2 = _series.GetY(i);
                        Line line = new Line(x1, x2, y1, y2);
                        result = line.ComputeY(x);
                        _lastFoundIndex = i;
                        break;
                    }
                }
            }

            return result;
        }
    }

    [Serializable, System.Runtime.Serialization.DataContract]
    [Obsolete]
    public class XYSeries
    {
        /// <summary>
        /// The private lists are serialized directly. The cached interpolator is not a data member,
        /// so after deserialization it is null and is rebuilt on first use.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        private List<double> _xValues;
        [System.Runtime.Serialization.DataMember]
        private List<double> _yValues;
        /// <summary>
        /// Created on first interpolation and reused, so its cursor carries over between calls.
        /// </summary>
        private XYInterpolation _interpolation;

        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        public XYSeries()
            : this(null)
        {
        }

        public XYSeries(string name)
        {
            Name = name;
            _xValues = new List<double>();
            _yValues = new List<double>();
        }

        /// <summary>
        /// Adds to both lists so they keep equal lengths. Lookups only find segments where x rises
        /// between consecutive points, so points are expected in ascending x.
        /// </summary>
        public void Add(double x, double y)
        {
            _xValues.Add(x);
            _yValues.Add(y);
        }

        public double GetX(int i)
        {
            return _xValues[i];
        }

        public double GetY(int i)
        {
            return _yValues[i];
        }

        public int Count
        {
            get
            {
                return _xValues.Count;
            }
        }

        /// <summary>
        /// Returns the backing list itself, so changes made through it alter the series. The caller
        /// must then keep both lists the same length.
        /// </summary>
        public List<double> XValues
        {
            get
            {
                return _xValues;
            }
        }

        public List<double> YValues
        {
            get
            {
                return _yValues;
            }
        }

        public double GetYInterpolated(double x)
        {
            if (_interpolation == null)
            {
                _interpolation = new XYInterpolation(this);
            }
            return _interpolation.GetY(x);
        }
    }
}
