/*
 * Declares specification classes for W&G Type 8, 8.2 and 8.3 probes, each filling its properties
 * and parameter list in its constructor. All three describe a three-axis external E-field sensor
 * with a 100 kHz to 3 GHz frequency range and a 0.6 to 800 V/m field-strength range. Serial
 * number, field type and calibration date are fixed read-only "-" entries, not values read from a
 * probe. The attributes allow each specification to be serialized and data-contract serialized.
 */
using System;

using Elvadex.Hardware.Drivers;

using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.FieldProbe.WG_EMR_20_30_200_300
{
    [Serializable]
    [DataContract]
    public class Typ_8 : FieldProbeSpecification
    {
        public Typ_8()
        {
            this.Manufacturer = "W&G";
            this.Model = "Type 8";
            this.Version = "1.0";

            this.FieldProbeType = FieldProbeSpecification.FIELDPROBETYPE.E;
            this.SenzorType = FieldProbeSpecification.SENZORTYPE.External;
            // The ranges are kept both as typed properties and in DeviceParameters, so they appear
            // in generic parameter listings too.
            this.FrequencyRange = new FrequencyRange(null, null, "100kHz", "3GHz") { IsReadonly = true };
            this.FieldStrengthRange = new FieldStrengthRange(null, null, "0.6 V/m", "800 V/m") { IsReadonly = true };

            base.DeviceParameters.Add(this.FrequencyRange);
            base.DeviceParameters.Add(this.FieldStrengthRange);

            // The axis type is stored as the enum's name string, and null is passed as the choice
            // list.
            this.DeviceParameters.Add(new StringParameter("Axis", FieldProbeSpecification.AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true});
            this.DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }

    }

    [Serializable]
    [DataContract]
    public class Typ_8_2: FieldProbeSpecification
    {
        /// <summary>
        /// Matches Typ_8 in every setting except the Model text.
        /// </summary>
        public Typ_8_2()
        {
            this.Manufacturer = "W&G";
            this.Model = "Type 8.2";
            this.Version = "1.0";

            this.FieldProbeType = FieldProbeSpecification.FIELDPROBETYPE.E;
            this.SenzorType = FieldProbeSpecification.SENZORTYPE.External;
            this.FrequencyRange = new FrequencyRange(null, null, "100kHz", "3GHz") { IsReadonly = true };
            this.FieldStrengthRange = new FieldStrengthRange(null, null, "0.6 V/m", "800 V/m") { IsReadonly = true };

            base.DeviceParameters.Add(this.FrequencyRange);
            base.DeviceParameters.Add(this.FieldStrengthRange);

            this.DeviceParameters.Add(new StringParameter("Axis", FieldProbeSpecification.AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }

    }

    [Serializable]
    [DataContract]
    public class Typ_8_3 : FieldProbeSpecification
    {
        /// <summary>
        /// Matches Typ_8 in every setting except the Model text.
        /// </summary>
        public Typ_8_3()
        {
            this.Manufacturer = "W&G";
            this.Model = "Type 8.3";
            this.Version = "1.0";

            this.FieldProbeType = FieldProbeSpecification.FIELDPROBETYPE.E;
            this.SenzorType = FieldProbeSpecification.SENZORTYPE.External;
            this.FrequencyRange = new FrequencyRange(null, null, "100kHz", "3GHz") { IsReadonly = true };
            this.FieldStrengthRange = new FieldStrengthRange(null, null, "0.6 V/m", "800 V/m") { IsReadonly = true };

            base.DeviceParameters.Add(this.FrequencyRange);
            base.DeviceParameters.Add(this.FieldStrengthRange);

            this.DeviceParameters.Add(new StringParameter("Axis", FieldProbeSpecification.AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true });
            this.DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true });
        }

    }

}
