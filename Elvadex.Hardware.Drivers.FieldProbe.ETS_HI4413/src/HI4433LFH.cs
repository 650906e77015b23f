/*
 * Describes a magnetic-field probe specification (0.3 to 30 MHz, 0.3 to 30 A/m, three-axis), which
 * makes the driver report A/m.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.ETS_HI4413
{
    public class HI4433LFH : FieldProbeSpecification
    {
        public HI4433LFH()
        {
            Manufacturer = "Holaday Industries";
            Model = "HI-4433-LFH";
            Version = "1.0";

            SenzorType = SENZORTYPE.External;
            FieldType = FieldStrengthMagnitude.FType.Magnetic;
            FieldProbeType = FIELDPROBETYPE.H;
            FrequencyRange = new FrequencyRange(null, null, "0.3MHz", "30MHz") { IsVisible = true, IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.3 A/m", "30 A/m") { IsVisible = true, IsReadonly = true };


            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            // The driver picks entry Range - 1, so Range 2 is labelled "3 A/m".
            DeviceParameters.Add(new StringParameter("Range", "Info", new[]
            {
                "1 A/m",
                "3 A/m",
                "10 A/m",
                "30 A/m"
            }));
            // ThreeAxis makes ReadData take separate x, y and z readings.
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null)
                {IsVisible = true, IsReadonly = true});
        }
    }
}
