/*
 * Each value is the number of hertz in one unit, so MHz is 1000000. The enum is backed by long
 * because THz exceeds the int range.
 */
using System;

namespace Elvadex.Common.Data
{
    [Serializable, System.Runtime.Serialization.DataContract(Name = "FrequencyUnit")]
    public enum FrequencyUnit : long
    {
        [System.Runtime.Serialization.EnumMember]
        Hz = 1,
        [System.Runtime.Serialization.EnumMember]
        kHz = 1000,
        [System.Runtime.Serialization.EnumMember]
        MHz = 1000000,
        [System.Runtime.Serialization.EnumMember]
        GHz = 1000000000,
        [System.Runtime.Serialization.EnumMember]
        THz = 1000000000000,
    }

}
