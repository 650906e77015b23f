using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using System;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    /// <summary>
    /// FiedProbe specifications for EP183 sensor
    /// </summary>
    public class EP183 : FieldProbeSpecification
    {
        #region << Construction >>
        /// <summary>
        /// Initialize specifications for EP183 sensor
        /// </summary>
        public EP183()
        {
            Manufacturer = "NARDA";
            Model = "EP183";
            Version = "1.0";
            SenzorType = SENZORTYPE.External;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            // The span from 1MHz to 18GHz gives a ratio of 18,000 to 1, and the floor sits ten
            // times above the 100kHz heads.
            FrequencyRange = new FrequencyRange(null, null, "1MHz", "18GHz")
            {
                IsReadonly = true,
                IsVisible = true
            };
            // The span from 0.8 V/m to 800 V/m is 1000 to 1, the same as EP408.
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.8 V/m", "800 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };
            // The parameters are published after initialisation, so they stay read-only and
            // visible. Axis is always ThreeAxis.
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
