using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using System;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    /// <summary>
    /// FiedProbe specifications for EP33A sensor
    /// </summary>
    public class EP33A : FieldProbeSpecification
    {
        #region << Construction >>
        /// <summary>
        /// Initialize specifications for EP33A sensor
        /// </summary>
        public EP33A()
        {
            Manufacturer = "NARDA";
            Model = "EP33A";
            Version = "1.0";
            SenzorType = SENZORTYPE.External;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            // This is a narrow band from 925MHz to 960MHz, only 35MHz wide, so frequencies outside
            // it fall beyond this sensor's span.
            FrequencyRange = new FrequencyRange(null, null, "925MHz", "960MHz")
            {
                IsReadonly = true,
                IsVisible = true
            };
            // The span from 0.03 V/m to 30 V/m is 1000 to 1, the lowest floor in this set and
            // shared with EP33B.
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.03 V/m", "30 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };
            // The parameters are published after initialisation so they stay read-only and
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
