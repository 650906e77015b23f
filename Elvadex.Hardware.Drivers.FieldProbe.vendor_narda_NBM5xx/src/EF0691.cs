/*
 * Defines an external three-axis electric-field probe specification, serializable through
 * DataContract. The constructor assigns manufacturer, model and version, marks the probe as type
 * E, and creates read-only frequency and field-strength ranges. It then appends the two ranges and
 * four read-only text parameters to DeviceParameters.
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
    public class EF0691 : Elvadex.Hardware.Drivers.FieldProbeSpecification  
    {
        public EF0691()
        {
            Manufacturer = "NARDA";
            Model = "EF0691";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;
            // This probe has the widest frequency span of the electric probes shown here, with its
            // upper limit at 6GHz. It shares its 0.2 to 650 V/m field-strength span with EF0692.
            FrequencyRange = new FrequencyRange(null, null, "100kHz", "6GHz") { IsReadonly = true, IsVisible = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.2 V/m", "650 V/m") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            // The axis entry is the text of AXISTYPE.ThreeAxis. Its third constructor argument is
            // passed as null.
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });

        }
    }
}
