using System.Xml;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Plugins.NSA_FAR
{
    /// <summary>
    /// The transmit antenna heights of an NSA measurement in a fully anechoic room: the
    /// parameters Bottom, Middle and Top, each with its unit.
    /// </summary>
    public class TransmittAntennaWrapper : SettingsGroupWrapper
    {
        public TransmittAntennaWrapper(XmlElement element) : base(element)
        {
        }

        public string BottomString
        {
            get { return GetValueString("Bottom"); }
        }

        public string MiddleString
        {
            get { return GetValueString("Middle"); }
        }

        public string TopString
        {
            get { return GetValueString("Top"); }
        }
    }
}
