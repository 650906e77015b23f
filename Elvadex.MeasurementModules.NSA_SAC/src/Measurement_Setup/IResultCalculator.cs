/*
 * Declares the result series a setup supplies: NSA, DSA from a given NSA series, theory and ideal
 * measurement data.
 */
using Elvadex.Common;
using Elvadex.Common.Data;

namespace Elvadex.MeasurementModules.NSA_SAC.Measurement_Setup {

	public interface IResultCalculator {
		XYDataSeries GetNSA();
		XYDataSeries GetDSA(XYDataSeries nsaSeries);
		XYDataSeries GetTheory();
		XYDataSeries GetIdealMeasurementData();
	}
}
