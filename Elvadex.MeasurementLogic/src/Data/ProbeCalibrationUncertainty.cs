/*
 * Gives the probe calibration uncertainty for a field-strength reading at a frequency, or NaN
 * where no value applies. Only the Middle TEM cell is covered. Each field type has its own
 * amplitude window, and inside it the result is a flat 0.15 from 5 kHz to 150 MHz. Magnetic and
 * power-density readings given in mV/m skip the windows and scale with their raw value.
 */
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Settings;
using System;
using System.Runtime.CompilerServices;

namespace Elvadex.MeasurementLogic.Data
{
    public class ProbeCalibrationUncertainty
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetValue(FieldStrengthMagnitude fieldStrength, FrequencyMagnitude frequency, double y, TEMCellConfig temCellConfig)
        {
            double mhz;
            double khz;
            double cmFactor;
            // The cell is matched by comparing its name with the enum member's string. Any other
            // name yields NaN before frequency is read.
            if (temCellConfig.Name != TEMCellConfig.TEMCellType.Middle.ToString())
            {
                return double.NaN;
            }

            // Both units are read because the lower limit is checked in kHz and the upper in MHz.
            // For example, 100 kHz gives khz 100 and mhz 0.1, which passes both checks and yields
            // 0.15.
            khz = Convert.ToDouble(frequency.GetValue(FrequencyUnit.kHz));
            mhz = Convert.ToDouble(frequency.GetValue(FrequencyUnit.MHz));

            if (fieldStrength.FieldStrengthFType == FieldStrengthMagnitude.FType.Magnetic)
            {
                if (fieldStrength.Unit == FieldStrengthUnit.mVperm)
                {
                    // The raw number is used with no unit conversion and no range or frequency
                    // check. A value of 200 gives 0.15 * 200 / 100 = 0.3.
                    cmFactor = Convert.ToDouble(fieldStrength.Value);
                    return 0.15 * cmFactor / 100;
                }
                double ma = Convert.ToDouble(fieldStrength.GetValue(FieldStrengthUnit.mAperm));
                // The magnetic window is 0.1 to 250 mA/m inclusive.
                if (ma < 0.1)
                {
                    return double.NaN;
                }
                if (ma > 250)
                {
                    return double.NaN;
                }
                if (khz < 5)
                {
                    return double.NaN;
                }
                if (mhz <= 150)
                {
                    return 0.15;
                }
                return double.NaN;
            }
            if (fieldStrength.FieldStrengthFType == FieldStrengthMagnitude.FType.Electric)
            {
                // The electric window is 0.5 to 660 V/m inclusive.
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
                    return 0.15;
                }
                return double.NaN;
            }
            if (fieldStrength.FieldStrengthFType == FieldStrengthMagnitude.FType.PowerDensity)
            {
                if (fieldStrength.Unit == FieldStrengthUnit.mVperm)
                {
                    cmFactor = Convert.ToDouble(fieldStrength.Value);
                    return 0.15 * cmFactor / 100;
                }
                // The power-density window is 0.6 to 800000 mW/m² inclusive.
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
                    return 0.15;
                }
                return double.NaN;
            }
            // Any other field type has no calibration value.
            return double.NaN;
        }
    }
}
