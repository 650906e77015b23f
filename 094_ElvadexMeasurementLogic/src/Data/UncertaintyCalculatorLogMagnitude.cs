using Elvadex.Common.Algo;
using Elvadex.Common.Data;
using Elvadex.Common.IO;

namespace Elvadex.MeasurementLogic.Data {
    /// <summary>
    /// Interpolates uncertainty linearly over the log-magnitude amplitude, ignoring frequency.
    /// </summary>
    public class UncertaintyCalculatorLogMagnitude : UncertaintyCalculatorAdapter {

        protected readonly double _startUncertainty;
        protected readonly double _stopUncertainty;
        protected Line _interpolationLine;

        protected override double GetUncertainty0(double frequency, double value) {
            // The amplitude is the x value of the interpolation line.
            return _interpolationLine.ComputeY(value);
        }
    }
}
