/*
 * Defines eight fixed specifications for external W&G field probes, each a FieldProbeSpecification
 * subclass whose parameterless constructor does all the work. Each constructor sets the identity
 * text, probe kind and sensor placement, then builds read-only frequency and field-strength ranges
 * from unit-bearing strings. It then adds six read-only entries to the inherited DeviceParameters
 * in one fixed order: frequency range, field-strength range, Axis, Serial Number, Field Type,
 * Calibration Date. No class adds fields or methods of its own, so instances differ only in the
 * values their constructors assign.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;

namespace Elvadex.Hardware.Drivers.FieldProbe.WG_EMR_20_30_200_300
{
    /// <summary>
    /// WG_EMR_20_30_200_300
    /// Typ10C
    /// </summary>
    [Serializable()]
    [DataContract()]
    public class Typ_10C : FieldProbeSpecification
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Type 10C is an H probe, so its field-strength limits are in A/m. The E probes further
        /// down use V/m, and that pairing of probe kind and unit holds for every class in this
        /// file.
        /// </summary>
        public Typ_10C()
        {
            // Version is "1.0" in every class here, so it never tells two models apart. For
            // classes that are otherwise identical, such as Type 11 and Type 11.1, the Model text
            // is the only value that differs.
            Manufacturer = "W&G";
            Model = "Type 10C";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.H;
            SenzorType = SENZORTYPE.External;
            // Both ranges pass null for their first two arguments and give only the lower and
            // upper limit strings, with the unit inside each string, e.g. "27MHz" to "1GHz". The
            // object initializer sets IsReadonly after the range constructor has run.
            FrequencyRange= new FrequencyRange(null, null, "27MHz", "1GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.025 A/m", "16 A/m") { IsReadonly = true };
            // The ranges are added only after they have been assigned to their properties. Every
            // class in this file adds the ranges first, followed by the four string entries, in
            // the same order.
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            // Axis is stored as the enum name text from AXISTYPE.ThreeAxis.ToString(), not as the enum
            // value. Renaming that enum member changes the stored text.
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true });
            // Serial Number, Field Type and Calibration Date all start as "-" and, like the other
            // entries, are marked IsReadonly. As a result, none of the six entries added by any
            // constructor here is writable through its flag.
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }
        #endregion
    }
    
    /// <summary>
    /// WG_EMR_20_30_200_300
    /// Typ11
    /// </summary>
    [Serializable()]
    [DataContract()]
    public class Typ_11 : FieldProbeSpecification
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Type 11 is an E probe covering 10MHz to 60GHz at 0.7 to 300 V/m. Types 11.1, 11.2 and
        /// 11.3 repeat these literals exactly, each in its own constructor, so editing a limit here
        /// changes none of them.
        /// </summary>
        public Typ_11()
        {
            Manufacturer = "W&G";
            Model = "Type 11";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;
            FrequencyRange= new FrequencyRange(null, null, "10MHz", "60GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.7 V/m", "300 V/m") { IsReadonly = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }
        #endregion
    }
    
    /// <summary>
    /// WG_EMR_20_30_200_300
    /// Typ11_1
    /// </summary>
    [Serializable()]
    [DataContract()]
    public class Typ_11_1 : FieldProbeSpecification
    {
        #region CONSTRUCTORS
        /// <summary>
        /// This constructor matches Typ_11 in every value except the Model text "Type 11.1",
        /// including the ranges and the six parameter entries.
        /// </summary>
        public Typ_11_1()
        {
            Manufacturer = "W&G";
            Model = "Type 11.1";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;
            FrequencyRange= new FrequencyRange(null, null, "10MHz", "60GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.7 V/m", "300 V/m") { IsReadonly = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }
        #endregion
    }
    
    /// <summary>
    /// WG_EMR_20_30_200_300
    /// Typ11_2
    /// </summary>
    [Serializable()]
    [DataContract()]
    public class Typ_11_2 : FieldProbeSpecification
    {
        #region CONSTRUCTORS
        /// <summary>
        /// This constructor matches Typ_11 in every value except the Model text "Type 11.2".
        /// </summary>
        public Typ_11_2()
        {
            Manufacturer = "W&G";
            Model = "Type 11.2";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;
            FrequencyRange= new FrequencyRange(null, null, "10MHz", "60GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.7 V/m", "300 V/m") { IsReadonly = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }
        #endregion
    }
    
    /// <summary>
    /// WG_EMR_20_30_200_300
    /// Typ11_3
    /// </summary>
    [Serializable()]
    [DataContract()]
    public class Typ_11_3 : FieldProbeSpecification
    {
        #region CONSTRUCTORS
        /// <summary>
        /// This constructor matches Typ_11 in every value except the Model text "Type 11.3".
        /// </summary>
        public Typ_11_3()
        {
            Manufacturer = "W&G";
            Model = "Type 11.3";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;
            FrequencyRange= new FrequencyRange(null, null, "10MHz", "60GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.7 V/m", "300 V/m") { IsReadonly = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }
        #endregion
    }
    
    /// <summary>
    /// WG_EMR_20_30_200_300
    /// Typ11C
    /// </summary>
    [Serializable()]
    [DataContract()]
    public class Typ_11C : FieldProbeSpecification
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Type 11C keeps the Type 11 field-strength limits but narrows the frequency band, as set
        /// two lines below.
        /// </summary>
        public Typ_11C()
        {
            Manufacturer = "W&G";
            Model = "Type 11C";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;
            // The lower frequency limit is "27MHz" instead of the "10MHz" used by the other Type
            // 11 classes, giving a band of 27MHz to 60GHz. It shares that lower limit with Type
            // 10C.
            FrequencyRange= new FrequencyRange(null, null, "27MHz", "60GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.7 V/m", "300 V/m") { IsReadonly = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }
        #endregion
    }
    
    /// <summary>
    /// WG_EMR_20_30_200_300
    /// Typ12
    /// </summary>
    [Serializable()]
    [DataContract()]
    public class Typ_12 : FieldProbeSpecification
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Type 12 is an H probe for the lowest band in this file, 300kHz to 30MHz. Its upper limit
        /// ends below the 27MHz lower limit of Type 10C, so the two H probe bands overlap only
        /// between 27MHz and 30MHz.
        /// </summary>
        public Typ_12()
        {
            Manufacturer = "W&G";
            Model = "Type 12";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.H;
            SenzorType = SENZORTYPE.External;
            FrequencyRange= new FrequencyRange(null, null, "300kHz", "30MHz") { IsReadonly = true };
            // The limits span 0.017 to 17 A/m, a ratio of 1000 between the top and the bottom of
            // the range.
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.017 A/m", "17 A/m") { IsReadonly = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }
        #endregion
    }
    
    /// <summary>
    /// WG_EMR_20_30_200_300
    /// Typ12_1
    /// </summary>
    [Serializable()]
    [DataContract()]
    public class Typ_12_1 : FieldProbeSpecification
    {
        #region CONSTRUCTORS
        /// <summary>
        /// This constructor matches Typ_12 in every value except the Model text "Type 12.1", and it
        /// keeps the same six entries in the same order.
        /// </summary>
        public Typ_12_1()
        {
            Manufacturer = "W&G";
            Model = "Type 12.1";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.H;
            SenzorType = SENZORTYPE.External;
            FrequencyRange= new FrequencyRange(null, null, "300kHz", "30MHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.017 A/m", "17 A/m") { IsReadonly = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }
        #endregion
    }
}
