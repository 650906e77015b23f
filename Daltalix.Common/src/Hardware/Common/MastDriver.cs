namespace Daltalix.Hardware.Common
{
    /// <summary>
    /// Base of the antenna mast drivers. Heights are in cm.
    /// </summary>
    public abstract class MastDriver : DeviceDriver
    {
        /// <summary>
        /// Moves the mast to the height; with noWait it returns without waiting for the mast to
        /// stop.
        /// </summary>
        protected void MoveMast(int cm, bool noWait = false)
        {
            moveToHeight(cm, noWait);
        }

        protected abstract void moveToHeight(int targetHeight, bool nowaitforstop = false);

        protected abstract bool isMastMoving();

        protected abstract int ReadMastHeight();

        public bool IsMastMovingExported()
        {
            return isMastMoving();
        }

        public int ReadMastHeightExported()
        {
            return ReadMastHeight();
        }
    }
}
