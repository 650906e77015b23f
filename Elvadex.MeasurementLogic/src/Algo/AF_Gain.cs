/*
 * Converts an antenna factor to linear antenna gain and back, using the free-space wavelength at
 * each frequency. The series overload reads each point, turns a dB/m value into a linear factor,
 * and passes it with the frequency in Hz to the scalar AFToGain. AFToGain and GainToAF share
 * FreqToWaveLen and the impedance constants.
 */
using Elvadex.Common.Data;
using System;

namespace Elvadex.MeasurementLogic.Algo
{
    public class AF_Gain
    {
        /// <summary>
        /// Convert Antenna Factor to Gain
        /// </summary>
        public static FrequencyLogMagnitudeSeries AFToGain(FrequencyLogMagnitudeSeries AFSeries)
        {
            // Output is linear gain, so each point is stored in LogUnit.None whatever unit the
            // input uses.
            FrequencyLogMagnitudeSeries gainSeries = new FrequencyLogMagnitudeSeries("Gain", AFSeries.FrequencyUnit, LogUnit.None);

            double AF, gain;

            for (int i = 0; i < AFSeries.Count; i++)
            {
                AF = System.Convert.ToDouble(AFSeries.GetY(i));
                if (AFSeries.AmplitudeUnit == LogUnit.dBperm)
                {
                    // For example, 20 dB/m becomes 10^(20/20) = 10 per metre; values in any other
                    // unit are taken as already linear.
                    AF = Math.Pow(10, AF / 20.0);
                }
                gain = AFToGain(AF, System.Convert.ToDouble(AFSeries.GetFrequency(i, FrequencyUnit.Hz)));
                // The x value is copied unchanged, so the output keeps the input's frequency unit
                // even though the gain was computed from Hz.
                gainSeries.Add(AFSeries.GetX(i), System.Convert.ToDecimal(gain));
            }

            return gainSeries;
        }

        //Gain in linear

        public static double AFToGain(double AF, double freq)
        {
            double wl = FreqToWaveLen(freq);

            // G = 4π·η0 / (Z0·λ²·AF²); GainToAF solves the same relation for AF, so the two
            // methods invert each other.
            return (4 * Math.PI * Constants.FreeSpaceImpedance) / (Constants.Z0 * wl * wl * AF * AF);
        }

        public static double GainToAF(double G, double freq)
        {
            double wl = FreqToWaveLen(freq);
            return System.Math.Sqrt((4 * Math.PI * Constants.FreeSpaceImpedance) / (Constants.Z0 * wl * wl * G));
        }

        public static double FreqToWaveLen(double freq)
        {
            return Constants.c0 / freq;
        }
    }
}
