/*
 * Describes one probe model's fixed specification: an electric E-field probe from 100 kHz to 6 GHz
 * and 0.5 to 800 V/m, with every value held in a read-only, visible parameter. Unlike HI6022 and
 * HI6053, it is marked for serialization and data contracts.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.ETS_HI60xx
{
    [Serializable]
    [DataContract]
    public class HI6005 : FieldProbeSpecification
    {
        public HI6005()
        {
            Manufacturer = "ETS LINDGREN";
            Model = "HI-6005";
            Version = "1.0";
            SenzorType = SENZORTYPE.Internal;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            FrequencyRange = new FrequencyRange(null, null, "100kHz", "6GHz")
            {
                IsReadonly = true,
                IsVisible = true
            };

            FieldStrengthRange = new FieldStrengthRange(null, null, "0.5 V/m", "800 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true });
            // Revision, calibration date and serial number are placeholders. The driver's PreInit1
            // overwrites them, looking them up by these exact names, when the probe reports this
            // model.
            DeviceParameters.Add(new StringParameter("Software Revision", "0") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "01.01.1900") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "0") { IsReadonly = true, IsVisible = true });
        }
    }
}
