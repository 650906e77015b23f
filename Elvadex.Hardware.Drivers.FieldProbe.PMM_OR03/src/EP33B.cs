/*
 * Gives a fixed description of an external three-axis electric-field probe limited to the narrow
 * 1805MHz to 1880MHz band, with a field strength from 0.03 to 30 V/m. The constructor builds both
 * ranges as read-only and visible, then appends them and an Axis string to DeviceParameters. That
 * order keeps the list holding the configured ranges.
 */
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using System;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    /// <summary>
    /// FiedProbe specifications for EP33B sensor
    /// </summary>
    public class EP33B : FieldProbeSpecification
    {
        #region << Construction >>
        /// <summary>
        /// Initialize specifications for EP33B sensor
        /// </summary>
        public EP33B()
        {
            Manufacturer = "NARDA";
            Model = "EP33B";
            Version = "1.0";
            SenzorType = SENZORTYPE.External;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            FrequencyRange = new FrequencyRange(null, null, "1805MHz", "1880MHz")
            {
                IsReadonly = true,
                IsVisible = true
            };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.03 V/m", "30 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };
            // Adding these before the ranges were assigned above would publish whatever the
            // properties held at that point instead of the configured ranges.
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
