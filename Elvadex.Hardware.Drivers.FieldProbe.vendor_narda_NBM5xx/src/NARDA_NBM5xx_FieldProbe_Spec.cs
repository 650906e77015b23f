/*
 * Defines four probe heads as FieldProbeSpecification subclasses; each constructor sets fixed
 * identity text, probe kind and ranges, then registers parameters in DeviceParameters. Each class
 * carries [Serializable] and [DataContract]. The range objects are first assigned to
 * FrequencyRange and FieldStrengthRange and then added to DeviceParameters, so that order must
 * hold if either step changes. All four classes describe external E-field probes marked
 * three-axis. They differ only in model text, EB5091's higher lower frequency bound and ED5091's
 * extra "Standard" entry.
 */
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.FieldProbe.vendor_narda_NBM5xx
{
    [Serializable]
    [DataContract]
    public class EA5091 : FieldProbeSpecification
    {
        /// <summary>
        /// Every parameter added here is built with IsReadonly = true and IsVisible = true.
        /// </summary>
        public EA5091()
        {
            Manufacturer = "NARDA";
            Model = "EA5091";
            Version = "1.0";

            // All four classes use this same probe type and sensor type pair.
            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;

            // Only the last two arguments are given, as frequency text with units; the first two
            // are null.
            FrequencyRange = new FrequencyRange(null, null, "300kHz", "50GHz") { IsReadonly = true, IsVisible = true };
            // The field strength limits are percentage text, and all four classes use the same
            // pair.
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.5 %", "600 %") { IsReadonly = true, IsVisible = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            // The value is the enum member's name, so AXISTYPE.ThreeAxis.ToString() yields
            // "ThreeAxis". This call passes an explicit null third argument, while the other
            // string parameters use the two-argument form.
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true, IsVisible = true });
            // Serial number, field type and calibration date start as the text "-", and this
            // constructor gives them no other value.
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });
        }
    }

    [Serializable]
    [DataContract]
    public class EB5091 : FieldProbeSpecification
    {
        public EB5091()
        {
            Manufacturer = "NARDA";
            Model = "EB5091";
            Version = "1.0";

            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;

            // EB5091's lower frequency bound is 3MHz, against 300kHz in the other three classes.
            FrequencyRange = new FrequencyRange(null, null, "3MHz", "50GHz") { IsReadonly = true, IsVisible = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.5 %", "600 %") { IsReadonly = true, IsVisible = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });
        }
    }

    [Serializable]
    [DataContract]
    public class EC5091 : FieldProbeSpecification
    {
        /// <summary>
        /// Apart from the model text, this setup matches EA5091 parameter for parameter.
        /// </summary>
        public EC5091()
        {
            Manufacturer = "NARDA";
            Model = "EC5091 ";
            Version = "1.0";

            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;

            FrequencyRange = new FrequencyRange(null, null, "300kHz", "50GHz") { IsReadonly = true, IsVisible = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.5 %", "600 %") { IsReadonly = true, IsVisible = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });
        }
    }

    [Serializable]
    [DataContract]
    public class ED5091 : FieldProbeSpecification
    {
        /// <summary>
        /// Same setup as EA5091, plus one more string parameter at the end.
        /// </summary>
        public ED5091()
        {
            Manufacturer = "NARDA";
            Model = "ED5091";
            Version = "1.0";

            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;

            FrequencyRange = new FrequencyRange(null, null, "300kHz", "50GHz") { IsReadonly = true, IsVisible = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.5 %", "600 %") { IsReadonly = true, IsVisible = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });
            // Only ED5091 adds this fifth string parameter, giving it seven DeviceParameters
            // entries against six for the other classes.
            DeviceParameters.Add(new StringParameter("Standard", "-") { IsReadonly = true, IsVisible = true });
        }
    }
}
