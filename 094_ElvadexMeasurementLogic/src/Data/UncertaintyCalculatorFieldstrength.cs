using Elvadex.Common.Algo;
using Elvadex.Common.Data;
using Elvadex.Common.IO;

namespace Elvadex.MeasurementLogic.Data {
    /// <summary>
    /// Interpolates uncertainty linearly over the field strength amplitude, ignoring frequency.
    /// </summary>
    public class UncertaintyCalculatorFieldstrength : UncertaintyCalculatorAdapter {

        protected readonly double _startUncertainty;
        protected readonly double _stopUncertainty;
        protected Line _interpolationLine;

        protected override double GetUncertainty0(double frequency, double value) {
            // The field strength is the x value of the interpolation line.
            return _interpolationLine.ComputeY(value);
        }
    }
}
