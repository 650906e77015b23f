/*
 * Describes one external electric-field probe as fixed, read-only data; nothing is read from
 * hardware. The constructor fills the identity fields, builds a frequency range from 100kHz to
 * 1GHz and a field-strength range from 0.05 to 50 V/m, and then appends both ranges and a
 * three-axis entry to DeviceParameters. The ranges must be assigned before they are added, or the
 * list would get whatever the properties held earlier.
 */
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using System;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    /// <summary>
    /// FiedProbe specifications for EP105 sensor
    /// </summary>
    [DataContract, Serializable]
    public class EP105 : FieldProbeSpecification
    {
        #region << Construction >>
        /// <summary>
        /// Initialize specifications for EP105 sensor
        /// </summary>
        public EP105()
        {
            Manufacturer = "NARDA";
            Model = "EP105";
            Version = "1.0";
            SenzorType = SENZORTYPE.External;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            FrequencyRange = new FrequencyRange(null, null, "100kHz", "1GHz")
            {
                IsReadonly = true,
                IsVisible = true
            };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.05 V/m", "50 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            // Axis is stored as the enum's name text, so a consumer compares against
            // AXISTYPE.ThreeAxis.ToString() rather than the enum value.
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString())
            {
                IsReadonly = true,
                IsVisible = true
            });
        }
        #endregion

    }
}
