/*
 * Gives a fixed description of an external three-axis electric-field probe. Its frequency range
 * runs from 0.1MHz to 3.6GHz and its field strength from 0.15 to 300 V/m. Both ranges are set
 * read-only and visible before the constructor appends them, with an Axis string, to
 * DeviceParameters. No state changes after construction.
 */
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using System;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    /// <summary>
    /// FiedProbe specifications for EP333 sensor
    /// </summary>
    public class EP333 : FieldProbeSpecification
    {
        #region << Construction >>
        /// <summary>
        /// Initialize specifications for EP333 sensor
        /// </summary>
        public EP333()
        {
            Manufacturer = "NARDA";
            Model = "EP333";
            Version = "1.0";
            SenzorType = SENZORTYPE.External;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            // Both limits are unit-suffixed strings, so changing a limit means editing the text
            // and its unit suffix together.
            FrequencyRange = new FrequencyRange(null, null, "0.1MHz", "3.6GHz")
            {
                IsReadonly = true,
                IsVisible = true
            };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.15 V/m", "300 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };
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
