/*
 * Defines fixed, read-only specification records for a family of external field probes, with one
 * class per probe model, each deriving from FieldProbeSpecification. Each constructor sets the
 * base identity properties, then builds a frequency range and a field-strength range from text
 * limits with units. It assigns them to the FrequencyRange and FieldStrengthRange properties and
 * appends them to DeviceParameters, followed by four string parameters. The classes share no state
 * and have no methods, so an instance is complete as soon as its constructor returns. The
 * DataContract and Serializable attributes mark each model for serialization.
 */
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.FieldProbe.WG_EMR_20_30_200_300
{
    /* ***********************************************************************
    Field probe specifications from WG_EMR_20_30_200_300 manufacturer

    Axis types : 
    AXIS 
    Identifies the axis of the field probe optimally matched/calibrated for. 
    Not the axis of the field! Not the axis of the field probe!

    Field probe type :
    Optical, Electrical

    References
    [01] 2019_WG_EMR_20_300.pdf 
    *********************************************************************** */

    [DataContract]
    [Serializable]
    public class Typ_12C : FieldProbeSpecification
    {
        /* 
           Datasheet available for Series 20, 30, 200, 300, Typ12, 12C, Typ 13, 13C, Typ 25, 25C, Typ 14, 14.1 and 14C
           (95/2/DF200, 95/2/DF200-35, 95/2/DF201, 95/2/DF25, 95/2/DF25C, 95/2/DF26, 95/2/DF300, 95/2/DF30, 96/2.5/DF99, 
           97/3.5/DF23, 98/4/DF22, 98/4/DF32, 16/2013/DF201_205, 17/2013/DF201_205, 98/4/DF201_205)
           Typ_12C EMR 20, 30, 200, 300
        */
        public Typ_12C()
        {
            // Identity values are fixed literals; Version is the same "1.0" in every model here,
            // so it does not tell the models apart.
            Manufacturer = "W&G";
            Model = "Type 12C";
            Version = "1.0";
            // Typ_12C through Typ_14C declare the H probe type, while only Typ_25 and Typ_25C
            // declare E, which also changes the unit their field-strength limits are written in.
            FieldProbeType = FIELDPROBETYPE.H;
            SenzorType = SENZORTYPE.External;

            // The first two constructor arguments are passed as null, and only the lower and upper
            // limits are given, as text with a unit suffix. Here 300kHz to 30MHz is a span of 100
            // to 1.
            FrequencyRange = new FrequencyRange(null, null, "300kHz", "30MHz") { IsReadonly = true };
            // The limits span 1000 to 1 (17 / 0.017), written in A/m like the other H-type models.
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.017 A/m", "17 A/m") { IsReadonly = true };
            // These are added after the initializers run, so the entries in DeviceParameters carry
            // the IsReadonly flag set above.
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            // Per the header, this is the probe axis that the datasheet calibration is matched to.
            // It is not the axis of the field and not the physical axis of the probe. Every model
            // in this file declares ThreeAxis. The value is stored as the enum name string, so renaming
            // the ThreeAxis member changes the stored text.
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true });
            // The three per-unit fields start as "-", a placeholder, because a specification
            // describes a model and not one physical probe. They use the two-argument
            // StringParameter constructor, whereas Axis passes an explicit null third argument.
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }
    }

    /// <summary>
    /// Typ_13 has the same layout as Typ_12C but a lower band, 3kHz to 3MHz (1000 to 1), and limits
    /// of 0.25 to 250 A/m (also 1000 to 1).
    /// </summary>
    [DataContract]
    [Serializable]
    public class Typ_13 : FieldProbeSpecification
    {
        public Typ_13()
        {
            Manufacturer = "W&G";
            // Typ_13 and Typ_13C set identical ranges and types, so Model is the only value that
            // tells them apart.
            Model = "Type 13";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.H;
            SenzorType = SENZORTYPE.External;

            // The band sits entirely below that of Typ_12C and overlaps it only between 300kHz and
            // 3MHz.
            FrequencyRange = new FrequencyRange(null, null, "3kHz", "3MHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.25 A/m", "250 A/m") { IsReadonly = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }
    }

    /// <summary>
    /// Typ_13C repeats every value of Typ_13 except the Model text, so a change to one of the two
    /// would need matching in the other to keep them equal.
    /// </summary>
    [DataContract]
    [Serializable]
    public class Typ_13C : FieldProbeSpecification
    {
        public Typ_13C()
        {
            Manufacturer = "W&G";
            Model = "Type 13C";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.H;
            SenzorType = SENZORTYPE.External;

            FrequencyRange = new FrequencyRange(null, null, "3kHz", "3MHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.25 A/m", "250 A/m") { IsReadonly = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }
    }

    /// <summary>
    /// Typ_14, Typ_14_1 and Typ_14C share one set of values: 100MHz to 1GHz and 0.008 to 5 A/m.
    /// They differ only in Model.
    /// </summary>
    [DataContract]
    [Serializable]
    public class Typ_14 : FieldProbeSpecification
    {
        public Typ_14()
        {
            Manufacturer = "W&G";
            Model = "Type 14";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.H;
            SenzorType = SENZORTYPE.External;

            FrequencyRange = new FrequencyRange(null, null, "100MHz", "1GHz") { IsReadonly = true };
            // The field-strength span is 625 to 1 (5 / 0.008), narrower than the 1000 to 1 of the
            // lower-frequency H models.
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.008 A/m", "5 A/m") { IsReadonly = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }
    }

    /// <summary>
    /// The class name uses an underscore where the Model text uses a dot, "Type 14.1", since a dot
    /// cannot appear in a C# identifier.
    /// </summary>
    [DataContract]
    [Serializable]
    public class Typ_14_1 : FieldProbeSpecification
    {
        public Typ_14_1()
        {
            Manufacturer = "W&G";
            // Model keeps the dotted form, so any lookup by model text has to match "Type 14.1"
            // and not the class name.
            Model = "Type 14.1";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.H;
            SenzorType = SENZORTYPE.External;

            FrequencyRange = new FrequencyRange(null, null, "100MHz", "1GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.008 A/m", "5 A/m") { IsReadonly = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }
    }

    /// <summary>
    /// Typ_14C repeats the Typ_14 ranges unchanged; only Model differs.
    /// </summary>
    [DataContract]
    [Serializable]
    public class Typ_14C : FieldProbeSpecification
    {
        public Typ_14C()
        {
            Manufacturer = "W&G";
            Model = "Type 14C";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.H;
            SenzorType = SENZORTYPE.External;

            FrequencyRange = new FrequencyRange(null, null, "100MHz", "1GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.008 A/m", "5 A/m") { IsReadonly = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }
    }

    /// <summary>
    /// Typ_25 is the first E-type model in this file, and its field-strength limits are given as
    /// percentages rather than A/m.
    /// </summary>
    [DataContract]
    [Serializable]
    public class Typ_25 : FieldProbeSpecification
    {
        public Typ_25()
        {
            Manufacturer = "W&G";
            Model = "Type 25";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;

            // The band runs from 300kHz to 18GHz, a span of 60000 to 1, the widest of the non-C
            // models here.
            FrequencyRange = new FrequencyRange(null, null, "300kHz", "18GHz") { IsReadonly = true };
            // The limits span 2000 to 1 (600 / 0.3). Because the unit is "%", these values cannot
            // be compared directly with the A/m limits of the H models.
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.3 %", "600 %") { IsReadonly = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }
    }

    /// <summary>
    /// Typ_25C matches Typ_25 in probe type and field-strength limits and differs only in its upper
    /// frequency limit.
    /// </summary>
    [DataContract]
    [Serializable]
    public class Typ_25C : FieldProbeSpecification
    {
        public Typ_25C()
        {
            Manufacturer = "W&G";
            Model = "Type 25C";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;

            // The upper limit is 40GHz instead of 18GHz, so this range covers the Typ_25 range and
            // extends past it.
            FrequencyRange = new FrequencyRange(null, null, "300kHz", "40GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.3 %", "600 %") { IsReadonly = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            // The Axis entry is added in the same position as in every other model, after the two
            // ranges and before the three placeholder strings.
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }
    }
}
