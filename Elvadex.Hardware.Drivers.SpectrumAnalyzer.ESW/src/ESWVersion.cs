/*
 * Holds the driver version number that the ESW constructor assigns to its version field.
 */
namespace Elvadex.Hardware.Drivers.SpectrumAnalyzer.ESW
{
    public partial class ESW
    {
        private const float ESWVersion = 1.4f;
    }
}
