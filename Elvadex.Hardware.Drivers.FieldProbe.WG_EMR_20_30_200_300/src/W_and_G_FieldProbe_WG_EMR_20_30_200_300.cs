/*
 * Defines eight fixed field probe specifications. Each is a subclass of FieldProbeSpecification
 * whose constructor sets the inherited descriptive properties and then registers entries in the
 * inherited DeviceParameters collection. Every constructor runs in the same order: it sets
 * identity and probe kind, builds the frequency and field strength ranges, adds those two ranges,
 * and then adds four string entries named Axis, Serial Number, Field Type and Calibration Date.
 * Each range and string entry is flagged IsReadonly. The classes differ only in the Model text,
 * the E or H probe kind and the range limits.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using AxisType = Elvadex.Hardware.Drivers.FieldProbeSpecification.AXISTYPE;

namespace Elvadex.Hardware.Drivers.FieldProbe.WG_EMR_20_30_200_300
{
    /// <summary>
    /// Type 8C FieldProbeSpecification.
    /// </summary>
    [DataContractAttribute]
    [Serializable()]
    public class Typ_8C: FieldProbeSpecification
    {
        #region Ctor
        /// <summary>
        /// The API and Model specific field must be set.
        /// </summary>
        public Typ_8C()
        {
            #region General
            // Manufacturer is the same literal in all eight constructors, so Model is the only
            // text that tells these probe variants apart.
            this.Manufacturer = "W&G";
            this.Model = "Type 8C";
            this.Version = "1.0";
            // The E kind goes with limits in V/m below, the unit of electric field strength; the H
            // classes later in the file use A/m instead, so the kind and the unit suffix must be
            // changed together.
            this.FieldProbeType = FieldProbeSpecification.FIELDPROBETYPE.E;
            this.SenzorType = FieldProbeSpecification.SENZORTYPE.External;
            // Limits are passed as text with unit suffixes. The span here, 100kHz to 3GHz, is a
            // ratio of 30,000, and 100kHz is the lowest minimum of any probe in the file.
            // IsReadonly is set by the object initializer right after construction.
            this.FrequencyRange = new FrequencyRange(min: "100kHz", max: "3GHz") { IsReadonly = true };
            // 0.6 to 800 V/m gives a ratio of about 1333 between the largest and smallest
            // measurable field.
            this.FieldStrengthRange = new FieldStrengthRange(min: "0.6 V/m", max: "800 V/m") { IsReadonly = true };
            #endregion

            // These Add calls read the properties assigned just above, so they must stay after
            // those assignments; moved earlier, they would add whatever the properties held before
            // this constructor reached them.
            this.DeviceParameters.Add(this.FrequencyRange);
            this.DeviceParameters.Add(this.FieldStrengthRange);

            #region Identity
            // The axis type is kept as the enum's name string, for example "ThreeAxis". Code reading
            // this entry must parse that name back rather than expect an enum value.
            this.DeviceParameters.Add(new StringParameter(name: "Axis", value: AxisType.ThreeAxis.ToString()) { IsReadonly = true });
            // "-" is the only value these three entries receive in this constructor, and they
            // carry the same read-only flag as the ranges.
            this.DeviceParameters.Add(new StringParameter(name: "Serial Number", value: "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Field Type", value: "-") { IsReadonly = true });
            // The constructor adds six entries in a fixed order: frequency range, field strength
            // range, Axis, Serial Number, Field Type, Calibration Date.
            this.DeviceParameters.Add(new StringParameter(name: "Calibration Date", value: "-") { IsReadonly = true });   
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// Type 9 FieldProbeSpecification.
    /// </summary>
    [DataContractAttribute]
    [Serializable()]
    public class Typ_9: FieldProbeSpecification
    {
        #region Ctor
        /// <summary>
        /// The API and Model specific field must be set.
        /// </summary>
        public Typ_9()
        {
            #region General
            this.Manufacturer = "W&G";
            // Types 9, 9.1 and 9.2 are identical except for this Model text, so any change to
            // their ranges has to be repeated in all three classes.
            this.Model = "Type 9";
            this.Version = "1.0";
            this.FieldProbeType = FieldProbeSpecification.FIELDPROBETYPE.E;
            this.SenzorType = FieldProbeSpecification.SENZORTYPE.External;
            // 10MHz to 18GHz, the highest maximum in the file together with Types 9.1, 9.2 and 9C.
            this.FrequencyRange = new FrequencyRange(min: "10MHz", max: "18GHz") { IsReadonly = true };
            // 0.2 to 320 V/m, a ratio of 1600; this lower limit is a third of Type 8C's 0.6 V/m.
            this.FieldStrengthRange = new FieldStrengthRange(min: "0.2 V/m", max: "320 V/m") { IsReadonly = true };
            #endregion

            // Same order rule as in Type 8C: the ranges are added only after they have been
            // assigned.
            this.DeviceParameters.Add(this.FrequencyRange);
            this.DeviceParameters.Add(this.FieldStrengthRange);

            #region Identity
            // Axis is ThreeAxis in every class here and is stored as the enum's name text.
            this.DeviceParameters.Add(new StringParameter(name: "Axis", value: AxisType.ThreeAxis.ToString()) { IsReadonly = true });
            // These three placeholder entries repeat Type 8C exactly, including the read-only
            // flag.
            this.DeviceParameters.Add(new StringParameter(name: "Serial Number", value: "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Field Type", value: "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Calibration Date", value: "-") { IsReadonly = true });   
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// Type 9.1 FieldProbeSpecification.
    /// </summary>
    [DataContractAttribute]
    [Serializable()]
    public class Typ_9_1: FieldProbeSpecification
    {
        #region Ctor
        /// <summary>
        /// The API and Model specific field must be set.
        /// </summary>
        public Typ_9_1()
        {
            #region General
            this.Manufacturer = "W&G";
            // This Model text is the only field that separates this class from Typ_9 and Typ_9_2.
            this.Model = "Type 9.1";
            this.Version = "1.0";
            this.FieldProbeType = FieldProbeSpecification.FIELDPROBETYPE.E;
            this.SenzorType = FieldProbeSpecification.SENZORTYPE.External;
            // Same limits as Type 9, 10MHz to 18GHz.
            this.FrequencyRange = new FrequencyRange(min: "10MHz", max: "18GHz") { IsReadonly = true };
            this.FieldStrengthRange = new FieldStrengthRange(min: "0.2 V/m", max: "320 V/m") { IsReadonly = true };
            #endregion

            // Added after assignment for the same reason as in the classes above.
            this.DeviceParameters.Add(this.FrequencyRange);
            this.DeviceParameters.Add(this.FieldStrengthRange);

            #region Identity
            this.DeviceParameters.Add(new StringParameter(name: "Axis", value: AxisType.ThreeAxis.ToString()) { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Serial Number", value: "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Field Type", value: "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Calibration Date", value: "-") { IsReadonly = true });   
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// Type 9.2 FieldProbeSpecification.
    /// </summary>
    [DataContractAttribute]
    [Serializable()]
    public class Typ_9_2: FieldProbeSpecification
    {
        #region Ctor
        /// <summary>
        /// The API and Model specific field must be set.
        /// </summary>
        public Typ_9_2()
        {
            #region General
            this.Manufacturer = "W&G";
            // This Model text is the only field that separates this class from Typ_9 and Typ_9_1.
            this.Model = "Type 9.2";
            this.Version = "1.0";
            this.FieldProbeType = FieldProbeSpecification.FIELDPROBETYPE.E;
            this.SenzorType = FieldProbeSpecification.SENZORTYPE.External;
            // Same frequency limits as Types 9 and 9.1.
            this.FrequencyRange = new FrequencyRange(min: "10MHz", max: "18GHz") { IsReadonly = true };
            this.FieldStrengthRange = new FieldStrengthRange(min: "0.2 V/m", max: "320 V/m") { IsReadonly = true };
            #endregion

            // The ranges are added only after both properties are set.
            this.DeviceParameters.Add(this.FrequencyRange);
            this.DeviceParameters.Add(this.FieldStrengthRange);

            #region Identity
            this.DeviceParameters.Add(new StringParameter(name: "Axis", value: AxisType.ThreeAxis.ToString()) { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Serial Number", value: "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Field Type", value: "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Calibration Date", value: "-") { IsReadonly = true });   
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// Type 9C FieldProbeSpecification.
    /// </summary>
    [DataContractAttribute]
    [Serializable()]
    public class Typ_9C: FieldProbeSpecification
    {
        #region Ctor
        /// <summary>
        /// The API and Model specific field must be set.
        /// </summary>
        public Typ_9C()
        {
            #region General
            this.Manufacturer = "W&G";
            // Type 9C shares the field strength limits of the Type 9 family and differs in
            // frequency.
            this.Model = "Type 9C";
            this.Version = "1.0";
            this.FieldProbeType = FieldProbeSpecification.FIELDPROBETYPE.E;
            this.SenzorType = FieldProbeSpecification.SENZORTYPE.External;
            // The minimum is 3MHz instead of 10MHz, so this E probe reaches lower frequencies than
            // Types 9 to 9.2 but not as low as Type 8C's 100kHz.
            this.FrequencyRange = new FrequencyRange(min: "3MHz", max: "18GHz") { IsReadonly = true };
            this.FieldStrengthRange = new FieldStrengthRange(min: "0.2 V/m", max: "320 V/m") { IsReadonly = true };
            #endregion

            // The order is unchanged: assign the ranges first, then add them.
            this.DeviceParameters.Add(this.FrequencyRange);
            this.DeviceParameters.Add(this.FieldStrengthRange);

            #region Identity
            this.DeviceParameters.Add(new StringParameter(name: "Axis", value: AxisType.ThreeAxis.ToString()) { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Serial Number", value: "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Field Type", value: "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Calibration Date", value: "-") { IsReadonly = true });   
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// Type 10 FieldProbeSpecification.
    /// </summary>
    [DataContractAttribute]
    [Serializable()]
    public class Typ_10: FieldProbeSpecification
    {
        #region Ctor
        /// <summary>
        /// The API and Model specific field must be set.
        /// </summary>
        public Typ_10()
        {
            #region General
            this.Manufacturer = "W&G";
            this.Model = "Type 10";
            this.Version = "1.0";
            // H marks the magnetic field kind, which is why the strength limits below switch from
            // V/m to A/m.
            this.FieldProbeType = FieldProbeSpecification.FIELDPROBETYPE.H;
            this.SenzorType = FieldProbeSpecification.SENZORTYPE.External;
            // 27MHz to 1GHz, the narrowest frequency span in the file, a ratio of about 37.
            this.FrequencyRange = new FrequencyRange(min: "27MHz", max: "1GHz") { IsReadonly = true };
            // 0.025 to 16 A/m, a ratio of 640. Types 10, 10.1 and 10.2 all use these limits.
            this.FieldStrengthRange = new FieldStrengthRange(min: "0.025 A/m", max: "16 A/m") { IsReadonly = true };
            #endregion

            // The ranges are added after assignment, as in the E probe classes.
            this.DeviceParameters.Add(this.FrequencyRange);
            this.DeviceParameters.Add(this.FieldStrengthRange);

            #region Identity
            // The H probes still report ThreeAxis, the same as every E probe in the file.
            this.DeviceParameters.Add(new StringParameter(name: "Axis", value: AxisType.ThreeAxis.ToString()) { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Serial Number", value: "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Field Type", value: "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Calibration Date", value: "-") { IsReadonly = true });   
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// Type 10.1 FieldProbeSpecification.
    /// </summary>
    [DataContractAttribute]
    [Serializable()]
    public class Typ_10_1: FieldProbeSpecification
    {
        #region Ctor
        /// <summary>
        /// The API and Model specific field must be set.
        /// </summary>
        public Typ_10_1()
        {
            #region General
            this.Manufacturer = "W&G";
            // This Model text is the only field that separates this class from Typ_10 and
            // Typ_10_2.
            this.Model = "Type 10.1";
            this.Version = "1.0";
            // Like Type 10, this is an H probe, so its limits are given in A/m.
            this.FieldProbeType = FieldProbeSpecification.FIELDPROBETYPE.H;
            this.SenzorType = FieldProbeSpecification.SENZORTYPE.External;
            // Identical frequency limits to Type 10.
            this.FrequencyRange = new FrequencyRange(min: "27MHz", max: "1GHz") { IsReadonly = true };
            this.FieldStrengthRange = new FieldStrengthRange(min: "0.025 A/m", max: "16 A/m") { IsReadonly = true };
            #endregion

            // The Add calls follow the assignments for the same reason as above.
            this.DeviceParameters.Add(this.FrequencyRange);
            this.DeviceParameters.Add(this.FieldStrengthRange);

            #region Identity
            this.DeviceParameters.Add(new StringParameter(name: "Axis", value: AxisType.ThreeAxis.ToString()) { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Serial Number", value: "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Field Type", value: "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Calibration Date", value: "-") { IsReadonly = true });   
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// Type 10.2 FieldProbeSpecification.
    /// </summary>
    [DataContractAttribute]
    [Serializable()]
    public class Typ_10_2: FieldProbeSpecification
    {
        #region Ctor
        /// <summary>
        /// The API and Model specific field must be set.
        /// </summary>
        public Typ_10_2()
        {
            #region General
            this.Manufacturer = "W&G";
            // This Model text is the only field that separates this class from Typ_10 and
            // Typ_10_1.
            this.Model = "Type 10.2";
            this.Version = "1.0";
            // The third H probe, with the same kind and sensor settings as Types 10 and 10.1.
            this.FieldProbeType = FieldProbeSpecification.FIELDPROBETYPE.H;
            this.SenzorType = FieldProbeSpecification.SENZORTYPE.External;
            // Identical limits to Types 10 and 10.1, so a change to one of the three needs to be
            // made in each of them.
            this.FrequencyRange = new FrequencyRange(min: "27MHz", max: "1GHz") { IsReadonly = true };
            this.FieldStrengthRange = new FieldStrengthRange(min: "0.025 A/m", max: "16 A/m") { IsReadonly = true };
            #endregion

            // The order of the six entries matches every other class, so code that reads them by
            // position sees the same layout.
            this.DeviceParameters.Add(this.FrequencyRange);
            this.DeviceParameters.Add(this.FieldStrengthRange);

            #region Identity
            this.DeviceParameters.Add(new StringParameter(name: "Axis", value: AxisType.ThreeAxis.ToString()) { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Serial Number", value: "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter(name: "Field Type", value: "-") { IsReadonly = true });
            // Calibration Date closes the list as the sixth entry, also holding "-".
            this.DeviceParameters.Add(new StringParameter(name: "Calibration Date", value: "-") { IsReadonly = true });   
            #endregion
        }
        #endregion
    }
}
