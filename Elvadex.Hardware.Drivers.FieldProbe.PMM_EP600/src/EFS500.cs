/*
 * Sets up the read-only specification of one three-axis electric-field probe model: identity,
 * internal sensor, field type, and its frequency and field-strength ranges. PMM_EP600 lists it
 * among its probe specs and uses its frequency range after matching the model code from the
 * probe's version reply.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_EP600
{
    public class EFS500 : FieldProbeSpecification
    {
        public EFS500()
            : base()
        {
            Manufacturer = "Frankonia";
            Model = "EFS-500";
            Version = "1.0";

            SenzorType = SENZORTYPE.Internal;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;

            FrequencyRange = new FrequencyRange(min: "300kHz", max: "26.5GHz") { IsReadonly = true, IsVisible = true };
            // 0.4 to 800 V/m is a 2000:1 span, and 26.5 GHz is the highest frequency of the four
            // models.
            FieldStrengthRange = new FieldStrengthRange(min: "0.4 V/m", max: "800 V/m") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true });
        }
    }
}
