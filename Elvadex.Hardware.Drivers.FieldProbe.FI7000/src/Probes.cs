/*
 * Defines three field probe specifications that differ only in model text and in their frequency
 * and field strength limits. Each constructor sets the inherited identity properties and marks the
 * probe as E type. It builds read-only, visible range parameters and appends them to
 * DeviceParameters. Then it adds five read-only string entries for axis, model, serial number,
 * firmware and status.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Base = Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.FI7000
{
    [Serializable, DataContract]
    public class FL7040 : FieldProbeSpecification
    {
        public FL7040()
        {
            Manufacturer = "Amplifier Research";
            Model = "FL7040";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            // Limits are passed as unit-bearing strings, here 2 MHz to 40 GHz.
            FrequencyRange = new FrequencyRange(min: "2MHz", max: "40GHz") { IsReadonly = true, IsVisible = true };
            FieldStrengthRange = new FieldStrengthRange(min: "2 V/m", max: "1000 V/m") { IsReadonly = true, IsVisible = true };

            // The range properties are added only after being assigned above; adding them earlier
            // would add whatever the properties held before.
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            // Axis starts as ThreeAxis, and the identity fields start as "-" until values are filled in
            // from the probe.
            DeviceParameters.Add(new Base.StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true });
            // This list entry is separate from the Model property set above and starts as "-"
            // instead of the fixed model text.
            DeviceParameters.Add(new Base.StringParameter("Model", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new Base.StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new Base.StringParameter("Firmware", "-") { IsReadonly = true, IsVisible = true });
            // Seven additions in a fixed order: two ranges, then axis, model, serial number,
            // firmware and status.
            DeviceParameters.Add(new Base.StringParameter("Status", "-") { IsReadonly = true, IsVisible = true });
        }
    }

    [Serializable, DataContract]
    public class FL7060 : FieldProbeSpecification
    {
        /// <summary>
        /// Same as the previous probe except the upper frequency, 60 GHz instead of 40 GHz.
        /// </summary>
        public FL7060()
        {
            Manufacturer = "Amplifier Research";
            Model = "FL7060";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            FrequencyRange = new FrequencyRange(min: "2MHz", max: "60GHz") { IsReadonly = true, IsVisible = true };
            FieldStrengthRange = new FieldStrengthRange(min: "2 V/m", max: "1000 V/m") { IsReadonly = true, IsVisible = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            // Axis is stored as the ToString text of ThreeAxis, not as the enum value.
            DeviceParameters.Add(new Base.StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new Base.StringParameter("Model", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new Base.StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new Base.StringParameter("Firmware", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new Base.StringParameter("Status", "-") { IsReadonly = true, IsVisible = true });
        }
    }

    [Serializable, DataContract]
    public class PL7004 : FieldProbeSpecification
    {
        public PL7004()
        {
            Manufacturer = "Amplifier Research";
            Model = "PL7004";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            FrequencyRange = new FrequencyRange(min: "800MHz", max: "3.6GHz") { IsReadonly = true, IsVisible = true };
            // An 800/80 = 10:1 field strength span, against 1000/2 = 500:1 for the other two
            // probes; this probe's frequency limits are also the narrowest here.
            FieldStrengthRange = new FieldStrengthRange(min: "80 V/m", max: "800 V/m") { IsReadonly = true, IsVisible = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            DeviceParameters.Add(new Base.StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new Base.StringParameter("Model", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new Base.StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new Base.StringParameter("Firmware", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new Base.StringParameter("Status", "-") { IsReadonly = true, IsVisible = true });
        }
    }
}
