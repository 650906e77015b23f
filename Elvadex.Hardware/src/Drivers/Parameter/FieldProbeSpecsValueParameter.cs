/*
 * Device parameter named "Probe" whose value is a probe specification chosen by name from a
 * SensorsList. The list supplies the predefined names. It is also handed to each
 * FieldProbeSpecsValue that the value setter creates, so text going in passes through the list
 * lookup.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.FieldProbe;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.Parameter
{
    /// <summary>
    /// Provides functionality for a FieldProbeSpecsValue parameter.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FieldProbeSpecsValueParameter : DeviceParameter<FieldProbeSpecsValue>
    {
        public const string ParameterName = "Probe";

        [DataMember] private readonly SensorsList _senzorsList;

        public FieldProbeSpecsValueParameter(string value, SensorsList sensorsList)
        {
            name = ParameterName;
            // Must be stored before ValueAsString is set below, because the setter passes this
            // field to the new value.
            _senzorsList = sensorsList;
            // Null when no list is given.
            PredefinedValues = sensorsList?.GetNames();
            ValueAsString = value;
        }

        public override string ValueAsString
        {
            get
            {
                if (Magnitude != null)
                {
                    if (Magnitude.Value != null)
                    {
                        return Magnitude.Value.ToString();
                    }
                    return null;
                }
                return null;
            }
            set
            {
                // Each write replaces the magnitude with a fresh lookup rather than updating the
                // old one.
                Magnitude = new FieldProbeSpecsValue(value, _senzorsList);
            }
        }

        /// <summary>
        /// Probe specifications carry no units, so the default-units text equals the plain text.
        /// </summary>
        public override string ValueInDefaultUnitsAsString => ValueAsString;
    }
}
