using System.Xml;

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// The measurement distance: the parameter Distance with its unit.
    /// </summary>
    public class MeasurementDistanceWrapper : SettingsGroupWrapper
    {
        public MeasurementDistanceWrapper(XmlElement element) : base(element)
        {
        }

        /// <summary>
        /// The distance with its unit, e.g. "3m".
        /// </summary>
        public string DistanceString
        {
            get { return GetValueString("Distance"); }
        }
    }
}
