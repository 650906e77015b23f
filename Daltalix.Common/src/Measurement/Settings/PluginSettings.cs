using System.Data;
using System.Xml;

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// What a plug-in file holds (see Daltalix.Plugins.GenericPlugin): the measurement info, the
    /// plug-in's settings, the name of the default result and the measured data.
    /// </summary>
    public class PluginSettings
    {
        /// <summary>
        /// The measurement info: a settings group (see SettingsGroupWrapper).
        /// </summary>
        public XmlElement Description { get; internal set; }

        /// <summary>
        /// The plug-in's own settings class, read from the MeasurementSettings element.
        /// </summary>
        public object MeasurementSettings { get; internal set; }

        public string DefaultResultId { get; internal set; }

        /// <summary>
        /// The measured data; empty until data is read.
        /// </summary>
        public DataSet Data { get; internal set; }
    }
}
