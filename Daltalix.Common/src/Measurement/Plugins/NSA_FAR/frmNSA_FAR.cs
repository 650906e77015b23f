using System.Xml;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Plugins.NSA_FAR
{
    /// <summary>
    /// The plug-in for NSA in a fully anechoic room of the previous generation, as read from its file
    /// (see GenericPlugin); Settings.MeasurementSettings is a MeasurementSettings.
    /// </summary>
    public class frmNSA_FAR : GenericPlugin
    {
        /// <param name="application">The old program; reading a file needs nothing from it.</param>
        public frmNSA_FAR(IBaseApplication application)
        {
        }

        protected override Daltalix.Measurement.Settings.PluginSettings CreateSettings()
        {
            return new PluginSettings();
        }

        protected override object CreateMeasurementSettings(XmlElement element)
        {
            return new MeasurementSettings(element);
        }
    }
}
