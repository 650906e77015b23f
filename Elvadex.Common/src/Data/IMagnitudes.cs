/*
 * Exposes a pair of quantities, Magnitude1 and Magnitude2.
 */
namespace Elvadex.Common.Data
{
    public interface IMagnitudes
    {
        IMagnitude Magnitude1 { get; }
        IMagnitude Magnitude2 { get; }
    }
}
