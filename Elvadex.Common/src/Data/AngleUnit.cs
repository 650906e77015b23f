/*
 * Angle unit for data-contract serialization; its one member, Degree (value 1), displays as the
 * degree sign.
 */
using System;

namespace Elvadex.Common.Data
{
    [Serializable, System.Runtime.Serialization.DataContract(Name = "AngleUnit")]
    public enum AngleUnit
    {
        [Text("°")]
        [System.Runtime.Serialization.EnumMember]
        Degree = 1
    }
}
