namespace Daltalix.Hardware.Common
{
    /// <summary>
    /// Base of the antenna positioner drivers, which move to numbered positions (command parameter
    /// PositionID).
    /// </summary>
    public abstract class PositionerDriver : DeviceDriver
    {
        protected abstract int GetLastPosition();

        public int GetLastPositionExported()
        {
            return GetLastPosition();
        }
    }
}
