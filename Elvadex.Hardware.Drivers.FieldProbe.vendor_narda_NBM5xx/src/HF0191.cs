/*
 * Describes an external three-axis magnetic-field probe as a serializable specification. The
 * constructor marks it as an H probe and sets FieldType to Magnetic. It then builds read-only
 * frequency and field-strength ranges in A/m and adds them, followed by four read-only text
 * parameters, to DeviceParameters.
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
    public class HF0191 : Elvadex.Hardware.Drivers.FieldProbeSpecification 
    {
        public HF0191()
        {
            Manufacturer = "NARDA";
            Model = "HF0191";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.H;
            // Only the H-probe constructors set FieldType; the electric-probe ones leave it at the
            // base default. This matters to any code that reads FieldType to pick the quantity
            // being measured.
            FieldType = FieldStrengthMagnitude.FType.Magnetic;
            SenzorType = SENZORTYPE.External;
            FrequencyRange = new FrequencyRange(null, null, "27MHz", "1GHz") { IsReadonly = true, IsVisible = true };
            // The field-strength limits are written in A/m, where the electric probes use V/m.
            // This span runs from 0.018 A/m to 16 A/m.
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.018 A/m", "16 A/m") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });

        }
    }
}
