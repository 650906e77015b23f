/*
 * Indexed, named series of frequency values sharing one settable unit.
 */
namespace Elvadex.Common.Data
{
    public interface IFrequencyDataSeries
    {
        FrequencyMagnitude GetFrequencyMagnitude(int i);
        FrequencyUnit FrequencyUnit { get; set; }
        int Count { get; }
        string Name { get; set; }
    }
}
