using System.Xml;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Plugins.CableLoss
{
    /// <summary>
    /// The settings of a cable loss measurement, read from the plug-in's MeasurementSettings element:
    /// one child element per field, named as the field (settings groups, see SettingsGroupWrapper;
    /// tables, see Params; factors, plug-ins of their own, see GenericPlugin; instruments, see
    /// DeviceSettings). A missing element gives null (an empty table for Params).
    /// </summary>
    public class MeasurementSettings
    {
        public readonly XmlElement FrequencyRange;
        public readonly Params FrequencyStep;
        public readonly GenericPlugin ProtectiveAttenuator;
        public readonly DeviceSettings Transmitter;
        public readonly DeviceSettings Receiver;

        public MeasurementSettings(XmlElement element)
        {
            FrequencyRange = element["FrequencyRange"];
            FrequencyStep = new Params(element["FrequencyStep"]);
            ProtectiveAttenuator = GenericPlugin.FromXml(element["ProtectiveAttenuator"]);
            Transmitter = DeviceSettings.FromXml(element["Transmitter"]);
            Receiver = DeviceSettings.FromXml(element["Receiver"]);
        }
    }
}
