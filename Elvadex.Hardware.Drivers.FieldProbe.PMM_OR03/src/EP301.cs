using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using System;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    /// <summary>
    /// FiedProbe specifications for EP301 sensor
    /// </summary>
    public class EP301 : FieldProbeSpecification
    {
        #region << Construction >>
        /// <summary>
        /// Initialize specifications for EP301 sensor
        /// </summary>
        public EP301()
        {
            Manufacturer = "NARDA";
            Model = "EP301";
            Version = "1.0";
            SenzorType = SENZORTYPE.External;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            // This uses the same 100kHz to 3GHz span as EP300, and the two null arguments are
            // unset.
            FrequencyRange = new FrequencyRange(null, null, "100kHz", "3GHz")
            {
                IsReadonly = true,
                IsVisible = true
            };
            // The span from 1 V/m to 1000 V/m is 1000 to 1, the highest ceiling in this set.
            FieldStrengthRange = new FieldStrengthRange(null, null, "1 V/m", "1000 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };
            // The ranges are published after their flags are set, so callers see them as
            // read-only. Axis is always ThreeAxis for an isotropic electric head.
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
