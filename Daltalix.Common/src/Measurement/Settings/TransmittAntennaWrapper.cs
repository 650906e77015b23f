using System.Xml;

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// The transmit antenna heights of an NSA measurement in a semi-anechoic chamber: the
    /// parameters HorizontalLower, HorizontalUpper, VerticalLower and VerticalUpper, each with
    /// its unit.
    /// </summary>
    public class TransmittAntennaWrapper : SettingsGroupWrapper
    {
        public TransmittAntennaWrapper(XmlElement element) : base(element)
        {
        }

        public string HorizontalLowerString
        {
            get { return GetValueString("HorizontalLower"); }
        }

        public string HorizontalUpperString
        {
            get { return GetValueString("HorizontalUpper"); }
        }

        public string VerticalLowerString
        {
            get { return GetValueString("VerticalLower"); }
        }

        public string VerticalUpperString
        {
            get { return GetValueString("VerticalUpper"); }
        }
    }
}
