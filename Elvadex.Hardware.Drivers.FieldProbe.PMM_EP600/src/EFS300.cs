/*
 * Holds the fixed, read-only specification of one internally sensed electric-field probe model:
 * identity, field type, and the frequency, field-strength and axis parameters. PMM_EP600 puts it
 * in its list of probe specs and copies its frequency range when the probe's version reply names
 * this model.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_EP600
{
    public class EFS300 : FieldProbeSpecification
    {
        public EFS300()
            : base()
        {
            Manufacturer = "Frankonia";
            Model = "EFS-300";
            Version = "1.0";

            SenzorType = SENZORTYPE.Internal;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;

            FrequencyRange = new FrequencyRange(min: "300kHz", max: "18GHz") { IsReadonly = true, IsVisible = true };
            // 0.17 to 170 V/m is a 1000:1 span.
            FieldStrengthRange = new FieldStrengthRange(min: "0.17 V/m", max: "170 V/m") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true });
        }
    }
}
