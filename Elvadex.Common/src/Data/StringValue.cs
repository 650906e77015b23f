/*
 * Wraps a plain string as a value. FromString accepts any text, null included, and always returns
 * true. Ordering uses string.CompareTo on Value, which throws NullReferenceException when this
 * instance holds null.
 */
using Elvadex.Common.IO;
using System;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{
    [Serializable]
    [DataContract()]
    public class StringValue : IValue, IComparable<StringValue>
    {
        public StringValue()
        {
        }

        public StringValue(string value)
        {
            Value = value;
        }

        [DataMember()]
        public string Value { get; set; }

        public bool FromString(string txt)
        {
            Value = txt;
            return true;
        }

        public int CompareTo(StringValue other)
        {
            return Value.CompareTo(other.Value);
        }

        public override string ToString()
        {
            return this.Value;
        }
    }
}
