/*
 * Sets up the constant specification of an external three-axis magnetic (H) probe in its
 * constructor. Identity, field type, and read-only, visible frequency and field-strength ranges
 * are assigned, then appended with an "Axis" parameter to DeviceParameters.
 */
using System;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    public class HP050 : FieldProbeSpecification
    {
        #region CONSTRUCTORS

        public HP050()
        {
            Manufacturer = "NARDA";
            Model = "HP050";
            Version = "1.0";
            SenzorType = FieldProbeSpecification.SENZORTYPE.External;
            FieldType = Common.Data.FieldStrengthMagnitude.FType.Magnetic;
            FieldProbeType = FieldProbeSpecification.FIELDPROBETYPE.H;
            // FREQUENCY RANGE
            FrequencyRange = new FrequencyRange(null, null, "10Hz", "5kHz") { IsReadonly = true, IsVisible = true };
            // Limits here are flux density in nT and uT rather than A/m. 40 uT / 10 nT is a span
            // of 4000, across 10 Hz to 5 kHz.
            FieldStrengthRange = new FieldStrengthRange(null, null, "10 nT", "40 uT") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            // AXIS TYPE
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true, IsVisible = true });
        }

        #endregion
    }
}
