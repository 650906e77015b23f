/*
 * Describes the meter's internal B-field sensor as a fixed, read-only specification for the
 * driver's sensor list. It matches the external B-field specifications in ranges and parameters,
 * but it leaves SenzorType unset. That property therefore keeps whatever the base class gives it.
 * The range objects are stored in their properties and also added to DeviceParameters, ahead of
 * the four read-only string entries.
 */
using System;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.FieldProbe.narda_EFA200_300
{
    /// <summary>
    /// Specification for the internal B-field sensor
    /// </summary>
    [Serializable]
    [DataContract]
    public class B_Field_intern : FieldProbeSpecification
    {
        public B_Field_intern()
        {
            Manufacturer = "NARDA";
            Model = "B-Field Sensor Internal";
            Version = "1.0";
            // SenzorType is not assigned here, unlike the two external B-field specifications.
            FieldProbeType = FIELDPROBETYPE.H;

            // Both ranges are the same fixed text limits as the external B-field sensors: 100 kHz
            // to 3 GHz and 0.2 to 320 V/m.
            FrequencyRange = new FrequencyRange(null, null, "100kHz", "3GHz") { IsReadonly = true, IsVisible=true };

            FieldStrengthRange = new FieldStrengthRange(null, null, "0.2 V/m", "320 V/m") { IsReadonly = true, IsVisible = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);

            // The axis is always reported as Combined, and the placeholder fields hold "-" until set.
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.Combined.ToString(), null) { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });
        }
    }
}
