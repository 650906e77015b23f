using System.Xml;

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// The frequency range of a measurement: the parameters Start and Stop, each with its unit.
    /// </summary>
    public class FrequencyRangeWrapper : SettingsGroupWrapper
    {
        public FrequencyRangeWrapper(XmlElement element) : base(element)
        {
        }

        public string Start
        {
            get { return GetText("Start"); }
        }

        public string StartUnit
        {
            get { return GetUnit("Start"); }
        }

        public string Stop
        {
            get { return GetText("Stop"); }
        }

        public string StopUnit
        {
            get { return GetUnit("Stop"); }
        }
    }
}
