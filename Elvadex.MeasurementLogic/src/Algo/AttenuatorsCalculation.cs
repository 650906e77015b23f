/*
 * Works out how much power may pass through a chain of attenuators, or caps a requested power at a
 * signal generator's limit. LimitPower clamps the given PowerMagnitude in place to the generator's
 * PowerLevel maximum, converted to watts. The series overloads merge every bundle into one
 * FactorDataBundle and let it compute the limit per frequency. The list overload walks paired
 * power limits and attenuations and returns a single limit in watts, and GetAttenuation sums
 * attenuations in dB.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers;
using System;
using System.Collections.Generic;
using System.Linq;
using Elvadex.MeasurementLogic.Data;

namespace Elvadex.MeasurementLogic.Algo
{
    public class AttenuatorsCalculation
    {
        /// <summary>
        /// Limit Power to max allowed power
        /// </summary>
        public static void LimitPower(PowerMagnitude power, ISingleFrequencySignalGeneratorDriver sg)
        {
            LogMagnitudeParameter p;
            // A missing generator, a missing PowerLevel parameter or an unset maximum each leaves
            // the power unchanged.
            if (sg != null)
            {
                p = sg.DeviceParameters.Get<LogMagnitudeParameter>("PowerLevel");
                if (p != null)
                {
                    if (p.Max != null)
                    {
                        decimal maxPowerW = Convert.ToDecimal(p.Max.toW());
                        decimal? userValue = power.GetValue(PowerUnit.W);
                        // If userValue is null, the lifted comparison is false and nothing is
                        // changed.
                        if (userValue > maxPowerW)
                        {
                            // Value and unit are both replaced so the stored magnitude is the
                            // maximum in watts.
                            power.Value = maxPowerW; // assign max value
                            power.Unit = PowerUnit.W;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get power limited by all attenuators
        /// </summary>
        public static FrequencyLogMagnitudeSeries GetPowerLimit(double startLimit, params FactorDataBundle[] factorBundles)
        {
            FactorDataBundle bundle = new FactorDataBundle();
            // Bundles are appended in argument order into one combined bundle before the limit is
            // computed.
            foreach (FactorDataBundle b in factorBundles)
            {
                bundle.AddRange(b);
            }
            return bundle.GetMaxPowerLimit(startLimit, true);
        }
        public static FrequencyLogMagnitudeSeries GetPowerLimit(FrequencyLogMagnitudeSeries startLimit, params FactorDataBundle[] factorBundles)
        {
            FactorDataBundle bundle = new FactorDataBundle();
            foreach (FactorDataBundle b in factorBundles)
            {
                bundle.AddRange(b);
            }
            return bundle.GetMaxPowerLimit(startLimit, true);
        }

        /// <summary>
        /// Get power limited by all attenuators in watt
        /// </summary>
        public static PowerMagnitude GetPowerLimit(double startLimit, List<PowerMagnitude> powerLimits, List<LogMagnitude> attenuations, bool reverse = true)
        {
            // Each power limit pairs with the attenuation at the same index, so the lists must
            // match in length.
            if (powerLimits.Count != attenuations.Count)
            {
                throw new ArgumentException("Input lists must be of the same size.");
            }

            double PowerLimit = startLimit;

            if (reverse)
            {
                // Each stage adds its attenuation to the running limit and caps it at that stage's
                // own limit. For example, with start 20, limits [40, 30] dBm and attenuations [10,
                // 6] dB, the reverse walk gives min(26, 30) = 26 and then min(36, 40) = 36.
                for (int i = powerLimits.Count - 1; i >= 0; i--)
                {
                    double maxPower = powerLimits[i].TodBm();
                    // Value.Value throws InvalidOperationException if an attenuation has no value.
                    PowerLimit = Math.Min((double)attenuations[i].Value.Value + PowerLimit, maxPower);
                }
            }
            else
            {
                for (int i = 0; i < powerLimits.Count; i++)
                {
                    double maxPower = powerLimits[i].TodBm();
                    PowerLimit = Math.Min((double)attenuations[i].Value.Value + PowerLimit, maxPower);
                }
            }

            // The final running value is wrapped as a dBW magnitude and converted to watts.
            return new PowerMagnitude((decimal)new LogMagnitude((decimal)PowerLimit, LogUnit.dBW).toW(), PowerUnit.W);
        }

        /// <summary>
        /// Get total attenuation for all attenuators 
        /// </summary>
        public static LogMagnitude GetAttenuation(List<LogMagnitude> attenuations)
        {
            // new decimal() is zero, so an empty list gives 0 dB; once any element's Value is
            // null, the lifted sum stays null.
            decimal? totalAttenutation = new decimal();
            for (int j = 0; j < attenuations.Count; j++)
            {
                totalAttenutation = totalAttenutation + attenuations[j].Value;
            }

            return new LogMagnitude(totalAttenutation, LogUnit.dB);

        }

    }
}
