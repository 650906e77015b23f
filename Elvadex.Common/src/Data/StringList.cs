/*
 * A list of strings that carries a name, set through the constructor or by subclasses and kept for
 * data contract serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{
    [Serializable]
    [DataContract]
    public class StringList : List<string>
    {
        public StringList(string name)
        {
            Name = name;
        }

        #region Properties
        
        [DataMember]
        public string Name { get; protected set; }

        #endregion Properties
    }
}
