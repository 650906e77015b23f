/*
 * Gives the probe isotropy uncertainty: a flat 0.92 for readings inside each field type's
 * amplitude window and frequency band, and NaN otherwise or for any TEM cell other than Middle.
 * The windows match the calibration uncertainty. Here, though, mV/m readings get no separate path
 * and go through the windows too. The magnetic branch checks its lower frequency bound in MHz, so
 * its band starts at 5 MHz rather than 5 kHz.
 */
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Settings;
using System;
using System.Runtime.CompilerServices;

namespace Elvadex.MeasurementLogic.Data
{
    public class ProbeIsotropyUncertainty
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetValue(FieldStrengthMagnitude fieldStrength, FrequencyMagnitude frequency, double y, TEMCellConfig temCellConfig)
        {
            double mhz;
            double khz;
            if (temCellConfig.Name != TEMCellConfig.TEMCellType.Middle.ToString())
            {
                return double.NaN;
            }

            khz = Convert.ToDouble(frequency.GetValue(FrequencyUnit.kHz));
            mhz = Convert.ToDouble(frequency.GetValue(FrequencyUnit.MHz));

            if (fieldStrength.FieldStrengthFType == FieldStrengthMagnitude.FType.Magnetic)
            {
                // Magnetic readings must lie between 0.1 and 250 mA/m inclusive.
                double mAm = Convert.ToDouble(fieldStrength.GetValue(FieldStrengthUnit.mAperm));
                if (mAm < 0.1)
                {
                    return double.NaN;
                }
                if (mAm > 250)
                {
                    return double.NaN;
                }
                // Frequency is read again in MHz for the lower bound. A 1 MHz reading therefore
                // returns NaN here but passes the electric branch's 5 kHz check.
                double mhzValue = Convert.ToDouble(frequency.GetValue(FrequencyUnit.MHz));
                if (mhzValue < 5)
                {
                    return double.NaN;
                }
                if (mhzValue <= 150)
                {
                    return 0.92;
                }
                return double.NaN;
            }
            if (fieldStrength.FieldStrengthFType == FieldStrengthMagnitude.FType.Electric)
            {
                // Electric readings need 0.5 to 660 V/m, from 5 kHz to 150 MHz.
                double v = Convert.ToDouble(fieldStrength.GetValue(FieldStrengthUnit.Vperm));
                if (v < 0.5)
                {
                    return double.NaN;
                }
                if (v > 660)
                {
                    return double.NaN;
                }
                if (khz < 5)
                {
                    return double.NaN;
                }
                if (mhz <= 150)
                {
                    return 0.92;
                }
                return double.NaN;
            }
            if (fieldStrength.FieldStrengthFType == FieldStrengthMagnitude.FType.PowerDensity)
            {
                // Power density needs 0.6 to 800000 mW/m². For example, 1000 mW/m² at 10 MHz
                // yields 0.92.
                double w1 = Convert.ToDouble(fieldStrength.GetValue(FieldStrengthUnit.mWperm2));
                if (w1 < 0.6)
                {
                    return double.NaN;
                }
                if (w1 > 800000)
                {
                    return double.NaN;
                }
                if (khz < 5)
                {
                    return double.NaN;
                }
                if (mhz <= 150)
                {
                    return 0.92;
                }
                return double.NaN;
            }
            // Other field types have no isotropy value.
            return double.NaN;
        }
    }
}
