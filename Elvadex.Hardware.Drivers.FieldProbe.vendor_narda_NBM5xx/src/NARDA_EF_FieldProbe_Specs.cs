/*
 * Describes six external three-axis electric-field probes as fixed specification objects, one
 * class per model, each filling in inherited members of FieldProbeSpecification from its
 * parameterless constructor. Every constructor runs the same sequence: set the identity and type
 * fields, build a frequency range and a field-strength range from text limits, store them in the
 * FrequencyRange and FieldStrengthRange properties, then append them and four string entries to
 * DeviceParameters. Every parameter is created read-only and visible, so these values act as
 * datasheet limits rather than user settings. The classes differ only in the model text and the
 * two range endpoints.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Runtime.Serialization;


namespace Elvadex.Hardware.Drivers.FieldProbe.vendor_narda_NBM5xx
{
    [Serializable]
    [DataContract]
    public class EF1891 : FieldProbeSpecification
    {
        /// <summary>
        /// Covers 3MHz to 18GHz and 0.6 V/m to 1000 V/m, the lowest frequency band and the widest
        /// field-strength span in this file.
        /// </summary>
        public EF1891() : base()
        {
            this.Manufacturer = "NARDA";
            this.Model = "EF1891";
            this.Version = "1.0";
            // FieldProbeType and SenzorType are the same in every class here, so grouping probes
            // by these fields cannot separate the models; only Model and the two ranges differ.
            this.FieldProbeType = FIELDPROBETYPE.E;
            this.SenzorType = SENZORTYPE.External;

            // Limits are given as text with the unit attached, and the two leading arguments are
            // null in every class here; keep the same unit spelling when adding a model.
            this.FrequencyRange = new FrequencyRange(null, null, "3MHz", "18GHz") { IsReadonly = true, IsVisible = true };
            this.FieldStrengthRange = new FieldStrengthRange(null, null, "0.6 V/m", "1000 V/m") { IsReadonly = true, IsVisible = true };


            // The range objects go into the list before the string entries, so they come first in
            // DeviceParameters.
            this.DeviceParameters.Add(this.FrequencyRange);
            this.DeviceParameters.Add(this.FieldStrengthRange);

            // Axis stores the enum name of AXISTYPE.ThreeAxis as text, not the enum value, so code
            // reading this parameter gets a string to compare.
            this.DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true });
            // Serial Number, Field Type and Calibration Date start as "-" placeholders, and
            // nothing in this file replaces them.
            this.DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            this.DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });

            this.DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });


        }
    }

    [Serializable]
    [DataContract]
    public class EF4091 : FieldProbeSpecification
    {
        /// <summary>
        /// Covers 40MHz to 40GHz, with the 0.7 V/m to 400 V/m span it shares with EF6092 and
        /// EF9091.
        /// </summary>
        public EF4091() : base()
        {
            this.Manufacturer = "NARDA";
            this.Model = "EF4091";
            this.Version = "1.0";
            this.FieldProbeType = FIELDPROBETYPE.E;
            this.SenzorType = SENZORTYPE.External;

            this.FrequencyRange = new FrequencyRange(null, null, "40MHz", "40GHz") { IsReadonly = true, IsVisible = true };
            this.FieldStrengthRange = new FieldStrengthRange(null, null, "0.7 V/m", "400 V/m") { IsReadonly = true, IsVisible = true };


            this.DeviceParameters.Add(this.FrequencyRange);
            this.DeviceParameters.Add(this.FieldStrengthRange);

            this.DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true });
            this.DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            this.DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });

            this.DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });


        }
    }

    [Serializable]
    [DataContract]
    public class EF5091 : FieldProbeSpecification
    {
        /// <summary>
        /// Shares the 300MHz to 50GHz band with EF5092 but measures from 8 V/m up to 614 V/m, the
        /// lower of the two field ranges for that band.
        /// </summary>
        public EF5091() : base()
        {
            this.Manufacturer = "NARDA";
            this.Model = "EF5091";
            this.Version = "1.0";
            this.FieldProbeType = FIELDPROBETYPE.E;
            this.SenzorType = SENZORTYPE.External;

            this.FrequencyRange = new FrequencyRange(null, null, "300MHz", "50GHz") { IsReadonly = true, IsVisible = true };
            this.FieldStrengthRange = new FieldStrengthRange(null, null, "8 V/m", "614 V/m") { IsReadonly = true, IsVisible = true };


            this.DeviceParameters.Add(this.FrequencyRange);
            this.DeviceParameters.Add(this.FieldStrengthRange);

            this.DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true });
            this.DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            this.DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });

            this.DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });


        }
    }

    [Serializable]
    [DataContract]
    public class EF6092 : FieldProbeSpecification
    {
        /// <summary>
        /// Covers 100MHz to 60GHz, with the same field-strength span as EF4091 and EF9091.
        /// </summary>
        public EF6092() : base()
        {
            this.Manufacturer = "NARDA";
            this.Model = "EF6092";
            this.Version = "1.0";
            this.FieldProbeType = FIELDPROBETYPE.E;
            this.SenzorType = SENZORTYPE.External;

            this.FrequencyRange = new FrequencyRange(null, null, "100MHz", "60GHz") { IsReadonly = true, IsVisible = true };
            this.FieldStrengthRange = new FieldStrengthRange(null, null, "0.7 V/m", "400 V/m") { IsReadonly = true, IsVisible = true };


            this.DeviceParameters.Add(this.FrequencyRange);
            this.DeviceParameters.Add(this.FieldStrengthRange);

            this.DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true });
            this.DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            this.DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });

            this.DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });


        }
    }

    [Serializable]
    [DataContract]
    public class EF9091 : FieldProbeSpecification
    {
        /// <summary>
        /// Reaches 90GHz, the highest upper frequency in this file, from the same 100MHz floor as
        /// EF6092.
        /// </summary>
        public EF9091() : base()
        {
            this.Manufacturer = "NARDA";
            this.Model = "EF9091";
            this.Version = "1.0";
            this.FieldProbeType = FIELDPROBETYPE.E;
            this.SenzorType = SENZORTYPE.External;

            this.FrequencyRange = new FrequencyRange(null, null, "100MHz", "90GHz") { IsReadonly = true, IsVisible = true };
            this.FieldStrengthRange = new FieldStrengthRange(null, null, "0.7 V/m", "400 V/m") { IsReadonly = true, IsVisible = true };


            this.DeviceParameters.Add(this.FrequencyRange);
            this.DeviceParameters.Add(this.FieldStrengthRange);

            this.DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true });
            this.DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            this.DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });

            this.DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });


        }
    }

    [Serializable]
    [DataContract]
    public class EF5092 : FieldProbeSpecification
    {
        /// <summary>
        /// Measures from 18 V/m up to 1090 V/m over the same band as EF5091; both the lower and the
        /// upper field limit are the highest in this file.
        /// </summary>
        public EF5092() : base()
        {
            this.Manufacturer = "NARDA";
            this.Model = "EF5092";
            this.Version = "1.0";
            this.FieldProbeType = FIELDPROBETYPE.E;
            this.SenzorType = SENZORTYPE.External;

            this.FrequencyRange = new FrequencyRange(null, null, "300MHz", "50GHz") { IsReadonly = true, IsVisible = true };
            // This is the only range here whose upper limit goes above 1000 V/m, so it sets the
            // top of the combined field-strength coverage of these six classes.
            this.FieldStrengthRange = new FieldStrengthRange(null, null, "18 V/m", "1090 V/m") { IsReadonly = true, IsVisible = true };


            this.DeviceParameters.Add(this.FrequencyRange);
            this.DeviceParameters.Add(this.FieldStrengthRange);

            this.DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true });
            this.DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            this.DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });

            this.DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });


        }
    }
}
