using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using System;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    /// <summary>
    /// FiedProbe specifications for EP33M sensor
    /// </summary>
    public class EP33M : FieldProbeSpecification
    {
        #region << Construction >>
        /// <summary>
        /// Initialize specifications for EP33M sensor
        /// </summary>
        public EP33M()
        {
            Manufacturer = "NARDA";
            Model = "EP33M";
            Version = "1.0";
            SenzorType = SENZORTYPE.External;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            // The frequency span is 700MHz to 3GHz, about 4.3 to 1, and it begins below EP44M's
            // 800MHz ceiling.
            FrequencyRange = new FrequencyRange(null, null, "700MHz", "3GHz")
            {
                IsReadonly = true,
                IsVisible = true
            };
            // The span from 0.3 V/m to 300 V/m is 1000 to 1, the same as EP330.
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.3 V/m", "300 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };
            // Added after their flags are set, so the list carries read-only, visible ranges. Axis
            // is reported as ThreeAxis.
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
