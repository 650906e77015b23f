/*
 * Wraps one bool for data-contract serialization, parsing through IValue, and ordering in which
 * false sorts before true.
 */
using System;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data {
    [Serializable]
    [DataContract]
    public class BooleanValue : IValue, IComparable<BooleanValue> {

        public BooleanValue() { }

        public BooleanValue(bool value) {
            Value = value;
        }


        [DataMember]
        public bool Value { get; set; }


        public bool FromString(string txt) {
            // bool.Parse throws on unrecognized text, so true is returned only after a successful
            // parse.
            Value = bool.Parse(txt);
            return true;
        }

        public override string ToString() {
            return Value.ToString();
        }

        public int CompareTo(BooleanValue other) {
            return Value.CompareTo(other.Value);
        }
    }
}
