/*
 * Describes the seven external E-field sensor heads the driver offers in its catalogue. Each
 * constructor sets identity strings and marks the probe as an external E-field type. It creates
 * read-only frequency and field-strength ranges, then adds those same range objects plus a
 * read-only single-axis "Axis" parameter to DeviceParameters. The classes differ only in model
 * name, ranges and, for RSS2040S, the manufacturer string.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.RadiCentre
{
    /// <summary>
    /// RSS2010H covers 20 MHz to 10 GHz at 0.1 to 750 V/m. The Serializable and DataContract pair
    /// is repeated on every sensor class here.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RSS2010H : FieldProbeSpecification
    {
        public RSS2010H()
        {
            Manufacturer = "DARE";
            Model = "RSS2010H"; 
            Version = "1.0";

            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;
            // The range objects stored in the properties are the same instances added to
            // DeviceParameters, so both views show the same values.
            FrequencyRange = new FrequencyRange(null, null, "20MHz", "10GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.1 V/m", "750 V/m") { IsReadonly = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            // AXISTYPE.SingleAxis.ToString() stores the enum name "SingleAxis" as the parameter's
            // text.
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.SingleAxis.ToString(), null) { IsReadonly = true });
        }
    }

    /// <summary>
    /// Has the same field range as RSS2010H but the lowest starting frequency of the set, 9 kHz
    /// rather than 20 MHz.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RSS2010I : FieldProbeSpecification
    {
        public RSS2010I()
        {
            Manufacturer = "DARE";
            Model = "RSS2010I"; 
            Version = "1.0";

            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;
            FrequencyRange = new FrequencyRange(null, null, "9kHz", "10GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.1 V/m", "750 V/m") { IsReadonly = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.SingleAxis.ToString(), null) { IsReadonly = true });
        }
    }

    /// <summary>
    /// Carries exactly the ranges of RSS2010H: 20 MHz to 10 GHz and 0.1 to 750 V/m.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RSS2010S : FieldProbeSpecification
    {
        public RSS2010S()
        {
            Manufacturer = "DARE";
            Model = "RSS2010S"; 
            Version = "1.0";

            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;
            FrequencyRange = new FrequencyRange(null, null, "20MHz", "10GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.1 V/m", "750 V/m") { IsReadonly = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.SingleAxis.ToString(), null) { IsReadonly = true });
        }
    }

    /// <summary>
    /// Covers 10 MHz to 26 GHz at 0.5 to 1000 V/m, a higher field floor and ceiling than the 2010
    /// heads.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RSS2026H : FieldProbeSpecification
    {
        public RSS2026H()
        {
            Manufacturer = "DARE";
            Model = "RSS2026H";
            Version = "1.0";            

            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;
            FrequencyRange = new FrequencyRange(null, null, "10MHz", "26GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.5 V/m", "1000 V/m") { IsReadonly = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.SingleAxis.ToString(), null) { IsReadonly = true });
        }
    }

    /// <summary>
    /// Has the same ranges as RSS2026H; only the model string differs.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RSS2026S : FieldProbeSpecification
    {
        public RSS2026S()
        {
            Manufacturer = "DARE";
            Model = "RSS2026S"; 
            Version = "1.0";        

            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;
            FrequencyRange = new FrequencyRange(null, null, "10MHz", "26GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.5 V/m", "1000 V/m") { IsReadonly = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.SingleAxis.ToString(), null) { IsReadonly = true });
        }
    }

    /// <summary>
    /// Extends the upper frequency to 40 GHz with the 2026 field range; its manufacturer string
    /// differs from the other heads.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RSS2040S : FieldProbeSpecification
    {
        public RSS2040S()
        {
            Manufacturer = "NARDA";
            Model = "RSS2040S";
            Version = "1.0";

            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;
            FrequencyRange = new FrequencyRange(null, null, "10MHz", "40GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.5 V/m", "1000 V/m") { IsReadonly = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.SingleAxis.ToString(), null) { IsReadonly = true });
        }
    }

    /// <summary>
    /// Has the same ranges as RSS2040S, with the manufacturer string shared by the other heads.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RSS2040H : FieldProbeSpecification
    {
        public RSS2040H()
        {
            Manufacturer = "DARE";
            Model = "RSS2040H"; 
            Version = "1.0";

            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;
            FrequencyRange = new FrequencyRange(null, null, "10MHz", "40GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.5 V/m", "1000 V/m") { IsReadonly = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.SingleAxis.ToString(), null) { IsReadonly = true });
        }
    }
}
