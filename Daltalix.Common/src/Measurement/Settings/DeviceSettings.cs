using System.Xml;

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// An instrument of a measurement as kept in a plug-in file:
    /// &lt;Transmitter&gt;
    ///   &lt;Name&gt; the device name, e.g. "SMB100A Rohde &amp; Schwarz" or [None] &lt;/Name&gt;
    ///   &lt;Devicedescription&gt; the driver's description (see DeviceDescriptionWrapper) &lt;/Devicedescription&gt;
    ///   &lt;ParameterFile&gt; the per-frequency parameter table (see Params) &lt;/ParameterFile&gt;
    /// &lt;/Transmitter&gt;
    /// </summary>
    public class DeviceSettings
    {
        public DeviceSettings(XmlElement element)
        {
            Name = Utility.ChildText(element, "Name");
            XmlElement description = element["Devicedescription"];
            DescriptionWrapper = description == null ? new DeviceDescriptionWrapper() : new DeviceDescriptionWrapper(description);
            Parameters = new Params(element["ParameterFile"]);
        }

        public string Name { get; private set; }

        public DeviceDescriptionWrapper DescriptionWrapper { get; private set; }

        public Params Parameters { get; private set; }

        /// <summary>
        /// The instrument kept in that element, or null when there is none.
        /// </summary>
        internal static DeviceSettings FromXml(XmlElement element)
        {
            return element == null ? null : new DeviceSettings(element);
        }
    }
}
