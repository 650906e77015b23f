/*
 * Defines three electric-field probe specifications with identical settings that differ only in
 * their model text: external sensor, 80 MHz to 40 GHz, 1 to 300 V/m, four range labels and
 * three-axis readout. The driver's sensor list creates them, and ReadData reads their Axis and
 * Range parameters.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.ETS_HI4413
{
    /// <summary>
    /// Selecting this specification makes ReadData take three per-axis readings per sample.
    /// </summary>
    public class FP2080 : FieldProbeSpecification
    {
        public FP2080()
        {
            Manufacturer = "Amplifier Research";
            Model = "FP2080";
            Version = "1.0";

            SenzorType = SENZORTYPE.External;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            FrequencyRange = new FrequencyRange(null, null, "80MHz", "40GHz") { IsVisible = true, IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "1 V/m", "300 V/m") { IsVisible = true, IsReadonly = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            // The order of these labels must follow the driver's range steps, because ReadData
            // picks entry Range - 1; "Info" is the current value and is not one of the choices.
            DeviceParameters.Add(new StringParameter("Range", "Info", new[]
            {
                "10 V/m",
                "30 V/m",
                "100 V/m",
                "300 V/m"
            }));
            // ThreeAxis here sends ReadData down the per-axis path, and the final values come from
            // CalculateProbeFieldOutput.
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null)
                { IsVisible = true, IsReadonly = true });
        }
    }

    /// <summary>
    /// Its settings match FP2080, so a change to one usually needs the same change in the others.
    /// </summary>
    public class FP4080 : FieldProbeSpecification
    {
        public FP4080()
        {
            Manufacturer = "Amplifier Research";
            Model = "FP4080";
            Version = "1.0";

            SenzorType = SENZORTYPE.External;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            FrequencyRange = new FrequencyRange(null, null, "80MHz", "40GHz") { IsVisible = true, IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "1 V/m", "300 V/m") {IsVisible = true, IsReadonly = true};

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Range", "Info", new[]
            {
                "10 V/m",
                "30 V/m",
                "100 V/m",
                "300 V/m"
            }));
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null)
                {IsVisible = true, IsReadonly = true});
        }
    }

    /// <summary>
    /// Same settings as FP2080 and FP4080; only the model text differs.
    /// </summary>
    public class FP5080 : FieldProbeSpecification
    {
        public FP5080()
        {
            Manufacturer = "Amplifier Research";
            Model = "FP5080";
            Version = "1.0";

            SenzorType = SENZORTYPE.External;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            FrequencyRange = new FrequencyRange(null, null, "80MHz", "40GHz") { IsVisible = true, IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "1 V/m", "300 V/m") { IsVisible = true, IsReadonly = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Range", "Info", new[]
            {
                "10 V/m",
                "30 V/m",
                "100 V/m",
                "300 V/m"
            }));
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null)
                { IsVisible = true, IsReadonly = true });
        }
    }
}
