/*
 * Stores a named curve as two parallel lists of decimal x and y values that share indexes, plus
 * measurement metadata, axis labels and units, a colour and optional per-point uncertainties. Add,
 * Insert and Remove change both lists together so they keep the same length, and Count is read
 * from the x list. Changing XUnit between two frequency unit names rescales every x value before
 * the new name is stored and the change event is raised. Interpolation is delegated to a helper
 * object built on first use, and the points can be exported as a chart series.
 */
using Elvadex.Common.Algo;
using Elvadex.Common.Data;
using Elvadex.Gui.Charting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{

    [Serializable]
    [DataContract()]
    public class XYDataSeries : INamed
    {
        /// <summary>
        /// Paired by index with yValues. XValues and YValues hand out these lists themselves, so
        /// callers who edit them directly must keep both lengths equal.
        /// </summary>
        [DataMember()]
        private List<decimal> xValues;

        [DataMember()]
        private List<decimal> yValues;

        /// <summary>
        /// Created lazily by GetYInterpolated and reused after that. It has no DataMember, so after
        /// contract deserialization it is null again and is rebuilt on demand.
        /// </summary>
        [NonSerialized]
        private XYDataSeriesInterpolation _interpolation;

        /// <summary>
        /// Indexed like the points; GetUncertaintySeries reads one entry per point, and Clear
        /// resets it to null.
        /// </summary>
        [DataMember()]
        private ValuesList<Double> uncertaintyValues = null;

        [DataMember()]
        private string _xUnit;

        [DataMember()]
        private string _yUnit;

        public XYDataSeries(string name)
        {
            Name = name;
            xValues = new List<decimal>();
            yValues = new List<decimal>();
        }

        /// <summary>
        /// A flat line: two points at minX and maxX with the same y.
        /// </summary>
        public XYDataSeries(string name, decimal minX, decimal maxX, decimal Y) : this(name)
        {
            Add(minX, Y);
            Add(maxX, Y);
        }


        #region properties

        [DataMember()]
        public DateTime Timestamp { get; set; }

        [DataMember()]
        public DateTime EndTimestamp { get; set; }
        
        [DataMember()]
        public DistanceMagnitude Distance { get; set; }

        /// <summary>
        /// Rotation angle of source measured.
        /// </summary>
        [DataMember()]
        public AngleMagnitude Angle { get; set; }

        /// <summary>
        /// Frequency used for particular measurement
        /// </summary>
        [DataMember()]
        public FrequencyMagnitude Frequency { get; set; }

        [DataMember()]
        public string XLabel { get; set; }

        [DataMember()]
        public string YLabel { get; set; }

        /// <summary>
        /// Slouzi pro ulozeni jednotky pouzite v datech XYDataSeries streamu.
        /// </summary>
        public virtual string XUnit
        {
            get { return _xUnit; }
            set
            {
                // Assigning the current value does nothing and raises no event.
                if (_xUnit == value) return;

                // Rescaling only happens when both the old and the new name are frequency units,
                // and each x is then converted through FrequencyMagnitude.GetValue. Any other
                // change only relabels the data.
                if (FrequencyMagnitude.IsFrequencyUnit(value) && _xUnit != null && FrequencyMagnitude.IsFrequencyUnit(_xUnit))
                {
                    var fromUnit = _xUnit.ToEnumValue<FrequencyUnit>();
                    var toUnit = value.ToEnumValue<FrequencyUnit>();
                    for (int i = 0; i < Count; i++)
                    {
                        SetX(i, ConvertToUnit(GetX(i), fromUnit, toUnit));
                    }
                }

                _xUnit = value;
                
                // Raised after the new name is stored, so handlers that read XUnit see the new
                // value.
                if (xUnitChangeHandler != null)
                {
                    xUnitChangeHandler(XUnit);
                }
            }

        }

        protected decimal ConvertToUnit(decimal value, FrequencyUnit fromUnit, FrequencyUnit toUnit)
        {
            return new FrequencyMagnitude(value, fromUnit).GetValue(toUnit).Value;
        }


        public FrequencyUnit GetXUnitAsFrequencyUnit() 
        {
            return XUnit.ToEnumValue<FrequencyUnit>();
        }

        public virtual string YUnit
        {
            get { return _yUnit; }
            set
            {
                // Unlike XUnit, there is no conversion and no equality check here, so the event
                // fires on every assignment.
                _yUnit = value;
                if (yUnitChangeHandler != null)
                {
                    yUnitChangeHandler(YUnit);
                }
            }
        }

        public virtual string XUnitDisplay
        {
            // An unset unit is shown as "1", a dimensionless label.
            get { return !string.IsNullOrEmpty(_xUnit) ? _xUnit : "1"; }
        }

        public virtual string YUnitDisplay
        {
            get { return !string.IsNullOrEmpty(_yUnit) ? _yUnit : "1"; }
        }

        [DataMember()]
        public System.Drawing.Color Color { get; set; }

        public int Count
        {
            get { return xValues.Count; }
        }

        public event DataChangedHandler<string> xUnitChangeHandler;
        public event DataChangedHandler<string> yUnitChangeHandler;

        [DataMember()]
        public string Name { get; set; }

        public List<decimal> XValues
        {
            get { return xValues; }
        }

        public List<decimal> YValues
        {
            get { return yValues; }
        }

        #endregion

        public void Clear()
        {
            xValues.Clear();
            yValues.Clear();
            // The uncertainties are dropped as well, because they are indexed by point.
            this.uncertaintyValues = null;
        }

        public void Add(decimal x, decimal y)
        {
            xValues.Add(x);
            yValues.Add(y);
        }

        public void Insert(decimal x, decimal y, int index)
        {
            xValues.Insert(index, x);
            yValues.Insert(index, y);
        }

        public void Remove(int index)
        {
            xValues.RemoveAt(index);
            yValues.RemoveAt(index);
        }

        public decimal GetX(int i)
        {
            return xValues[i];
        }

        public decimal GetY(int i)
        {
            return yValues[i];
        }

        public void SetX(int index, decimal value)
        {
            xValues[index] = value;
        }

        public void SetY(int index, decimal value)
        {
            yValues[index] = value;
        }

        public decimal? GetYInterpolated(decimal x)
        {
            return GetYInterpolated(x, false, false);
        }

        public decimal? GetYInterpolated(decimal x, bool logX, bool logY)
        {
            if (_interpolation == null)
            {
                _interpolation = new XYDataSeriesInterpolation(this);
            }
            return _interpolation.GetY(x, logX, logY);
        }

        public ChartSeries ToChartSeries()
        {
            var chartSerie = new ChartSeries(Name);
            chartSerie.Color = Color;
            for (int i = 0; i < Count; i++)
            {
                // Coordinates are converted to double for charting, and point markers are turned
                // off.
                chartSerie.Add(new ChartPoint((double)GetX(i), (double)GetY(i)));
            }
            chartSerie.DrawPointShapes = false;
            return chartSerie;
        }

        public XYDataSeries Clone()
        {
            var clone = ObjectExtensions.Copy(this, false);
            return clone;
        }

        public decimal[] GetMinMaxYValues()
        {
            // Returns null for an empty series; otherwise a two-element array of min and max, e.g.
            // y values 3, −1, 7 give {−1, 7}.
            if(yValues == null || yValues.Count == 0)
            {
                return null;
            }
            var min = decimal.MaxValue;
            var max = decimal.MinValue;
            foreach (var y in yValues)
            {
                min = Math.Min(min, y);
                max = Math.Max(max, y);
            }
            return new decimal[] { min, max };
        }

        public decimal[] GetMinMaxXValues()
        {
            if (xValues == null || xValues.Count == 0)
            {
                return null;
            }
            var min = decimal.MaxValue;
            var max = decimal.MinValue;
            foreach (var x in xValues)
            {
                min = Math.Min(min, x);
                max = Math.Max(max, x);
            }
            return new decimal[] { min, max };
        }

        public ValuesList<Double> UncertaintyValues
        {
            get
            {
                return uncertaintyValues;
            }

            set
            {
                uncertaintyValues = value;
            }
        }

        public XYDataSeries GetUncertaintySeries()
        {
            // Requires UncertaintyValues to have an entry for every point. NaN entries are
            // skipped, so the result can have fewer points than this series, and each point keeps
            // the x of its source point.
            if (UncertaintyValues == null) return null;

            var u = new XYDataSeries("U");
            for (int i = 0; i < Count; i++)
            {
                if (!Double.IsNaN(UncertaintyValues[i]))
                {
                    u.Add(GetX(i), (System.Convert.ToDecimal(UncertaintyValues[i])));
                }
            }
            return u;
        }


        public int GetXIndex(decimal x)
        {
            for (int i = 0; i < xValues.Count; i++)
            {
                // Uses exact decimal equality, so 1.0 and 1.00 match. The first match wins, and
                // the result is -1 when x is absent.
                if (xValues[i] == x) return i;
            }
            return -1;
        }

        public bool CalcMax(decimal x, decimal y, uint i)
        {
            // An index at or past Count appends at the end instead of at i: with 3 points and i =
            // 5, the pair becomes index 3.
            if (Count < i + 1)
            {
                Add(x, y);
                return true;
            }

            // Otherwise the larger y is kept at index i, x is left as it was, and the result tells
            // whether y changed.
            if (GetY((int)i) < y)
            {
                SetY((int)i, y);
                return true;
            }
            return false;
        }

        public void CalcSum(decimal x, decimal y, uint i)
        {
            // Follows the same rule as CalcMax: append when i is past the end, otherwise keep the
            // larger y. Nothing is added up and no result is returned.
            if (Count < i + 1)
            {
                Add(x, y);
                return;
            }

            if (GetY((int)i) < y)
            {
                SetY((int)i, y);
            }
        }

        public void Multiply(decimal val)
        {
            for (int i = 0; i < Count; i++)
            {
                // Scales y only; the x values and uncertainties stay as they are.
                yValues[i] *= val;
            }
        }
    }
}
