/*
 * Defines fixed specifications for five field probe models, one class per model, each built
 * entirely in its parameterless constructor. Every constructor calls the FieldProbeSpecification
 * base constructor, sets the identity and probe-type properties, assigns the frequency and
 * field-strength ranges, and then appends those ranges plus four read-only string parameters to
 * DeviceParameters. The classes differ only in Model text and in two range groups: the Type 26
 * family gives field strength in percent up to 40GHz, and the Type 33 family gives it in V/m up to
 * 50GHz. All parameters are marked IsReadonly.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

using System;
using System.Runtime.Serialization;
using static Elvadex.Hardware.Drivers.Parameter.Base.FieldProbeParameterName;

namespace Elvadex.Hardware.Drivers.FieldProbe.WG_EMR_20_30_200_300
{
    /// <summary>
    /// With DataContract on a class, DataContractSerializer creates instances without running
    /// constructors, so the values set below come back only through the serialized base members,
    /// not by re-running this code.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Typ_26 : FieldProbeSpecification
    {
        /// <summary>
        /// Every Add below runs on DeviceParameters, so this constructor relies on base() leaving
        /// that collection ready to take entries.
        /// </summary>
        public Typ_26() : base()
        {
            Manufacturer = "W&G";
            Model = "Type 26";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            // SenzorType is spelled as declared in the base API and must be kept that way for this
            // to compile.
            SenzorType = SENZORTYPE.External;

            // Field strength here is a percentage, 0.3 % to 600 %, not an absolute unit, which
            // sets the Type 26 family apart from the Type 33 family.
            FrequencyRange = new FrequencyRange(min: "300kHz", max: "40GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(min: "0.3 %", max: "600 %") { IsReadonly = true };
            // The range properties are assigned first and then added, so the collection gets these
            // new read-only ranges; swapping the steps would add whatever the properties held
            // before.
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            // Axis is fixed to ThreeAxis because the probe is three-axis; it is stored as the enum name
            // string.
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.Axis, AXISTYPE.ThreeAxis.ToString())
            {
                IsReadonly = true
            });
            // Serial number, field type and calibration date all start at DefaultNoValue and are
            // read-only, the same in every model class here.
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.SerialNumber, DefaultNoValue)
            {
                IsReadonly = true
            });
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.FieldType, DefaultNoValue)
            {
                IsReadonly = true
            });
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.CalibrationDate, DefaultNoValue)
            {
                IsReadonly = true
            });
        }
    }

    /// <summary>
    /// Matches Typ_26 in every parameter; only the Model text "Type 26.1" differs.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Typ_26_1 : FieldProbeSpecification
    {
        public Typ_26_1() : base()
        {
            Manufacturer = "W&G";
            Model = "Type 26.1";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;

            // Same 300kHz to 40GHz and 0.3 % to 600 % ranges as Typ_26, so a range change for the
            // family must be made in each of its three classes.
            FrequencyRange = new FrequencyRange(min: "300kHz", max: "40GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(min: "0.3 %", max: "600 %") { IsReadonly = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.Axis, AXISTYPE.ThreeAxis.ToString())
            {
                IsReadonly = true
            });
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.SerialNumber, DefaultNoValue)
            {
                IsReadonly = true
            });
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.FieldType, DefaultNoValue)
            {
                IsReadonly = true
            });
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.CalibrationDate, DefaultNoValue)
            {
                IsReadonly = true
            });
        }
    }

    /// <summary>
    /// Matches Typ_26 in every parameter; only the Model text "Type 26C" differs.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Typ_26C : FieldProbeSpecification
    {
        public Typ_26C() : base()
        {
            Manufacturer = "W&G";
            Model = "Type 26C";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;

            FrequencyRange = new FrequencyRange(min: "300kHz", max: "40GHz") { IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(min: "0.3 %", max: "600 %") { IsReadonly = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.Axis, AXISTYPE.ThreeAxis.ToString())
            {
                IsReadonly = true
            });
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.SerialNumber, DefaultNoValue)
            {
                IsReadonly = true
            });
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.FieldType, DefaultNoValue)
            {
                IsReadonly = true
            });
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.CalibrationDate, DefaultNoValue)
            {
                IsReadonly = true
            });
        }
    }

    /// <summary>
    /// Differs from the Type 26 family in two ways: the upper frequency is 50GHz rather than 40GHz,
    /// and field strength is in V/m.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Typ_33 : FieldProbeSpecification
    {
        public Typ_33() : base()
        {
            Manufacturer = "W&G";
            Model = "Type 33";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;

            FrequencyRange = new FrequencyRange(min: "300kHz", max: "50GHz") { IsReadonly = true };
            // An absolute span of 8 V/m to 614 V/m, so the top of the range is about 77 times the
            // bottom.
            FieldStrengthRange = new FieldStrengthRange(min: "8 V/m", max: "614 V/m") { IsReadonly = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.Axis, AXISTYPE.ThreeAxis.ToString())
            {
                IsReadonly = true
            });
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.SerialNumber, DefaultNoValue)
            {
                IsReadonly = true
            });
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.FieldType, DefaultNoValue)
            {
                IsReadonly = true
            });
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.CalibrationDate, DefaultNoValue)
            {
                IsReadonly = true
            });

        }
    }

    /// <summary>
    /// Matches Typ_33 in every parameter; only the Model text "Type 33C" differs.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Typ_33C : FieldProbeSpecification
    {
        public Typ_33C() : base()
        {
            Manufacturer = "W&G";
            Model = "Type 33C";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.External;

            FrequencyRange = new FrequencyRange(min: "300kHz", max: "50GHz") { IsReadonly = true };
            // Keep these values equal to Typ_33, since the two classes are meant to describe the
            // same ranges.
            FieldStrengthRange = new FieldStrengthRange(min: "8 V/m", max: "614 V/m") { IsReadonly = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.Axis, AXISTYPE.ThreeAxis.ToString())
            {
                IsReadonly = true
            });
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.SerialNumber, DefaultNoValue)
            {
                IsReadonly = true
            });
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.FieldType, DefaultNoValue)
            {
                IsReadonly = true
            });
            // Calibration date is the last entry added, so each model's DeviceParameters gains the
            // same eight entries in the same order.
            DeviceParameters.Add(new StringParameter(Parameter.Base.FieldProbeParameterName.CalibrationDate, DefaultNoValue)
            {
                IsReadonly = true
            });

        }
    }
}
