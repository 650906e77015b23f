using System.Xml;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    /// <summary>
    /// The settings of an experimental measurement, read from the plug-in's MeasurementSettings
    /// element: one child element per field, named as the field (settings groups, see
    /// SettingsGroupWrapper; tables, see Params; factors, plug-ins of their own, see GenericPlugin;
    /// instruments, see DeviceSettings). A missing element gives null (an empty table for Params).
    /// </summary>
    public class MeasurementSettings
    {
        public readonly XmlElement FrequencyRange;
        public readonly XmlElement ReceiveAntenna;
        public readonly Params FrequencyStep;
        public readonly GenericPlugin ReceiveAntennaFactor;
        public readonly GenericPlugin CableLossFactor;
        public readonly GenericPlugin ProtectiveAttenuator;
        public readonly DeviceSettings Transmitter;
        public readonly DeviceSettings Receiver;
        public readonly DeviceSettings Mast;

        public MeasurementSettings(XmlElement element)
        {
            FrequencyRange = element["FrequencyRange"];
            ReceiveAntenna = element["ReceiveAntenna"];
            FrequencyStep = new Params(element["FrequencyStep"]);
            ReceiveAntennaFactor = GenericPlugin.FromXml(element["ReceiveAntennaFactor"]);
            CableLossFactor = GenericPlugin.FromXml(element["CableLossFactor"]);
            ProtectiveAttenuator = GenericPlugin.FromXml(element["ProtectiveAttenuator"]);
            Transmitter = DeviceSettings.FromXml(element["Transmitter"]);
            Receiver = DeviceSettings.FromXml(element["Receiver"]);
            Mast = DeviceSettings.FromXml(element["Mast"]);
        }
    }
}
