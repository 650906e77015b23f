/*
 * Provides the fixed description of an external three-axis magnetic (H) probe. The constructor
 * sets identity and field type, then creates read-only, visible frequency and field-strength
 * ranges and adds them, followed by an "Axis" string parameter, to DeviceParameters.
 */
using System;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    public class HP051 : FieldProbeSpecification
    {
        #region CONSTRUCTORS

        public HP051()
        {
            Manufacturer = "NARDA";
            Model = "HP051";
            Version = "1.0";
            SenzorType = FieldProbeSpecification.SENZORTYPE.External;
            FieldType = Common.Data.FieldStrengthMagnitude.FType.Magnetic;
            FieldProbeType = FieldProbeSpecification.FIELDPROBETYPE.H;
            // FREQUENCY RANGE
            FrequencyRange = new FrequencyRange(null, null, "10Hz", "5kHz") { IsReadonly = true, IsVisible = true };
            // Uses the same 10 Hz to 5 kHz band as HP050 but higher flux limits. 200 uT / 50 nT is
            // also a span of 4000.
            FieldStrengthRange = new FieldStrengthRange(null, null, "50 nT", "200 uT") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            // AXIS TYPE
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true, IsVisible = true });
        }

        #endregion
    }
}
