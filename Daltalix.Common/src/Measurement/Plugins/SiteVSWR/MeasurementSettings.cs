using System.Xml;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Plugins.SiteVSWR
{
    /// <summary>
    /// The settings of a site VSWR measurement, read from the plug-in's MeasurementSettings element:
    /// one child element per field, named as the field (settings groups, see SettingsGroupWrapper;
    /// tables, see Params; factors, plug-ins of their own, see GenericPlugin; instruments, see
    /// DeviceSettings). A missing element gives null (an empty table for Params).
    /// </summary>
    public class MeasurementSettings
    {
        public readonly XmlElement FrequencyRange;
        public readonly XmlElement MeasurementDistance;
        public readonly XmlElement VolumeDiameter;
        public readonly XmlElement VolumeHeight;
        public readonly Params FrequencyStep;
        public readonly Params Limit;
        public readonly DeviceSettings Transmitter;
        public readonly DeviceSettings Receiver;
        public readonly DeviceSettings Positioner;

        public MeasurementSettings(XmlElement element)
        {
            FrequencyRange = element["FrequencyRange"];
            MeasurementDistance = element["MeasurementDistance"];
            VolumeDiameter = element["VolumeDiameter"];
            VolumeHeight = element["VolumeHeight"];
            FrequencyStep = new Params(element["FrequencyStep"]);
            Limit = new Params(element["Limit"]);
            Transmitter = DeviceSettings.FromXml(element["Transmitter"]);
            Receiver = DeviceSettings.FromXml(element["Receiver"]);
            Positioner = DeviceSettings.FromXml(element["Positioner"]);
        }
    }
}
