/*
 * Computes theoretical attenuation values in dB for a transmit and receive antenna above a
 * reflecting ground. The direct and ground-reflected path lengths and their phase difference give
 * a field term for each receive height. EDMax scans heights from rx_h_min to rx_h_max in rx_step
 * increments and keeps the largest term, which ComputeNSATheo subtracts from a frequency-dependent
 * constant.
 */
using System;

namespace Elvadex.MeasurementLogic.Data
{
    public class ResultsCalculationNSA_SAC
    {
        public static double ComputeNSATheo(double frequency, double distance, double tx_h, double rx_h_min, double rx_h_max, double rx_step, byte pol)
        {
            // Zero transmit and minimum receive heights select the simple formula; for example,
            // frequency 100 and distance 10 give 32 - 20*log10(10) = 12.
            if (tx_h == 0 && rx_h_min == 0)
                return 32 - 20.0 * Math.Log10(frequency / distance);
            else
                return 48.92 - 20.0 * Math.Log10(frequency) - EDMax(frequency, distance, tx_h, rx_h_min, rx_h_max, rx_step, pol);
        }

        public static double EDMax(double frequency, double distance, double tx_h, double rx_h_min, double rx_h_max, double rx_step, byte pol)
        {
            double tmp = 0;
            double i = rx_h_min;
            // Seeding with the rx_h_min value keeps max defined even when rx_h_min exceeds
            // rx_h_max and the loop body never runs.
            double max = CalculateTheoreticalED(i, frequency, distance, tx_h, pol);

            while (i <= rx_h_max)
            {
                tmp = CalculateTheoreticalED(i, frequency, distance, tx_h, pol);
                if (tmp > max)
                    max = tmp;

                i += rx_step;

                // make sure the last height is evaluated even if the step overshoots it
                if (i > rx_h_max && i < rx_h_max + rx_step - 0.005)
                    i = rx_h_max;
            }

            return max;
        }

        private static double CalculateTheoreticalED(double rx_h, double frequency, double distance, double tx_h, byte pol)
        {
            double result, phase, cosPhase;
            double r1, r2;

            r1 = DirectPath(distance, tx_h, rx_h);
            r2 = ReflectedPath(distance, tx_h, rx_h);

            // A pol value of 2 is treated as vertical and any other value as horizontal; vertical
            // uses 0 degrees of reflection phase and cubed path lengths, horizontal uses 180
            // degrees.
            if (pol == 2)   /* Vertical polarization */
            {
                phase = DegToRad(0) - WaveNumber(frequency) * (r2 - r1);
                cosPhase = Math.Cos(phase);

                result = Math.Pow(distance, 2) * Math.Sqrt(Math.Pow(r2, 6) + Math.Pow(r1, 6) + 2 * Math.Pow(r1, 3) * Math.Pow(r2, 3) * cosPhase) * Math.Sqrt(49.2) / (Math.Pow(r1, 3) * Math.Pow(r2, 3));
            }
            else /* Horizontal polarization */
            {
                phase = DegToRad(180) - WaveNumber(frequency) * (r2 - r1);
                cosPhase = Math.Cos(phase);

                result = Math.Sqrt(Math.Pow(r2, 2) + Math.Pow(r1, 2) + 2 * r1 * r2 * cosPhase) * Math.Sqrt(49.2) / (r1 * r2);
            }

            return 20.0 * Math.Log10(result);
        }

        private static double DirectPath(double distance, double tx_h, double rx_h)
        {
            return Math.Sqrt(Math.Pow(distance, 2) + Math.Pow(tx_h - rx_h, 2));
        }

        private static double ReflectedPath(double distance, double tx_h, double rx_h)
        {
            return Math.Sqrt(Math.Pow(distance, 2) + Math.Pow(tx_h + rx_h, 2));
        }

        private static double WaveNumber(double frequency)
        {
            // 299.79 is the speed of light in units of 10^6 m/s, so frequency is in MHz and the
            // wave number is per metre.
            return 2.0 * Math.PI * frequency / 299.79;
        }

        private static double DegToRad(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
