/*
 * Fills in the fixed specification of an external electric (E) probe entirely in its constructor,
 * so an instance needs no further calls. The two range parameters and a three-axis string
 * parameter are flagged read-only and visible and appended to DeviceParameters in that order.
 */
using System;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    public class EP33C : FieldProbeSpecification
    {
        #region CONSTRUCTORS

        public EP33C()
        {
            Manufacturer = "NARDA";
            Model = "EP33C";
            Version = "1.0";
            SenzorType = FieldProbeSpecification.SENZORTYPE.External;
            FieldType = Common.Data.FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FieldProbeSpecification.FIELDPROBETYPE.E;
            // FREQUENCY RANGE
            FrequencyRange = new FrequencyRange(null, null, "2110MHz ", "2170MHz") { IsReadonly = true, IsVisible = true };
            // The field-strength span is 0.03 to 30 V/m, a factor of 1000, over a narrow band only
            // 60 MHz wide (2110 to 2170 MHz).
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.03 V/m", "30 V/m") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            // AXIS TYPE
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true, IsVisible = true });
        }

        #endregion
    }
}
