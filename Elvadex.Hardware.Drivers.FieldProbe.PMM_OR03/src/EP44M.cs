using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using System;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    /// <summary>
    /// FiedProbe specifications for EP44M sensor
    /// </summary>
    public class EP44M : FieldProbeSpecification
    {
        #region << Construction >>
        /// <summary>
        /// Initialize specifications for EP44M sensor
        /// </summary>
        public EP44M()
        {
            Manufacturer = "NARDA";
            Model = "EP44M";
            Version = "1.0";
            SenzorType = SENZORTYPE.External;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            // The frequency span is 100kHz to 800MHz, a ratio of 8000 to 1, and it overlaps EP33M
            // between 700MHz and 800MHz.
            FrequencyRange = new FrequencyRange(null, null, "100kHz", "800MHz")
            {
                IsReadonly = true,
                IsVisible = true
            };
            // The span from 0.25 V/m to 250 V/m is 1000 to 1.
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.25 V/m", "250 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };
            // The ranges are published after initialisation, keeping them read-only and visible.
            // Axis is always ThreeAxis for this isotropic head.
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString())
            {
                IsReadonly = true,
                IsVisible = true
            });
        }
        #endregion

    }
}
