/*
 * Describes the 3 cm² external NARDA B-field sensor as a fixed, read-only specification for the
 * driver's sensor list. Its values match the 100 cm² specification apart from the model text. The
 * constructor stores the range objects in their properties and adds the same instances to
 * DeviceParameters, then appends four read-only string entries.
 */
using System;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.FieldProbe.narda_EFA200_300
{
    /// <summary>
    /// Specification for the 3 cm2 B-field sensor
    /// </summary>
    [Serializable]
    [DataContract]
    public class B_Field_3cm : FieldProbeSpecification
    {
        public B_Field_3cm()
        {
            Manufacturer = "NARDA";
            Model = "B-Field Sensor 3cm2";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.H;
            SenzorType = SENZORTYPE.External;

            // Fixed at 100 kHz to 3 GHz and 0.2 to 320 V/m, visible and read-only, so the range is
            // shown but not edited.
            FrequencyRange = new FrequencyRange(null, null, "100kHz", "3GHz") { IsReadonly = true, IsVisible=true };

            FieldStrengthRange = new FieldStrengthRange(null, null, "0.2 V/m", "320 V/m") { IsReadonly = true, IsVisible = true };

            // Adding the property objects themselves keeps the parameter list and the properties
            // pointing at one instance each.
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            // Axis is Combined. Serial number, field type and calibration date default to "-".
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.Combined.ToString(), null) { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });
        }
    }
}
