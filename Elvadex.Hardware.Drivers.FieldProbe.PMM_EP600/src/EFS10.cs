/*
 * Describes one model of the internally sensed, three-axis electric-field probe family as a fixed,
 * read-only specification: identity, sensor and field type, and its frequency, field-strength and
 * axis parameters. PMM_EP600 offers it among its probe specs and copies its frequency range once
 * the probe reports this model.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_EP600
{
    public class EFS10 : FieldProbeSpecification
    {
        public EFS10()
            : base()
        {
            Manufacturer = "Frankonia";
            Model = "EFS-10";
            Version = "1.0";

            SenzorType = SENZORTYPE.Internal;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;

            FrequencyRange = new FrequencyRange(min: "10kHz", max: "9.25GHz") { IsReadonly = true, IsVisible = true };
            // The field strength spans 0.5 to 500 V/m, a 1000:1 range.
            FieldStrengthRange = new FieldStrengthRange(min: "0.5 V/m", max: "500 V/m") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true });
        }
    }
}
