/*
 * Builds a fixed, read-only specification of an external H-type field probe. It fills identity
 * text, a 1Hz–400kHz frequency range and a 320 uT–750 mT field strength range, and adds both
 * ranges to the inherited DeviceParameters collection. It also adds an axis parameter and a series
 * of named ranges that are hidden from display. No method is called afterwards, so an instance is
 * complete as soon as the constructor returns.
 */
using System.Runtime.Serialization;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;

namespace Elvadex.Hardware.Drivers.FieldProbe.ELT400
{
    /// <summary>
    /// Both data-contract and classic runtime serialization are enabled, so the serialized form is
    /// tied to this type's name and namespace.
    /// </summary>
    [DataContractAttribute]
    [System.Serializable()]
    public class Sensor_3cm2 : FieldProbeSpecification
    {
        /// <summary>
        /// All values are set here with no arguments, so every instance carries the same
        /// specification.
        /// </summary>
        public Sensor_3cm2()
        {
            this.Manufacturer = "NARDA";
            this.Model = "B-Field Sensor 3cm2";
            this.Version = "1.0";
            // SenzorType is set next to the field type, so the probe is described as an H-type
            // probe fitted externally.
            this.FieldProbeType = FIELDPROBETYPE.H;
            this.SenzorType = SENZORTYPE.External;

            // The limits are passed as text with units, and the first two arguments are null; any
            // parsing of the text is left to FrequencyRange.
            this.FrequencyRange = new FrequencyRange(null, null, "1Hz", "400kHz");
            this.FrequencyRange.IsReadonly = true;
            this.FrequencyRange.IsVisible = true;

            this.FieldStrengthRange = new FieldStrengthRange(null, null, "320 uT", "750 mT");
            this.FieldStrengthRange.IsReadonly = true;
            this.FieldStrengthRange.IsVisible = true;

            // These adds put the same objects that the properties hold into the list, so the
            // ranges must be assigned first. Adding them earlier would store whatever the
            // properties held at that time.
            this.DeviceParameters.Add(this.FrequencyRange);
            this.DeviceParameters.Add(this.FieldStrengthRange);

            // The axis mode is stored as the enum name text, so renaming Combined changes the
            // stored value.
            this.DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.Combined.ToString(), null) { IsReadonly = true, IsVisible = true });

            // Each entry below pairs a label with a lower and an upper bound given as text, and
            // all of them are read-only and hidden. The first four give their bounds in tesla
            // units, while the labels write micro as µ and the bounds write it as u.
            this.DeviceParameters.Add(new FieldStrengthRange("320 µT low", null, "600 nT", "300 uT") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("320 µT high", null, "3,2 uT", "3 mT") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("80 mT low", null, "100 uT", "75 mT") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("80 mT high", null, "800 uT", "750 mT") { IsVisible = false, IsReadonly = true });
            // From here the bounds are percentages, and every label comes as a low and a high
            // pair. A low entry spans 10% to 1500%, and a high entry spans 50% to 15000%, so the
            // lower bound is five times larger and the upper bound ten times larger.
            this.DeviceParameters.Add(new FieldStrengthRange("ICNIRP 2010 gen. pub. low", null, "10%", "1500%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("ICNIRP 2010 gen. pub. high", null, "50%", "15000%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("ICNIRP 2010 occ. low", null, "10%", "1500%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("ICNIRP 2010 occ. high", null, "50%", "15000%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("ICNIRP 1998 gen. pub. low", null, "10%", "1500%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("ICNIRP 1998 gen. pub. high", null, "50%", "15000%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("ICNIRP 1998 occ. low", null, "10%", "1500%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("ICNIRP 1998 occ. high", null, "50%", "15000%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("IEC 62311 low", null, "10%", "1500%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("IEC 62311 high", null, "50%", "15000%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("2013/35/EU Low ALs low", null, "10%", "1500%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("2013/35/EU Low ALs high", null, "50%", "15000%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("2013/35/EU High ALs low", null, "10%", "1500%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("2013/35/EU High ALs high", null, "50%", "15000%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("2013/35/EU Limbs ALs low", null, "10%", "1500%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("2013/35/EU Limbs ALs high", null, "50%", "15000%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("EMFV 2016 Low ALs low", null, "10%", "1500%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("EMFV 2016 Low ALs high", null, "50%", "15000%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("EMFV 2016 High ALs low", null, "10%", "1500%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("EMFV 2016 High ALs high", null, "50%", "15000%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("EMFV 2016 Limbs ALs low", null, "10%", "1500%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("EMFV 2016 Limbs ALs high", null, "50%", "15000%") { IsVisible = false, IsReadonly = true });
            // This last pair has smaller lower bounds, 4% and 20%, but the same upper bounds as
            // the pairs above.
            this.DeviceParameters.Add(new FieldStrengthRange("IEC/EN 62233 low", null, "4%", "1500%") { IsVisible = false, IsReadonly = true });
            this.DeviceParameters.Add(new FieldStrengthRange("IEC/EN 62233 high", null, "20%", "15000%") { IsVisible = false, IsReadonly = true });
        }

    }
}
