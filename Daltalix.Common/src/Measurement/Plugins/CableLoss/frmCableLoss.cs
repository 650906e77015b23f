using System.Xml;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Plugins.CableLoss
{
    /// <summary>
    /// The cable loss measurement plug-in of the previous generation, as read from its file (see
    /// GenericPlugin); Settings.MeasurementSettings is a MeasurementSettings.
    /// </summary>
    public class frmCableLoss : GenericPlugin
    {
        /// <param name="application">The old program; reading a file needs nothing from it.</param>
        public frmCableLoss(IBaseApplication application)
        {
        }

        protected override object CreateMeasurementSettings(XmlElement element)
        {
            return new MeasurementSettings(element);
        }
    }
}
