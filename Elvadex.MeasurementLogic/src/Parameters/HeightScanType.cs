/*
 * Height scan modes Discrete, Continuous and None, with implicit values 0 to 2.
 */
namespace Elvadex.MeasurementLogic.Parameters
{
    public enum HeightScanType
    {
        Discrete,
        Continuous,
        None
    }
}
