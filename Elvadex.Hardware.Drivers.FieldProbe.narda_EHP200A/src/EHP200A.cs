/*
 * Describes the NARDA EHP-200A as a FieldProbeSpecification built entirely in its constructor. The
 * constructor sets the identity fields, the probe and sensor type, and a visible overall frequency
 * range. It then adds hidden readonly per-mode frequency and field-strength limits plus readonly
 * Axis and Calibration Date entries to DeviceParameters. The Serializable and DataContract
 * attributes let the specification be persisted as data.
 */
namespace Elvadex.Hardware.Drivers.FieldProbe.narda_EHP200A {
    using System;
    using System.Runtime.Serialization;

    using Elvadex.Hardware.Drivers.Parameter;
    using Elvadex.Hardware.Drivers.Parameter.Base;

    [Serializable]
    [DataContract]
    public class EHP200A : FieldProbeSpecification {
        public EHP200A() : base() {
            Manufacturer = "NARDA";
            Model = "EHP-200A";
            Version = "1.0";

            FieldProbeType = FIELDPROBETYPE.E;
            SenzorType = SENZORTYPE.Internal;

            // The overall range spans the widest per-mode limits added below: 9 kHz from the
            // electric and Mode A entries, and 30 MHz from the electric and Mode B entries.
            FrequencyRange = new FrequencyRange(null, null, "9 kHz", "30 MHz") { IsReadonly = true, IsVisible = true };

            DeviceParameters.Add(new FrequencyRange("Electric Field", null, "9 kHz", "30 MHz") { IsVisible = false, IsReadonly = true });
            // Magnetic Mode A covers 9 kHz–3 MHz and Mode B covers 300 kHz–30 MHz, so the two
            // bands overlap between 300 kHz and 3 MHz.
            DeviceParameters.Add(new FrequencyRange("Magnetic Field Mode A", null, "9 kHz", "3 MHz") { IsVisible = false, IsReadonly = true });
            DeviceParameters.Add(new FrequencyRange("Magnetic Field Mode B", null, "300 kHz", "30 MHz") { IsVisible = false, IsReadonly = true });
            DeviceParameters.Add(new FieldStrengthRange("Electric Field Preamp OFF", null, "0.1 V/m", "1000 V/m") { IsVisible = false, IsReadonly = true });
            DeviceParameters.Add(new FieldStrengthRange("Magnetic Field Mode A Preamp OFF", null, "30 mA/m", "300 A/m") { IsVisible = false, IsReadonly = true });
            DeviceParameters.Add(new FieldStrengthRange("Magnetic Field Mode B Preamp OFF", null, "3 mA/m", "30 A/m") { IsVisible = false, IsReadonly = true });
            // With the preamp ON, each limit is one fifth of its OFF value. For example, 1000 V/m
            // becomes 200 V/m and 30 mA/m becomes 6 mA/m.
            DeviceParameters.Add(new FieldStrengthRange("Electric Field Preamp ON", null, "0.02 V/m", "200 V/m") { IsVisible = false, IsReadonly = true });
            DeviceParameters.Add(new FieldStrengthRange("Magnetic Field Mode A Preamp ON", null, "6 mA/m", "60 A/m") { IsVisible = false, IsReadonly = true });
            DeviceParameters.Add(new FieldStrengthRange("Magnetic Field Mode B Preamp ON", null, "0.6 mA/m", "6 A/m") { IsVisible = false, IsReadonly = true });
            
            DeviceParameters.Add(FrequencyRange);
            // FieldStrengthRange is not assigned in this constructor, so the value added is
            // whatever the base class holds at this point.
            DeviceParameters.Add(FieldStrengthRange);

            DeviceParameters.Add(new Elvadex.Hardware.Drivers.Parameter.Base.StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null) { IsReadonly = true, IsVisible = true });
            // Calibration Date starts as "-" and is readonly like Axis, but it gets no IsVisible
            // setting here.
            DeviceParameters.Add(new Elvadex.Hardware.Drivers.Parameter.Base.StringParameter("Calibration Date", "-") { IsReadonly = true });
        }
    }

}
