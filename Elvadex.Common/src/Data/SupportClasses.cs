/*
 * Provides serializable helpers: a list of key/value pairs with dictionary-like lookups, a pair
 * type whose key and value setters can each be locked, and a percentage value that parses and
 * prints with a trailing percent sign. Lookups in the pair list are linear scans, and because
 * duplicate keys are allowed they return the first match.
 */
namespace Elvadex.Common.Data {
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    public class KeyValuePairList<K, V> : List<WritableKeyValuePair<K, V>> {

        [DataMember]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Appends without checking for an existing key, so duplicates are possible; SetOrAdd
        /// updates in place instead.
        /// </summary>
        public void Add(K key, V value) {
            this.Add(new WritableKeyValuePair<K, V>(key, value));
        }

        public bool ContainsKey(K key) {

            foreach (WritableKeyValuePair<K, V> one in this) {
                if (one.Key.Equals(key)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Updates the first pair with this key, otherwise appends. If that pair's ValueEditable is
        /// false the assignment is silently ignored and nothing is added.
        /// </summary>
        public void SetOrAdd(K key, V value) {

            var pair = GetPair(key);
            if (pair != null) {
                pair.Value = value;
            } else {
                this.Add(new WritableKeyValuePair<K, V>(key, value));
            }
        }

        public WritableKeyValuePair<K, V> GetPair(K key) {
            foreach (WritableKeyValuePair<K, V> one in this) {
                if (one.Key.Equals(key)) {
                    return one;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Its setters do nothing when the matching editable flag is false. The constructor writes the
    /// fields directly, so the initial key and value are stored regardless of the flags, and the
    /// flags are data members so a lock persists through serialization.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WritableKeyValuePair<K, V> {

        [DataMember]
        private bool _keyEditable;

        [DataMember]
        private bool _valueEditable;

        [DataMember]
        private K _key;

        [DataMember]
        private V _value;

        /// <summary>
        /// Both sides are editable by default.
        /// </summary>
        public WritableKeyValuePair(K key, V value)
            : this(key, value, true, true) {
        }

        public WritableKeyValuePair(K key, V value, bool keyEditable, bool valueEditable) {
            this._key = key;
            this._value = value;
            this.KeyEditable = keyEditable;
            this.ValueEditable = valueEditable;
        }

        public K Key {
            get {
                return this._key;
            }
            set {
                if (KeyEditable) {
                    this._key = value;
                }
            }
        }

        public V Value {
            get {
                return this._value;
            }
            set {
                if (ValueEditable) {
                    this._value = value;
                }
            }
        }

        public bool KeyEditable {
            get {
                return this._keyEditable;
            }
            set {
                this._keyEditable = value;
            }
        }

        public bool ValueEditable {
            get {
                return this._valueEditable;
            }
            set {
                this._valueEditable = value;
            }
        }
    }

    [Serializable]
    [DataContract]
    public class PercentValue : IValue, IComparable<PercentValue> {

        [DataMember]
        public double Value { get; set; }

        public PercentValue() {
        }

        public PercentValue(double value) {
            this.Value = value;
        }

        public int CompareTo(PercentValue other) {
            return this.Value.CompareTo(other.Value);
        }

        /// <summary>
        /// Trailing percent signs are removed before whitespace, so "12.5 %" parses as 12.5.
        /// Parsing uses the current culture; on any failure it returns false and Value keeps its
        /// previous value.
        /// </summary>
        public bool FromString(string txt) {
            try {
                this.Value = double.Parse(txt.TrimEnd('%').Trim());
                return true;
            } catch { }
            return false;
        }

        public override string ToString() {

        // Formats with the current culture, matching how FromString parses.
        return this.Value.ToString() + "%";
    }
    }
}
