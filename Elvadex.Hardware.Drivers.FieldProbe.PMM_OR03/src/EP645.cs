/*
 * Holds the fixed specification of an external three-axis electric field probe. Its constructor
 * sets identity and field kind, builds read-only, visible frequency and field-strength ranges, and
 * appends them plus an "Axis" string parameter to DeviceParameters.
 */
using System;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    public class EP645 : FieldProbeSpecification
    {
        #region CONSTRUCTORS

        public EP645()
        {
            Manufacturer = "NARDA";
            Model = "EP645";
            Version = "1.0";
            SenzorType = FieldProbeSpecification.SENZORTYPE.External;
            FieldType = Common.Data.FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FieldProbeSpecification.FIELDPROBETYPE.E;
            // FREQUENCY RANGE
            FrequencyRange = new FrequencyRange(null, null, "100kHz", "6.5GHz") { IsReadonly = true, IsVisible = true };
            // Spans 0.35 to 450 V/m, about 1286 to 1, over a frequency band from 100 kHz to 6.5
            // GHz.
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.35 V/m", "450 V/m") { IsReadonly = true, IsVisible = true };
            // Entries are appended frequency first, then field strength, then axis, after whatever
            // DeviceParameters already holds.
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            // AXIS TYPE
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true, IsVisible = true });
        }

        #endregion
    }
}
