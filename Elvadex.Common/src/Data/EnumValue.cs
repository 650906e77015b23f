using System;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{
    [Serializable]
    [DataContract]
    public class EnumValue<T> : IValue, IComparable<EnumValue<T>> where T : struct
    {
        public EnumValue() { }
        public EnumValue(T value) { Value = value; }

        [DataMember]
        public T Value { get; set; }

        /// <summary>
        /// Throws rather than returning false when txt is null, empty or names no member of T.
        /// Matching is case-sensitive.
        /// </summary>
        public bool FromString(string txt)
        {
            Value = (T)Enum.Parse(typeof(T), txt);
            return true;
        }

        /// <summary>
        /// Compares the enum values by comparing their string-representation.
        /// Known limitation of this approach: an enum value C = 4 is considered larger than A = 100.
        /// </summary>
        public int CompareTo(EnumValue<T> other)
        {
            // other must not be null.
            return ToString().CompareTo(other.ToString());
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
