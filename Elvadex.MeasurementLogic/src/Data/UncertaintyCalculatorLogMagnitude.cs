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

        /// <summary>
        /// The uncertainty (one value or a range, in dB) applies over the amplitude range given
        /// by tolerance, e.g. "0.1 - 0.5" over "0 dB - -60 dB" rises linearly from 0.1 at 0 dB
        /// to 0.5 at -60 dB.
        /// </summary>
        public UncertaintyCalculatorLogMagnitude(string frequencyRange, string uncertainty, string tolerance) : base(frequencyRange) {
            var uncertainties = ParseLogAmplitudeRange(uncertainty);
            _startUncertainty = uncertainties[0];
            _stopUncertainty = uncertainties[1];
            var amplitudes = ParseLogAmplitudeRange(tolerance);
            _interpolationLine = amplitudes[0] == amplitudes[1]
                ? new Line(0, _startUncertainty)
                : new Line(amplitudes[0], amplitudes[1], _startUncertainty, _stopUncertainty);
            _startAmplitude = System.Math.Min(amplitudes[0], amplitudes[1]);
            _stopAmplitude = System.Math.Max(amplitudes[0], amplitudes[1]);
        }

        protected override double GetUncertainty0(double frequency, double value) {
            // The amplitude is the x value of the interpolation line.
            return _interpolationLine.ComputeY(value);
        }
    }
}
