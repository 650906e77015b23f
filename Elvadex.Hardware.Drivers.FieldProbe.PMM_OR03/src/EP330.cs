using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using System;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    /// <summary>
    /// FiedProbe specifications for EP330 sensor
    /// </summary>
    public class EP330 : FieldProbeSpecification
    {
        #region << Construction >>
        /// <summary>
        /// Initialize specifications for EP330 sensor
        /// </summary>
        public EP330()
        {
            Manufacturer = "NARDA";
            Model = "EP330";
            Version = "1.0";
            SenzorType = SENZORTYPE.External;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            // The frequency span is 100kHz to 3GHz, a ratio of 30,000 to 1, matching EP300 and
            // EP301.
            FrequencyRange = new FrequencyRange(null, null, "100kHz", "3GHz")
            {
                IsReadonly = true,
                IsVisible = true
            };
            // The span from 0.3 V/m to 300 V/m is 1000 to 1. Only the floor differs from EP300.
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.3 V/m", "300 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };
            // The ranges are added after initialisation so the published parameters stay read-only
            // and visible. Axis is always ThreeAxis for this isotropic head.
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
