/*
 * Describes an external three-axis magnetic (H) field probe as constant data. The constructor sets
 * identity and a Magnetic field type, builds read-only, visible frequency and field-strength
 * ranges, and adds them and an "Axis" string parameter to DeviceParameters.
 */
using System;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    public class HP032 : FieldProbeSpecification
    {
        #region CONSTRUCTORS

        public HP032()
        {
            Manufacturer = "NARDA";
            Model = "HP032";
            Version = "1.0";
            SenzorType = FieldProbeSpecification.SENZORTYPE.External;
            FieldType = Common.Data.FieldStrengthMagnitude.FType.Magnetic;
            FieldProbeType = FieldProbeSpecification.FIELDPROBETYPE.H;
            // FREQUENCY RANGE
            FrequencyRange = new FrequencyRange(null, null, "0.1MHz", "30MHz") { IsReadonly = true, IsVisible = true };
            // Magnetic limits are given in A/m. 20 / 0.01 is a 2000 to 1 span, covering 0.1 to 30
            // MHz.
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.01 A/m", "20 A/m") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            // AXIS TYPE
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true, IsVisible = true });
        }

        #endregion
    }
}
