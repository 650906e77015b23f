/*
 * Base for uncertainty calculators that apply only inside a frequency window and an amplitude
 * window. GetUncertainty first runs CheckRanges and returns NaN outside either window; otherwise
 * it hands the frequency and value, as doubles, to the subclass's GetUncertainty0. Subclass
 * constructors parse text settings through ParseRange and its typed variants, convert frequency
 * bounds to MHz, and may narrow the amplitude window, which starts unbounded in the constructors
 * that take no amplitude bounds. Every constructor sets the unit to dB.
 */
using System;
using Elvadex.Common.Data;
using Elvadex.Common.IO;

namespace Elvadex.MeasurementLogic.Data {
    public abstract class UncertaintyCalculatorAdapter : IUncertaintyCalculator {

        #region Variables

        protected double _startAmplitude;
        protected double _startFrequency;
        protected double _stopAmplitude;
        protected double _stopFrequency;
        protected string unit;

        #endregion

        protected abstract double GetUncertainty0(double frequency, double value);

        protected UncertaintyCalculatorAdapter() {
            _startAmplitude = double.NegativeInfinity;
            _stopAmplitude = double.PositiveInfinity;
            unit = "dB";
        }

        protected UncertaintyCalculatorAdapter(string frequencyRange) {
            _startAmplitude = double.NegativeInfinity;
            _stopAmplitude = double.PositiveInfinity;
            ParseFrequencyRange(frequencyRange);
            unit = "dB";
        }

        protected UncertaintyCalculatorAdapter(double startAmplitude, double startFrequency, double stopAmplitude, double stopFrequency) {
            _startAmplitude = startAmplitude;
            _stopAmplitude = stopAmplitude;
            _startFrequency = startFrequency;
            _stopFrequency = stopFrequency;
            unit = "dB";
        }

        #region IUncertaintyCalculator implementation

        public double GetUncertainty(decimal frequency, decimal value) {

            var frq = CheckRanges(frequency, value);
            
            // NaN from CheckRanges marks a point outside a window; returning it lets
            // UncertaintyCalculation move on to its next calculator.
            if (double.IsNaN(frq))
                return double.NaN;

            return GetUncertainty0(frq, Convert.ToDouble(value)); 
        }

        public string Unit {
            get { return unit; }
        }

        #endregion

        #region Utils

        protected void ParseFrequencyRange(string frequencyRange) {

            var tmp = ParseRange(frequencyRange);
            // Bounds are stored in MHz, so frequencies passed to CheckRanges must be in MHz as
            // well.
            _startFrequency = Convert.ToDouble(
                new FrequencyMagnitude(tmp[0]).GetValue(FrequencyUnit.MHz).Value);
            _stopFrequency = Convert.ToDouble(
                new FrequencyMagnitude(tmp[1]).GetValue(FrequencyUnit.MHz).Value);
        }

        protected double[] ParseLogAmplitudeRange(string range) {
            var tmp = ParseRange(range);
            return new double[] {
                Convert.ToDouble(new LogMagnitude(tmp[0]).Value),
                Convert.ToDouble(new LogMagnitude(tmp[1]).Value)
            };
        }

        protected double[] ParseFieldstrengRange(string range) {
            var tmp = ParseRange(range);
            return new double[] {
                Convert.ToDouble(new FieldStrengthMagnitude(tmp[0]).Value),
                Convert.ToDouble(new FieldStrengthMagnitude(tmp[1]).Value)

            };
        }

        protected string[] ParseRange(string range) {
            var tmp = range.ParseRange();

            // A null result means the text is not a range; the trimmed text then serves as both
            // bounds, so "0.5" becomes {"0.5", "0.5"}.
            if (tmp  == null) {
                var single = range.Trim();
                tmp = new string[] { single, single };
            }

            return tmp;
        }

        protected double CheckRanges(decimal frequency, decimal amplitude) {

            var frq = Convert.ToDouble(frequency);
            // Bounds are inclusive: with a 10 to 100 MHz window, 100 passes and 100.5 gives NaN.
            if (frq < _startFrequency || frq > _stopFrequency)
                return double.NaN;

            var amp = Convert.ToDouble(amplitude);
            if(amp < _startAmplitude || amp > _stopAmplitude)
                return double.NaN;

            // The converted frequency is the success result; a decimal never converts to NaN, so
            // NaN here only marks a point outside a window.
            return frq;
        }
        #endregion

    }
}
