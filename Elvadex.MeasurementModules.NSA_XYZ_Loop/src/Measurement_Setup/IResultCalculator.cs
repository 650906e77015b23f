/*
 * Declares the result series a loop setup supplies: DSA, measured data and ideal measurement data.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Setup
{
    public interface IResultCalculator
    {
        XYDataSeries GetDSA();
        XYDataSeries GetMeasuredData();
        XYDataSeries GetIdealMeasurementData();
    }
}
