/*
 * Describes an external three-axis electric-field probe as a serializable specification. The
 * constructor sets fixed identity values and two read-only ranges. It then registers those ranges,
 * followed by axis, serial, field-type and calibration text entries, in DeviceParameters in that
 * order.
 */
using System;
using Elvadex.Hardware.Drivers.Parameter;
using System.Runtime.Serialization;
using Elvadex.Hardware.Drivers.Parameter.Base;
using static Elvadex.Hardware.Drivers.FieldProbeDriver;
using static Elvadex.Hardware.Drivers.FieldProbeSpecification;

namespace Elvadex.Hardware.Drivers.FieldProbe.vendor_narda_NBM5xx
{
    [Serializable]
    [DataContract]
    public class EF0392 : Elvadex.Hardware.Drivers.FieldProbeSpecification   
    {
        public EF0392()
        {
            Manufacturer = "NARDA";
            Model = "EF0392";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;
            FrequencyRange = new FrequencyRange(null, null, "100kHz", "3GHz") { IsReadonly = true, IsVisible = true };
            // This is the only value that differs from EF0391: the field-strength span runs 0.8 to
            // 1300 V/m, not 0.2 to 320 V/m, while the frequency span stays 100kHz to 3GHz.
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.8 V/m", "1300 V/m") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true, IsVisible = true });
            // Serial number, field type and calibration date start as "-". This constructor never
            // fills them in.
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });

        }
    }
}
