/*
 * Metric prefixes plus ONE, with both µ and u; values implicit from 0.
 */
namespace Elvadex.Common.Data
{
    public enum UnitScale
    {
        ONE,
        p,
        n,
        µ,
        u,
        m,
        c,
        d,
        k,
        M,
        G
    }
}
