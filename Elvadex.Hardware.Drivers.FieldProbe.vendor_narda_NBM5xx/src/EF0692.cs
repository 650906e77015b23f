/*
 * Holds the fixed specification of an external three-axis electric-field probe. The constructor
 * writes the identity fields, creates two read-only ranges and appends them to DeviceParameters.
 * Four read-only text entries follow, in the same order the other probe classes use.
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
    public class EF0692 : Elvadex.Hardware.Drivers.FieldProbeSpecification   
    {
        public EF0692()
        {
            Manufacturer = "NARDA";
            Model = "EF0692";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;
            // Differs from EF0691 only in its lower frequency limit, which is 600MHz instead of
            // 100kHz.
            FrequencyRange = new FrequencyRange(null, null, "600MHz", "6GHz") { IsReadonly = true, IsVisible = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.2 V/m", "650 V/m") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true, IsVisible = true });
            // These three entries all begin as "-" and are marked read-only and visible. No code
            // in this constructor changes them afterwards.
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });

        }
    }
}
