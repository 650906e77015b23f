/*
 * Defines the fixed description of an external three-axis electric field probe. Everything is set
 * in the constructor: identity strings, field kind, read-only and visible frequency and
 * field-strength ranges, and an "Axis" parameter, all three appended to DeviceParameters.
 */
using System;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    public class EP745 : FieldProbeSpecification
    {
        #region CONSTRUCTORS

        public EP745()
        {
            Manufacturer = "NARDA";
            Model = "EP745";
            Version = "1.0";
            SenzorType = FieldProbeSpecification.SENZORTYPE.External;
            FieldType = Common.Data.FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FieldProbeSpecification.FIELDPROBETYPE.E;
            // FREQUENCY RANGE
            FrequencyRange = new FrequencyRange(null, null, "0.1MHz", "7000MHz") { IsReadonly = true, IsVisible = true };
            // These field-strength limits match EP645. The frequency band above is written in MHz:
            // 0.1 MHz is 100 kHz and 7000 MHz is 7 GHz.
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.35 V/m", "450 V/m") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            // AXIS TYPE
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true, IsVisible = true });
        }

        #endregion
    }
}
