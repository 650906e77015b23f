/*
 * Holds the fixed specification of an external three-axis magnetic-field probe. The constructor
 * sets the identity fields, the H probe type and the Magnetic field type. It then creates
 * read-only frequency and A/m field-strength ranges and registers them in DeviceParameters, ahead
 * of the axis, serial, field-type and calibration entries.
 */
using System;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using System.Runtime.Serialization;
using Elvadex.Hardware.Drivers.Parameter.Base;
using static Elvadex.Hardware.Drivers.FieldProbeDriver;
using static Elvadex.Hardware.Drivers.FieldProbeSpecification;

namespace Elvadex.Hardware.Drivers.FieldProbe.vendor_narda_NBM5xx
{
    [Serializable]
    [DataContract]
    public class HF3061 : Elvadex.Hardware.Drivers.FieldProbeSpecification   
    {
        public HF3061()
        {
            Manufacturer = "NARDA";
            Model = "HF3061";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.H;
            FieldType = FieldStrengthMagnitude.FType.Magnetic;
            SenzorType = SENZORTYPE.External;
            // This probe covers a lower band than HF0191, 300kHz to 30MHz instead of 27MHz to
            // 1GHz.
            FrequencyRange = new FrequencyRange(null, null, "300kHz", "30MHz") { IsReadonly = true, IsVisible = true };
            // The floor is 0.012 A/m, below HF0191's 0.018 A/m, while the 16 A/m ceiling is the
            // same.
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.012 A/m", "16 A/m") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });

        }
    }
}
