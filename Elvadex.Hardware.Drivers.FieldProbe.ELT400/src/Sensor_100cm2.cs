/*
 * Describes one external three-axis magnetic field sensor as a fixed specification whose values
 * are all set in the constructor. The constructor fills the identity fields, assigns the frequency
 * and field-strength ranges to their properties and then adds them to DeviceParameters. After them
 * come the axis entry and a run of hidden, read-only range entries in low/high pairs. Nothing here
 * talks to the device; the object only carries data.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.FieldProbe.ELT400
{
    /// <summary>
    /// DataContractSerializer does not run constructors, so an instance it creates holds only what
    /// was serialized, not the values set below.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Sensor_100cm2 : FieldProbeSpecification
    {
        /// <summary>
        /// Takes no input: every value is hardcoded, and each parameter is marked read-only so the
        /// sensor's limits cannot be edited.
        /// </summary>
        public Sensor_100cm2()
        {
            Manufacturer = "NARDA";
            Model = "B-Field Sensor 100cm2";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.H;
            SenzorType = SENZORTYPE.External;
            // Bounds are unit strings: here 1 Hz up to 400 kHz. The range is readonly but visible,
            // so it can be shown and not changed.
            FrequencyRange frequencyRange = new FrequencyRange(null, null, "1Hz", "400kHz") { IsReadonly = true, IsVisible = true };
            FrequencyRange = frequencyRange;

            // The upper bound, 80 mT, matches the top of the "80 mT high" entry added further
            // down.
            FieldStrengthRange fieldStrengthRange = new FieldStrengthRange(null, null, "32 uT", "80 mT") { IsReadonly = true, IsVisible = true };
            FieldStrengthRange = fieldStrengthRange;

            // The visible entries are added first, so they lead the list ahead of all hidden ones.
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            // The axis value is stored as the enum name text produced by ToString, not as the enum
            // itself.
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true, IsVisible = true });
            // Each named range is added as a low/high pair, and all are hidden. For the 80 mT
            // pair, the high upper bound (80 mT) is ten times the low one (8 mT).
            DeviceParameters.Add(new FieldStrengthRange("320 µT low", null, "60 nT", "32 uT") { IsVisible = false ,IsReadonly = true});//low range 
            DeviceParameters.Add(new FieldStrengthRange("320 µT high", null, "320 nT", "320 uT") { IsVisible = false , IsReadonly = true});// high range 
            DeviceParameters.Add(new FieldStrengthRange("80 mT low", null, "10 uT", "8 mT") { IsVisible = false, IsReadonly = true });//low range 
            DeviceParameters.Add(new FieldStrengthRange("80 mT high", null, "80 uT", "80 mT") { IsVisible = false, IsReadonly = true });//high  range 
            // From here the bounds are percentages instead of field units. Each pair below uses
            // 1%–160% for low and 5%–1600% for high, so the high upper bound is ten times the low
            // one.
            DeviceParameters.Add(new FieldStrengthRange("ICNIRP 2010 gen. pub. low", null, "1%", "160%") { IsVisible = false, IsReadonly = true });//low range 
            DeviceParameters.Add(new FieldStrengthRange("ICNIRP 2010 gen. pub. high", null, "5%", "1600%") { IsVisible = false, IsReadonly = true });//high  range 
            DeviceParameters.Add(new FieldStrengthRange("ICNIRP 2010 occ. low", null, "1%", "160%") { IsVisible = false, IsReadonly = true });//low range 
            DeviceParameters.Add(new FieldStrengthRange("ICNIRP 2010 occ. high", null, "5%", "1600%") { IsVisible = false, IsReadonly = true });//high  range 
            DeviceParameters.Add(new FieldStrengthRange("ICNIRP 1998 gen. pub. low", null, "1%", "160%") { IsVisible = false, IsReadonly = true });//low range 
            DeviceParameters.Add(new FieldStrengthRange("ICNIRP 1998 gen. pub. high", null, "5%", "1600%") { IsVisible = false, IsReadonly = true });//high  range 
            DeviceParameters.Add(new FieldStrengthRange("ICNIRP 1998 occ. low", null, "1%", "160%") { IsVisible = false, IsReadonly = true });//low range 
            DeviceParameters.Add(new FieldStrengthRange("ICNIRP 1998 occ. high", null, "5%", "1600%") { IsVisible = false, IsReadonly = true });//high  range 
            DeviceParameters.Add(new FieldStrengthRange("IEC 62311 low", null, "1%", "160%") { IsVisible = false, IsReadonly = true });//low range 
            DeviceParameters.Add(new FieldStrengthRange("IEC 62311 high", null, "5%", "1600%")  { IsVisible = false, IsReadonly = true });//high  range 
            DeviceParameters.Add(new FieldStrengthRange("2013/35/EU Low ALs low", null, "1%", "160%") { IsVisible = false, IsReadonly = true });//low range 
            DeviceParameters.Add(new FieldStrengthRange("2013/35/EU Low ALs high", null, "5%", "1600%") { IsVisible = false, IsReadonly = true });//high  range 
            DeviceParameters.Add(new FieldStrengthRange("2013/35/EU High ALs low", null, "1%", "160%") { IsVisible = false, IsReadonly = true });//low range 
            DeviceParameters.Add(new FieldStrengthRange("2013/35/EU High ALs high", null, "5%", "1600%") { IsVisible = false, IsReadonly = true });//high  range 
            DeviceParameters.Add(new FieldStrengthRange("2013/35/EU Limbs ALs low", null, "1%", "160%") { IsVisible = false, IsReadonly = true });//low range 
            DeviceParameters.Add(new FieldStrengthRange("2013/35/EU Limbs ALs high", null, "5%", "1600%") { IsVisible = false, IsReadonly = true });//high  range 
            DeviceParameters.Add(new FieldStrengthRange("EMFV 2016 Low ALs low", null, "1%", "160%") { IsVisible = false, IsReadonly = true });//low range 
            DeviceParameters.Add(new FieldStrengthRange("EMFV 2016 Low ALs high", null, "5%", "1600%") { IsVisible = false, IsReadonly = true });//high  range 
            DeviceParameters.Add(new FieldStrengthRange("EMFV 2016 High ALs low", null, "1%", "160%") { IsVisible = false, IsReadonly = true });//low range 
            DeviceParameters.Add(new FieldStrengthRange("EMFV 2016 High ALs high", null, "5%", "1600%") { IsVisible = false, IsReadonly = true });//high  range 
            DeviceParameters.Add(new FieldStrengthRange("EMFV 2016 Limbs ALs low", null, "1%", "160%") { IsVisible = false, IsReadonly = true });//low range 
            DeviceParameters.Add(new FieldStrengthRange("EMFV 2016 Limbs ALs high", null, "5%", "1600%") { IsVisible = false, IsReadonly = true });//high  range 
            // This last pair breaks the pattern in its lower bounds, 0.4% and 2% instead of 1% and
            // 5%. It keeps the 160% and 1600% upper bounds.
            DeviceParameters.Add(new FieldStrengthRange("IEC/EN 62233 low", null, "0.4%", "160%") { IsVisible = false, IsReadonly = true });//low range 
            DeviceParameters.Add(new FieldStrengthRange("IEC/EN 62233 high", null, "2%", "1600%") { IsVisible = false, IsReadonly = true });//high  range 
        }
    }
}
