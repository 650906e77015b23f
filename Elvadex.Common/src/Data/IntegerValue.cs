/*
 * Wraps an int as a serializable value that parses from text, formats back with ToString and
 * orders numerically.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{
    [Serializable]
    [DataContract]
    public class IntegerValue : IValue, IComparable<IntegerValue>
    {
        public IntegerValue() { }
        public IntegerValue(int value) { Value = value; }

        [DataMember]
        public int Value { get; set; }

        public bool FromString(string txt)
        {
            // Uses the current culture and accepts signs, group separators and exponents, so "1e3"
            // gives 1000; bad or out-of-range text throws instead of returning false.
            Value = int.Parse(txt, NumberStyles.Number | NumberStyles.AllowExponent);
            return true;
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public int CompareTo(IntegerValue other)
        {
            // Compares the numbers themselves, so 9 sorts before 10.
            return Value.CompareTo(other.Value);
        }
    }
}
