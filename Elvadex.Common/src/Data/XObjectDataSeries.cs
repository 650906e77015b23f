/*
 * Holds a named data series as two parallel lists, decimal x values and y values of any object
 * type, together with labels, units, colour and context such as timestamps, distance, angle and
 * frequency. Add, Insert, Remove and Clear change both lists together so index i of each list
 * describes one point, and Count reads the x list. Setting XUnit or YUnit stores the value and
 * then raises the matching change event.
 */
namespace Elvadex.Common.Data {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    public class XObjectDataSeries : INamed {

        [DataMember]
        public DateTime Timestamp { get; set; }

        [DataMember]
        public DateTime EndTimestamp { get; set; }

        [DataMember]
        public DistanceMagnitude Distance { get; set; }

        [DataMember]
        public AngleMagnitude Angle { get; set; }

        [DataMember]
        public FrequencyMagnitude Frequency { get; set; }

        [DataMember]
        public string XLabel { get; set; }

        [DataMember]
        public string YLabel { get; set; }

        [DataMember]
        private string _xUnit;

        [DataMember]
        private string _yUnit;

        public event DataChangedHandler<string> xUnitChangeHandler;

        public event DataChangedHandler<string> yUnitChangeHandler;

        /// <summary>
        /// Must stay the same length as yValues; only the paired methods below keep the two in
        /// step.
        /// </summary>
        [DataMember]
        private List<decimal> xValues;

        [DataMember]
        private List<object> yValues;

        public XObjectDataSeries(string name) {
            this.Name = name;
            this.xValues = new List<decimal>();
            this.yValues = new List<object>();
        }

        public virtual string XUnit {
            get {
                return this._xUnit;
            }
            set {
                this._xUnit = value;
                // Raised after the field is updated, so handlers receive and read the new unit.
                this.xUnitChangeHandler?.Invoke(this.XUnit);
            }
        }

        public FrequencyUnit GetXUnitAsFrequencyUnit() {
            return this.XUnit.ToEnumValue<FrequencyUnit>();
        }

        public virtual string YUnit {
            get {
                return this._yUnit;
            }
            set {
                this._yUnit = value;
                this.yUnitChangeHandler?.Invoke(this.YUnit);
            }
        }

        /// <summary>
        /// Returns "1" instead of a null or empty unit.
        /// </summary>
        public virtual string XUnitDisplay {
            get {
                if (!string.IsNullOrEmpty(this._xUnit)) {
                    return this._xUnit;
                }
                return "1";
            }
        }

        public virtual string YUnitDisplay {
            get {
                if (!string.IsNullOrEmpty(this._yUnit)) {
                    return this._yUnit;
                }
                return "1";
            }
        }

        [DataMember]
        public Color Color { get; set; }

        public int Count {
            get {
                return this.xValues.Count;
            }
        }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Exposes the live list; adding or removing through it directly breaks the pairing with
        /// the y values.
        /// </summary>
        public List<decimal> XValues => this.xValues;

        public List<object> YValues => this.yValues;

        public void Clear() {
            this.xValues.Clear();
            this.yValues.Clear();
        }

        public void Add(decimal x, object y) {
            this.xValues.Add(x);
            this.yValues.Add(y);
        }

        public void Insert(decimal x, object y, int index) {
            this.xValues.Insert(index, x);
            this.yValues.Insert(index, y);
        }

        public void Remove(int index) {
            this.xValues.RemoveAt(index);
            this.yValues.RemoveAt(index);
        }

        public decimal GetX(int i) {
            return this.xValues[i];
        }

        public object GetY(int i) {
            return this.yValues[i];
        }

        public void SetX(int index, decimal value) {
            this.xValues[index] = value;
        }

        public void SetY(int index, object value) {
            this.yValues[index] = value;
        }

        public XObjectDataSeries Clone() {
            return ObjectExtensions.Copy(this, false);
        }

        public decimal[] GetMinMaxXValues() {

            // Returns null rather than an empty array when there are no points.
            if (xValues == null || xValues.Count == 0) {
                return null;
            }

            // Starting at the extremes lets the first x replace both. Example: values 3, 1, 2 give
            // {1, 3}.
            decimal min = decimal.MaxValue;
            decimal max = decimal.MinValue;

            foreach (decimal x in xValues) {
                min = Math.Min(min, x);
                max = Math.Max(max, x);
            }
            return new decimal[] { min, max };
        }

        /// <summary>
        /// Returns the first index whose x equals the argument exactly, or -1; decimal equality
        /// ignores trailing zeros, so 1.0 matches 1.
        /// </summary>
        public int GetXIndex(decimal x) {

            for (int i = 0; i < xValues.Count; i++) {
                if (xValues[i] == x) {
                    return i;
                }
            }
            return -1;
        }
    }
}
