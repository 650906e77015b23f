/*
 * Estimates VSWR uncertainty from a reflection coefficient uncertainty fj. It shifts the
 * reflection coefficient derived from the reading up and down by fj and converts each result back
 * to VSWR.
 */
using System;
using System.Linq;
using Elvadex.Common.IO;

namespace Elvadex.MeasurementLogic.Data {
    public class UncertaintyCalculatorVSWR : UncertaintyCalculatorAdapter {

        protected readonly double fj;

        /// <summary>
        /// fj is the measuring system's reflection coefficient uncertainty, e.g. "0.02".
        /// </summary>
        public UncertaintyCalculatorVSWR(string frequencyRange, string fj) : base(frequencyRange) {
            this.fj = Elvadex.Common.IO.Utils.StringToDouble(fj);
        }

        protected override double GetUncertainty0(double frequency, double VSWR) {

            var gamma = Math.Abs((VSWR - 1) / (VSWR + 1));

            var vswrmin = (1 + gamma + fj) / (1 - gamma - fj);
            var vswrmax = (1 + gamma - fj) / (1 - gamma + fj);
            // Example: VSWR 1.5 and fj 0.02 give gamma 0.2, vswrmin about 1.564 and vswrmax about
            // 1.439, so the larger gap, 0.064, is returned.
            double uncert = Math.Max(vswrmin - VSWR, VSWR - vswrmax);

            return uncert;
        }
    }
}
