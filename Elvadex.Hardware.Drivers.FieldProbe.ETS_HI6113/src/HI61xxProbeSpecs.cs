/*
 * Describes the three probe models that ETS_HI61XX can detect, each as a FieldProbeSpecification
 * fixing model name, field type, and frequency and field-strength limits. All three build the same
 * parameter set in the same order. They differ only in model, frequency range and lower
 * field-strength limit. "Software Revision", "Serial Number", "Calibration Date" and "Temperature"
 * start with placeholder values. ETS_HI61XX.PreInit1 overwrites these by looking them up by those
 * exact names, so renaming one breaks that lookup.
 */
using System;
using Elvadex.Common.Data;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.ETS_HI6113
{
    /// <summary>
    /// HI6105 is the only one of the three marked for serialization.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class HI6105 : FieldProbeSpecification
    {
        public HI6105()
        {
            Manufacturer = "ETS LINDGREN";
            // Model strings take the form "HI-" plus four characters, the same form the driver
            // builds from the probe's "I" reply before matching.
            Model = "HI-6105";
            Version = "1.0";

            SenzorType = SENZORTYPE.Internal;

            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            // This is 100 kHz to 6 GHz, the same band as the driver's initial frequency range.
            FrequencyRange = new FrequencyRange(min: "100kHz", max: "6GHz") { IsReadonly = true, IsVisible = true };
            // The lower limit of 0.5 V/m is below the 2.0 V/m of the other two models.
            FieldStrengthRange = new FieldStrengthRange(min: "0.5 V/m", max: "800 V/m") { IsReadonly = true, IsVisible = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            // Axis keeps its preset value because the driver does not overwrite it.
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Software Revision", "0") { IsReadonly = true, IsVisible = true });
            // This placeholder holds until the driver writes the date read from the probe.
            DeviceParameters.Add(new StringParameter("Calibration Date", "01.01.1900") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "0") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Temperature", "0") { IsReadonly = true, IsVisible = true });
        }
    }

    public class HI6153 : FieldProbeSpecification
    {
        public HI6153()
        {
            Manufacturer = "ETS LINDGREN";
            // This model is matched the same way, from "6153" in the probe's reply.
            Model = "HI-6153";
            Version = "1.0";

            SenzorType = SENZORTYPE.Internal;

            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            // This is the widest band of the three, reaching 40 GHz.
            FrequencyRange = new FrequencyRange(min: "10MHz", max: "40GHz") { IsReadonly = true, IsVisible = true };
            FieldStrengthRange = new FieldStrengthRange(min: "2.0 V/m", max: "800 V/m") { IsReadonly = true, IsVisible = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Software Revision", "0") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "01.01.1900") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "0") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Temperature", "0") { IsReadonly = true, IsVisible = true });

        }
    }

    /// <summary>
    /// HI-6122: E-field probe for 10 kHz to 1 GHz and 2 to 800 V/m.
    /// </summary>
    public class HI6122 : FieldProbeSpecification
    {
        public HI6122()
        {
            Manufacturer = "ETS LINDGREN";
            Model = "HI-6122";
            Version = "1.0";

            SenzorType = SENZORTYPE.Internal;

            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            // This is the only model whose band starts below 100 kHz.
            FrequencyRange = new FrequencyRange(min: "10kHz", max: "1GHz") { IsReadonly = true, IsVisible = true };
            FieldStrengthRange = new FieldStrengthRange(min: "2.0 V/m", max: "800 V/m") { IsReadonly = true, IsVisible = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Software Revision", "0") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "01.01.1900") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "0") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Temperature", "0") { IsReadonly = true, IsVisible = true });

        }
    }
}
