/*
 * Gives an uncertainty interpolated along a line over a field strength window. Points outside the
 * frequency or field strength window return NaN through the base class.
 */
using Elvadex.Common.Algo;
using Elvadex.Common.Data;
using Elvadex.Common.IO;

namespace Elvadex.MeasurementLogic.Data {
    public class UncertaintyCalculatorFieldstrength : UncertaintyCalculatorAdapter {

        protected readonly double _startUncertainty;
        protected readonly double _stopUncertainty;
        protected Line _interpolationLine;

        /// <summary>
        /// The uncertainty (one value or a range, in dB) applies over the field strength range
        /// given by tolerance, e.g. "1 V/m - 10 V/m", interpolated linearly in between.
        /// </summary>
        public UncertaintyCalculatorFieldstrength(string frequencyRange, string uncertainty, string tolerance) : base(frequencyRange) {
            var uncertainties = ParseLogAmplitudeRange(uncertainty);
            _startUncertainty = uncertainties[0];
            _stopUncertainty = uncertainties[1];
            var fieldStrengths = ParseFieldstrengRange(tolerance);
            // When the two bounds coincide, the four-argument form is not used; the two-argument
            // line is built from the start uncertainty instead.
            _interpolationLine = fieldStrengths[0] == fieldStrengths[1]
                ? new Line(0, _startUncertainty)
                : new Line(fieldStrengths[0], fieldStrengths[1], _startUncertainty, _stopUncertainty);
            // Min and max let the tolerance be written in either order, so "10 V/m - 1 V/m" still
            // admits 1 to 10 V/m.
            _startAmplitude = System.Math.Min(fieldStrengths[0], fieldStrengths[1]);
            _stopAmplitude = System.Math.Max(fieldStrengths[0], fieldStrengths[1]);
        }

        protected override double GetUncertainty0(double frequency, double value) {
            return _interpolationLine.ComputeY(value);
        }
    }
}
