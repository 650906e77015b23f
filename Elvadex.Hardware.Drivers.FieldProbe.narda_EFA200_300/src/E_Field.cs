/*
 * Describes the electric-field sensor as a FieldProbeSpecification. The constructor fills the
 * inherited identity fields and registers the sensor's parameters in DeviceParameters, and every
 * one of them is marked read-only and visible.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.narda_EFA200_300
{
    /// <summary>
    /// Marked for both runtime and data-contract serialization.
    /// </summary>
    [Serializable, DataContract]
	public class E_Field : FieldProbeSpecification
	{
        #region Constructors

        /// <summary>
        /// Sets the identity fields first, then adds the parameters in the order a reader of
        /// DeviceParameters will see them.
        /// </summary>
        public E_Field()
        {
            Manufacturer = "NARDA";
            Model = "E-Field Sensor";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.E;
            // The limits are unit-bearing strings, and the first two arguments are null.
            FrequencyRange = new FrequencyRange(null, null, "100kHz", "3GHz") { IsReadonly = true, IsVisible = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.2 V/m", "320 V/m") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            // The axis is fixed as a read-only string and is not chosen at run time.
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.Combined.ToString(), null) { IsReadonly = true, IsVisible = true });
            // These three entries use the two-argument StringParameter constructor, unlike Axis,
            // and each starts with the value "-".
            DeviceParameters.Add(new StringParameter("Serial Number", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Field Type", "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(new StringParameter("Calibration Date", "-") { IsReadonly = true, IsVisible = true });
        }

        #endregion

}

}
