/*
 * Wraps one double for data-contract serialization, text parsing through IValue, and ordering by
 * the wrapped value.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data {
    [Serializable]
    [DataContract]
    public class DoubleValue : IValue, IComparable<DoubleValue> {

        public DoubleValue() { }

        public DoubleValue(double value) {
            Value = value;
        }


        [DataMember]
        public double Value { get; set; }


        public bool FromString(string txt) {

            // Uses the current culture's separators and accepts surrounding whitespace, a leading
            // or trailing sign, group separators and an exponent, so under en-US " 1,234.5e2 "
            // gives 123450; bad input throws rather than returning false.
            Value = double.Parse(txt, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                      NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign |
                                      NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands |
                                      NumberStyles.AllowExponent);
            return true;
        }


        public override string ToString() {
            return Value.ToString();
        }

        public int CompareTo(DoubleValue other) {
            return Value.CompareTo(other.Value);
        }
    }
}
