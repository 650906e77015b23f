/*
 * Unit enum with a single member, None, whose value is 1.
 */
namespace Elvadex.Common.Data
{
    public enum NoUnit
    {
        None=1
    }
}
