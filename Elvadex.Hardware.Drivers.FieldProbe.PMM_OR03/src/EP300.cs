using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using System;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    /// <summary>
    /// FiedProbe specifications for EP300 sensor
    /// </summary>
    public class EP300 : FieldProbeSpecification
    {
        #region << Construction >>
        /// <summary>
        /// Initialize specifications for EP300 sensor
        /// </summary>
        public EP300()
        {
            Manufacturer = "NARDA";
            Model = "EP300";
            Version = "1.0";
            SenzorType = SENZORTYPE.External;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;

            // This uses the same 100kHz to 3GHz span as EP330 and EP301, and the two null
            // arguments are left unset as in every sensor here.
            FrequencyRange = new FrequencyRange(null, null, "100kHz", "3GHz")
            {
                IsReadonly = true,
                IsVisible = true
            };
            // The span from 0.1 V/m to 300 V/m is 3000 to 1, wider than the 1000 to 1 used by most
            // sensors in this set.
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.1 V/m", "300 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };
            // Added after initialisation, so the list gets the read-only, visible ranges. Axis is
            // reported as ThreeAxis.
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
