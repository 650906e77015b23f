/*
 * Describes an external three-axis magnetic (H) probe as constant data set in the constructor.
 * Identity and field type come first, then read-only, visible frequency and field-strength ranges,
 * which are appended with an "Axis" parameter to DeviceParameters.
 */
using System;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    public class HP102 : FieldProbeSpecification
    {
        #region CONSTRUCTORS

        public HP102()
        {
            Manufacturer = "NARDA";
            Model = "HP102";
            Version = "1.0";
            SenzorType = FieldProbeSpecification.SENZORTYPE.External;
            FieldType = Common.Data.FieldStrengthMagnitude.FType.Magnetic;
            FieldProbeType = FieldProbeSpecification.FIELDPROBETYPE.H;
            // FREQUENCY RANGE
            FrequencyRange = new FrequencyRange(null, null, "30MHz", "1GHz") { IsReadonly = true, IsVisible = true };
            // These field-strength limits are the same as HP032's (a 2000 to 1 span). The band
            // starts at HP032's 30 MHz upper limit and reaches 1 GHz.
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.01 A/m", "20 A/m") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            // AXIS TYPE
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true, IsVisible = true });
        }

        #endregion
    }
}
