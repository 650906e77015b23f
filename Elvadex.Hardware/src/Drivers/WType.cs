using System;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers
{
    /// <summary>
    /// A Type that can be saved in data contracts: it is kept as its assembly-qualified name.
    /// </summary>
    [Serializable, DataContract]
    public class WType
    {
        [DataMember]
        private string _typeName;

        public WType(Type type)
        {
            _typeName = type?.AssemblyQualifiedName;
        }

        public Type Type
        {
            get { return _typeName == null ? null : System.Type.GetType(_typeName); }
        }
    }
}
