/*
 * Anything with a settable Name, marked as a data-contract member.
 */
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{
    public interface INamed
    {
        [DataMember]
        string Name { get; set; }
    }
}
