using Elvadex.Hardware.Drivers;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Holds an index and a device driver info
    /// </summary>
    public class DeviceDriverInfoHolder
    {
        /// <summary>
        /// Constructor of this object
        /// </summary>
        /// <param name="deviceDriverInfo">the device driver info</param>
        /// <param name="index">the index</param>
        public DeviceDriverInfoHolder(DeviceDriverInfo deviceDriverInfo, int index)
        {
            DeviceDriverInfo = deviceDriverInfo;
            // Set once and never changed, so the picked entry keeps mapping back to its list
            // position.
            this.Index = index;
        }

        /// <summary>
        /// Gets the device driver
        /// </summary>
        public DeviceDriverInfo DeviceDriverInfo { get; }

        /// <summary>
        /// Gets the index
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// The string
        /// </summary>
        /// <returns>the string</returns>
        public override string ToString()
        {
            // The list shows this text, so each entry appears under the driver's own name; throws
            // NullReferenceException if the holder was built with a null driver info, since the
            // constructor does not check it.
            return DeviceDriverInfo.ToString();
        }
    }

}
