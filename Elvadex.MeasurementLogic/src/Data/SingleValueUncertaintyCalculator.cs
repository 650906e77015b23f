/*
 * Returns one fixed uncertainty for any amplitude inside the frequency window, leaving the window
 * checks to the base adapter.
 */
using Elvadex.Common.Data;
using Elvadex.Common.IO;

namespace Elvadex.MeasurementLogic.Data {
    /// <summary>
    /// This class simply returns uncertainty.
    /// </summary>
    public class SingleValueUncertaintyCalculator : UncertaintyCalculatorAdapter {

        protected readonly double _uncertainty;

        public SingleValueUncertaintyCalculator(string frequencyRange, string uncertainty) : base(frequencyRange) {
            // A range text keeps only its first bound.
            _uncertainty = ParseLogAmplitudeRange(uncertainty)[0];
        }

        protected override double GetUncertainty0(double frequency, double value) {
            return _uncertainty;
        }
    }
}
