/*
 * Turns a VSWR reading into a return-loss uncertainty in dB, reusing the VSWR parent's parsing of
 * the reflection uncertainty into fj.
 */
using System;
using System.Linq;
using Elvadex.Common.IO;

namespace Elvadex.MeasurementLogic.Data {
    public class UncertaintyCalculatorReturnLoss : UncertaintyCalculatorVSWR {

        protected readonly double UVRC;

        public UncertaintyCalculatorReturnLoss(string frequencyRange, string uvrc)
            : base(frequencyRange, uvrc) {
            UVRC = fj;
        }

        protected override double GetUncertainty0(double frequency, double VSWR) {

            var gamma = Math.Abs((VSWR - 1) / (VSWR + 1));

            var rl = 20 * Math.Log10(gamma);
            // Example: VSWR 1.5 gives gamma 0.2; with UVRC 0.02, rl is -13.98, rlmax -13.15 and
            // rlmin -14.89, so the larger gap, 0.92 dB, is returned.
            var rlmax = 20 * Math.Log10(gamma + UVRC);
            var rlmin = 20 * Math.Log10(gamma - UVRC);

            var uncert = Math.Max(rlmax - rl, rl - rlmin);
            
            return uncert;
        }


    }
}
