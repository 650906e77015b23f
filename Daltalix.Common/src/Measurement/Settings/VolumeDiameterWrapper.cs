using System.Xml;

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// The diameter of the test volume: the parameter Diameter with its unit.
    /// </summary>
    public class VolumeDiameterWrapper : SettingsGroupWrapper
    {
        public VolumeDiameterWrapper(XmlElement element) : base(element)
        {
        }

        public string Diameter
        {
            get { return GetText("Diameter"); }
        }

        public string Unit
        {
            get { return GetUnit("Diameter"); }
        }
    }
}
