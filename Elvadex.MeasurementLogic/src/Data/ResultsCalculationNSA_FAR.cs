/*
 * Computes a theoretical attenuation in dB from frequency and distance with a single closed-form
 * expression.
 */
using System;

namespace Elvadex.MeasurementLogic.Data
{
    public class ResultsCalculationNSA_FAR
    {
        public static double ComputeNSATheo(double freq, double distance)
        {
            const double r = 50.0;
            // Wave number for wavelength 300/freq, so freq is in MHz and distance in metres.
            double k = 2 * Math.PI / (300.0 / freq);
            double im0 = (5.0 * r) / (2 * Math.PI) * (distance / Math.Sqrt(1 - 1 / Math.Pow(k * distance, 2) + 1 / Math.Pow(k * distance, 4)));
            double im_log = 20.0 * Math.Log10(im0) - 20.0 * Math.Log10(freq);
            return im_log;
        }
    }
}
