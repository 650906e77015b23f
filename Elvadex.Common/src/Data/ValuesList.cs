/*
 * Holds a list of values together with a name and a unit, both set at construction and serialized
 * with the items.
 */
namespace Elvadex.Common.Data {
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    public class ValuesList<T> : List<T> {

        public ValuesList(string name, string unit) {
            this.Name = name;
            this.Unit = unit;
        }

        [DataMember]
        public string Name { get; protected set; }

        [DataMember]
        public string Unit { get; protected set; }
    }
}
