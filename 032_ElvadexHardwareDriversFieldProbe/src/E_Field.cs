using System;
using System.Runtime.Serialization;

using static Elvadex.Hardware.Drivers.FieldProbeSpecification;
using static Elvadex.Hardware.Drivers.Parameter.Base.DeviceParameter;
using static Elvadex.Hardware.Drivers.Parameter.ParameterClasses;

namespace Elvadex.Hardware.Drivers.FieldProbe.narda_EFA200_300
{
    /// <summary>
    /// Serializable and DataContract let the probe description be persisted or transferred with the
    /// other field probe specifications.
    /// </summary>
    [Serializable, DataContract]
	public class E_Field : FieldProbeSpecification
	{
        #region Constructors

        public E_Field()
        {
            // Manufacturer, model and version are fixed here, so every instance describes the same
            // sensor.
            Manufacturer = "NARDA";
            Model = "E-Field Sensor";
            Version = "1.0";
            FieldProbeType = FIELDPROBETYPE.ELECTRIC;
            // The ranges are read-only and visible, so they can be shown but not edited. The limit
            // strings carry their units.
            FrequencyRange = new FrequencyRange { IsReadonly = true, IsVisible = true, MinValue = "100kHz", MaxValue = "3GHz" };
            FieldStrengthRange = new FieldStrengthRange { IsReadonly = true, IsVisible = true, MinValue = "0.2 V/m", MaxValue = "320 V/m"};
            // The same range objects are stored as properties and as device parameters, so a
            // change to one shows in the other.
            DeviceParameters.Add(PARAMETER.FREQUENCYRANGE, FrequencyRange);
            DeviceParameters.Add(PARAMETER.FIELDSTRENGTHRANGE, FieldStrengthRange);
            // The axis is fixed to Y as a read-only string and is not chosen at run time.
            DeviceParameters.Add(PARAMETER.AXIS, new StringParameter(PARAMETERDESC.AXIS, AXISTYPE.Y.ToString()) { IsReadonly = true, IsVisible = true });
            // "-" is the placeholder shown until a serial number, field type or calibration date
            // is assigned.
            DeviceParameters.Add(PARAMETER.SERIALNUMBER, new StringParameter(PARAMETERDESC.SERIALNUMBER, "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(PARAMETER.FIELDTYPE, new StringParameter(PARAMETERDESC.FIELDTYPE, "-") { IsReadonly = true, IsVisible = true });
            DeviceParameters.Add(PARAMETER.CALIBRATIONDATE, new StringParameter(PARAMETERDESC.CALIBRATIONDATE, "-") { IsReadonly = true, IsVisible = true });
        }

        #endregion

}

}
