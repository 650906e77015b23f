using System.Xml;

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// The height of the test volume: the parameter Height with its unit.
    /// </summary>
    public class VolumeHeightWrapper : SettingsGroupWrapper
    {
        public VolumeHeightWrapper(XmlElement element) : base(element)
        {
        }

        public string Height
        {
            get { return GetText("Height"); }
        }

        public string Unit
        {
            get { return GetUnit("Height"); }
        }
    }
}
