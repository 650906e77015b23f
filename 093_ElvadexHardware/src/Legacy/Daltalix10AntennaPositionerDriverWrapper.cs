using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;

namespace Elvadex.Hardware.Legacy
{
    public class Daltalix10AntennaPositionerDriverWrapper : Drivers.AntennaPositionerDriverFixPositions
    {
        public Daltalix10AntennaPositionerDriverWrapper(DeviceDriver driver)
            : base(driver)
        {
        }

        /// <summary>
        /// Stopping is delegated to an interrupt on the wrapped legacy driver.
        /// </summary>
        protected override void Stop0()
        {
            ((DeviceDriver)WrappedDaltalix10Driver).Interrupt();
        }

        public override int GetLastPositionMotor()
        {
            // The last position comes from the wrapped driver cast to PositionerDriver.
            return ((PositionerDriver)WrappedDaltalix10Driver).GetLastPositionExported();
        }
    }
}
