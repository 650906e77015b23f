/*
 * Gives a fixed description of an external three-axis electric-field probe that covers 1MHz to
 * 40GHz and 0.8 to 800 V/m. The constructor sets the identity fields first, then builds both
 * ranges as read-only and visible. Last, it appends the ranges and an Axis string to
 * DeviceParameters, so the list mirrors the two range properties.
 */
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using System;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    /// <summary>
    /// FiedProbe specifications for EP408 sensor
    /// </summary>
    public class EP408 : FieldProbeSpecification
    {
        #region << Construction >>
        /// <summary>
        /// Initialize specifications for EP408 sensor
        /// </summary>
        public EP408()
        {
            Manufacturer = "NARDA";
            Model = "EP408";
            Version = "1.0";
            SenzorType = SENZORTYPE.External;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            FrequencyRange = new FrequencyRange(null, null, "1MHz", "40GHz")
            {
                IsReadonly = true,
                IsVisible = true
            };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.8 V/m", "800 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            // Axis is published as text, not as the enum, so a reader of DeviceParameters sees the
            // string "ThreeAxis" under the name "Axis".
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString())
            {
                IsReadonly = true,
                IsVisible = true
            });
        }
        #endregion

    }
}
