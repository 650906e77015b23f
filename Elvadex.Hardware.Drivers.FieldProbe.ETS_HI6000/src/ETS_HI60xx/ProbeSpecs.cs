/*
 * Six field probe specifications, one class each. Each constructor fills the base-class identity
 * fields, marks the probe as an isotropic hardware E-field sensor, and builds read-only, visible
 * frequency and field-strength ranges. Each range is assigned to its property and then added to
 * DeviceParameters, followed by a read-only Axis parameter. The ETS_HI6000 driver puts all six
 * into its sensor list, and its PreInit1 copies the selected specification's FrequencyRange into
 * the driver's own range parameter.
 */
using System;
using System.Runtime.Serialization;

using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.ETS_HI60xx
{
    #region HI-6105
    #region HI-6105

    /// <summary>
    /// Of the six classes here, only HI6105 carries the Serializable and DataContract attributes.
    /// </summary>
    [Serializable]
    [DataContract]
    public class HI6105 : FieldProbeSpecification
    {
        /// <summary>
        /// HI-6105 comes first in the driver's sensor list and has the same frequency and
        /// field-strength limits as HI-6005.
        /// </summary>
        public HI6105()
        {
            Manufacturer = "ETS LINDGREN";
            Model = "HI-6105";
            Version = "1.0";
            SenzorType = SENZORTYPE.HW;
            FieldType = FieldStrengthMagnitude.FType.E;
            FieldProbeType = FIELDPROBETYPE.Isotropic;

            // 100kHz to 6GHz is the same span the driver gives its own range parameter before
            // PreInit1 overwrites it with the selected probe's range.
            FrequencyRange = new FrequencyRange("100kHz", "6GHz")
            {
                IsReadonly = true,
                IsVisible = true
            };
            // 0.5 V/m is the lowest lower limit among the six, since the others start at 2.0 V/m.
            // All six end at 800 V/m.
            FieldStrengthRange = new FieldStrengthRange("0.5 V/m","800 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };
            // Parameters are added in the order frequency range, field-strength range, then Axis,
            // and every class here uses the same order.
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);


            // ThreeAxes.ToString() stores the enum member name, "ThreeAxes", as the parameter's
            // initial text.
            DeviceParameters.Add(new StringParameter(
                friendlyName: "Axis",
                initialValue: AXISTYPE.ThreeAxes.ToString())
            {
                IsReadonly = true,
                IsVisible = true
            });
        }
    }

    #endregion

    #region HI-6153
    // HI-6153 probing device.
    // HI-6153 frequency range as stated in manual.
    // E field sensor measurement range as stated in manual.
    // 3 axes mode.
    /* Notes:
         * An electric field antenna measures the electric component of an RF field.
         * Isotropic antennas gives evenly distributed radiation reading in all directions.
         */

    public class HI6153 : FieldProbeSpecification
    {
        /// <summary>
        /// Differs from HI-6105 only in the model name, a 10MHz to 40GHz frequency span and a 2.0
        /// V/m lower field limit. HI-6053 uses the same limits.
        /// </summary>
        public HI6153()
        {
            Manufacturer = "ETS LINDGREN";
            Model = "HI-6153";
            Version = "1.0";
            SenzorType = SENZORTYPE.HW;
            FieldType = FieldStrengthMagnitude.FType.E;
            FieldProbeType = FIELDPROBETYPE.Isotropic;

            FrequencyRange = new FrequencyRange("10MHz", "40GHz")
            {
                IsReadonly = true,
                IsVisible = true
            };
            FieldStrengthRange = new FieldStrengthRange("2.0 V/m", "800 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);


            // The same read-only ThreeAxes Axis entry that every other specification in this file
            // adds.
            DeviceParameters.Add(new StringParameter(
                friendlyName: "Axis",
                initialValue: AXISTYPE.ThreeAxes.ToString())
            {
                IsReadonly = true,
                IsVisible = true
            });
        }
    }
    #endregion

    #region HI-6122
    // Class HI6122 represent HI-6122 probing device.
    // E field sensor measurement range as stated in manual.
    // 3 axes mode.
    // HI-6122 frequency range as stated in manual.
    public class HI6122 : FieldProbeSpecification
    {
        /// <summary>
        /// HI-6122 and HI-6022 set identical values apart from the model name: 10kHz to 1GHz and
        /// 2.0 to 800 V/m.
        /// </summary>
        public HI6122()
        {
            Manufacturer = "ETS LINDGREN";
            Model = "HI-6122";
            Version = "1.0";
            SenzorType = SENZORTYPE.HW;
            FieldType = FieldStrengthMagnitude.FType.E;
            FieldProbeType = FIELDPROBETYPE.Isotropic;

            // 10kHz is the lowest start frequency of the six probes, and the 40GHz of HI-6153 and
            // HI-6053 is the highest end.
            FrequencyRange = new FrequencyRange("10kHz", "1GHz")
            {
                IsReadonly = true,
                IsVisible = true
            };
            FieldStrengthRange = new FieldStrengthRange("2.0 V/m", "800 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);


            DeviceParameters.Add(new StringParameter(
                friendlyName: "Axis",
                initialValue: AXISTYPE.ThreeAxes.ToString())
            {
                IsReadonly = true,
                IsVisible = true
            });
        }
    }
    #endregion

    #region HI-6053
    // Class HI6053 represent HI-6053 probing device.
    // E field sensor measurement range as stated in manual.
    // 3 axes mode.
    // HI-6053 frequency range as stated in manual.
    public class HI6053 : FieldProbeSpecification
    {
        /// <summary>
        /// Matches HI-6153 in every value except Model, so selecting either one gives the driver
        /// the same 10MHz to 40GHz range.
        /// </summary>
        public HI6053()
        {
            Manufacturer = "ETS LINDGREN";
            Model = "HI-6053";
            Version = "1.0";
            SenzorType = SENZORTYPE.HW;
            FieldType = FieldStrengthMagnitude.FType.E;
            FieldProbeType = FIELDPROBETYPE.Isotropic;

            FrequencyRange = new FrequencyRange("10MHz", "40GHz")
            {
                IsReadonly = true,
                IsVisible = true
            };
            FieldStrengthRange = new FieldStrengthRange("2.0 V/m", "800 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);


            DeviceParameters.Add(new StringParameter(
                friendlyName: "Axis",
                initialValue: AXISTYPE.ThreeAxes.ToString())
            {
                IsReadonly = true,
                IsVisible = true
            });
        }
    }
    #endregion

    #region HI-6022
    // Class HI6022 represent HI-6022 probing device.
    // E field sensor measurement range as stated in manual.
    // HI-6022 frequency range as stated in manual.
    public class HI6022 : FieldProbeSpecification
    {
        /// <summary>
        /// Matches HI-6122 in every value except Model.
        /// </summary>
        public HI6022()
        {
            Manufacturer = "ETS LINDGREN";
            Model = "HI-6022";
            Version = "1.0";
            SenzorType = SENZORTYPE.HW;
            FieldType = FieldStrengthMagnitude.FType.E;
            FieldProbeType = FIELDPROBETYPE.Isotropic;
            // Frequency and Measurement Range
            FrequencyRange = new FrequencyRange("10kHz", "1GHz")
            {
                IsReadonly = true,
                IsVisible = true
            };
            FieldStrengthRange = new FieldStrengthRange("2.0 V/m", "800 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);


            // Its header comment leaves out the axis mode, yet this constructor adds the same
            // ThreeAxes parameter as the others.
            DeviceParameters.Add(new StringParameter(
                friendlyName: "Axis",
                initialValue: AXISTYPE.ThreeAxes.ToString())
            {
                IsReadonly = true,
                IsVisible = true
            });
        }
    }
    #endregion

    #region HI-6005
    // HI-6005 probing device.
    // HI-6005 frequency range as stated in manual.
    // E field sensor measurement range as stated in manual.
    // 3 axes mode.
    public class HI6005 : FieldProbeSpecification
    {
        #region Constructors

        /// <summary>
        /// Matches HI-6105 in every value except Model and comes last in the driver's sensor list.
        /// </summary>
        public HI6005()
        {
            Manufacturer = "ETS LINDGREN";
            Model = "HI-6005";
            Version = "1.0";
            SenzorType = SENZORTYPE.HW;
            FieldType = FieldStrengthMagnitude.FType.E;
            FieldProbeType = FIELDPROBETYPE.Isotropic;
            // The driver's constructor placeholder is also 100kHz to 6GHz, so selecting HI-6005 or
            // HI-6105 leaves the driver's range values unchanged after PreInit1.
            FrequencyRange = new FrequencyRange("100kHz", "6GHz")
            {
                IsReadonly = true,
                IsVisible = true
            };
            FieldStrengthRange = new FieldStrengthRange("0.5 V/m", "800 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);


            DeviceParameters.Add(new StringParameter(
                friendlyName: "Axis",
                initialValue: AXISTYPE.ThreeAxes.ToString())
            {
                IsReadonly = true,
                IsVisible = true
            });
        }
        #endregion
    }
    #endregion

    #endregion

}
