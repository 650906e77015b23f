/*
 * Describes one external three-axis electric-field probe as a fixed, serializable specification.
 * The constructor fills the inherited identity fields and builds read-only frequency and
 * field-strength ranges. It then adds those ranges, plus four read-only text parameters, to the
 * inherited DeviceParameters collection.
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
    public class EF0391 : Elvadex.Hardware.Drivers.FieldProbeSpecification   
    {
        public EF0391()
        {
            Manufacturer = "NARDA";
            Model = "EF0391";
            Version = "1.0";
            // FieldType is not set here, unlike the magnetic-probe constructors, so it keeps
            // whatever the base class gives it.
            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;
            FrequencyRange = new FrequencyRange(null, null, "100kHz", "3GHz") { IsReadonly = true, IsVisible = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.2 V/m", "320 V/m") { IsReadonly = true, IsVisible = true };
            // Each range is assigned to its property before these Add calls. Moving the adds above
            // the assignments would add whatever those properties held beforehand.
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });

        }
    }
}
