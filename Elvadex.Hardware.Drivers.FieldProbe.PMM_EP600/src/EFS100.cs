/*
 * Gives the fixed, read-only specification of one electric-field probe model: identity, internal
 * sensor, E-field type, and the frequency, field-strength and three-axis parameters. PMM_EP600
 * lists it as a selectable spec and takes its frequency range when the probe identifies as this
 * model.
 */
using System.Runtime.Serialization;

using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_EP600
{
    /// <summary>
    /// The attributes mark the class for data-contract and binary serialization.
    /// </summary>
    [DataContract, System.Serializable]
    public class EFS100 : FieldProbeSpecification
    {
        public EFS100()
            : base()
        {
            Manufacturer = "Frankonia";
            Model = "EFS-100";
            Version = "1.0";

            SenzorType = SENZORTYPE.Internal;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;

            FrequencyRange = new FrequencyRange(min: "100kHz", max: "9.25GHz") { IsReadonly = true, IsVisible = true };
            // 0.14 to 140 V/m is a 1000:1 span.
            FieldStrengthRange = new FieldStrengthRange(min: "0.14 V/m", max: "140 V/m") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true });
        }
    }
}
