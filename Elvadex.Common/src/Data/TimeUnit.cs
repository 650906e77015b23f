/*
 * From ms upward, values are milliseconds per unit; ps, ns and us hold -2, -1 and 0.
 */
namespace Elvadex.Common.Data
{
    public enum TimeUnit{
        ps = -2,
        ns = -1,
        us = 0,
        ms = 1,
        s = 1000,
        min = 60 * 1000,
        h = 60 * 60 * 1000,
    }
}
