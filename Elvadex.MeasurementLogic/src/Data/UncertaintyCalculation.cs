/*
 * Combines several uncertainty calculators into one lookup. Each query asks them in the order they
 * were added and takes the first answer that is not NaN, so an earlier calculator wins where
 * windows overlap. A series is evaluated point by point into a named list.
 */
using System.Collections.Generic;
using Elvadex.Common;
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Data {
    public class UncertaintyCalculation {

        private readonly List<IUncertaintyCalculator> _calculators;

        public UncertaintyCalculation() {
            _calculators = new List<IUncertaintyCalculator>();
        }

        public string Unit {
            get {
                // With no calculators the unit is null; otherwise the first calculator's unit
                // stands for all of them.
                if (_calculators.Count == 0)
                    return null;
                return _calculators[0].Unit;
            }
        }

        public void AddCalculator(IUncertaintyCalculator calculator) {
            _calculators.Add(calculator);
        }

        public double GetUncertainty(decimal frequency, decimal amplitude) {
            
            foreach (var calc in _calculators) {
                var value = calc.GetUncertainty(frequency, amplitude);
                if (!double.IsNaN(value))
                    return value;
            }
            return double.NaN;

        }

        public ValuesList<double> GetUncertainty(XYDataSeries series) {

            if (series is FrequencyLogMagnitudeSeries) {
                // Working on a copy set to MHz leaves the caller's series unchanged and matches
                // the adapters, which store their frequency bounds in MHz.
                series = series.Copy(false);
                ((FrequencyLogMagnitudeSeries)series).FrequencyUnit = FrequencyUnit.MHz;
            }

            var res = new ValuesList<double>("Uncertainty", Unit);
            for (var i = 0; i < series.Count; i++) {
                res.Add(GetUncertainty(series.GetX(i), series.GetY(i)));
            }

            return res;
        }
    }
}
