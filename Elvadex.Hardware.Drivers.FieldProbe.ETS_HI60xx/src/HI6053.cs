/*
 * Describes one probe model's fixed specification: an electric E-field probe from 10 MHz to 40 GHz
 * and 2 to 800 V/m, with each value held in a read-only, visible parameter.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.ETS_HI60xx
{
    public class HI6053 : FieldProbeSpecification
    {
        public HI6053()
        {
            Manufacturer = "ETS LINDGREN";
            Model = "HI-6053";
            Version = "1.0";
            SenzorType = SENZORTYPE.Internal;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            FrequencyRange = new FrequencyRange(null,null,"10MHz","40GHz")
            {
                IsReadonly = true, 
                IsVisible = true
            };

            FieldStrengthRange = new FieldStrengthRange(null, null, "2 V/m","800 V/m")
            {
                IsReadonly = true,
                IsVisible = true
            };

            // The range objects are added as they are, so the driver reads the same limits through
            // FrequencyRange that appear in DeviceParameters.
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true});
            // Revision, calibration date and serial number are placeholders. The driver's PreInit1
            // overwrites them by these exact names once the probe reports this model.
            DeviceParameters.Add(new StringParameter("Software Revision", "0") { IsReadonly = true, IsVisible = true});
            DeviceParameters.Add(new StringParameter("Calibration Date", "01.01.1900") { IsReadonly = true, IsVisible = true});
            DeviceParameters.Add(new StringParameter("Serial Number", "0") { IsReadonly = true, IsVisible = true});
        }
    }
}
