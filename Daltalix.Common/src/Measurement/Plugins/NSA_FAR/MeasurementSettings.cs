using System.Xml;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Plugins.NSA_FAR
{
    /// <summary>
    /// The settings of an NSA measurement in a fully anechoic room, read from the plug-in's
    /// MeasurementSettings element: one child element per field, named as the field (settings groups,
    /// see SettingsGroupWrapper; tables, see Params; factors, plug-ins of their own, see GenericPlugin;
    /// instruments, see DeviceSettings). A missing element gives null (an empty table for Params).
    /// </summary>
    public class MeasurementSettings
    {
        public readonly XmlElement ScanNorm;
        public readonly XmlElement FrequencyRange;
        public readonly XmlElement MeasurementDistance;
        public readonly XmlElement TransmitAntenna;
        public readonly Params FrequencyStep;
        public readonly Params Limit;
        public readonly GenericPlugin ReceiveAntennaFactor;
        public readonly GenericPlugin TransmitAntennaFactor;
        public readonly GenericPlugin SiteReferenceFreeSpaceFactor;
        public readonly GenericPlugin ProtectiveAttenuator;
        public readonly DeviceSettings Transmitter;
        public readonly DeviceSettings Receiver;

        public MeasurementSettings(XmlElement element)
        {
            ScanNorm = element["ScanNorm"];
            FrequencyRange = element["FrequencyRange"];
            MeasurementDistance = element["MeasurementDistance"];
            TransmitAntenna = element["TransmitAntenna"];
            FrequencyStep = new Params(element["FrequencyStep"]);
            Limit = new Params(element["Limit"]);
            ReceiveAntennaFactor = GenericPlugin.FromXml(element["ReceiveAntennaFactor"]);
            TransmitAntennaFactor = GenericPlugin.FromXml(element["TransmitAntennaFactor"]);
            SiteReferenceFreeSpaceFactor = GenericPlugin.FromXml(element["SiteReferenceFreeSpaceFactor"]);
            ProtectiveAttenuator = GenericPlugin.FromXml(element["ProtectiveAttenuator"]);
            Transmitter = DeviceSettings.FromXml(element["Transmitter"]);
            Receiver = DeviceSettings.FromXml(element["Receiver"]);
        }
    }
}
