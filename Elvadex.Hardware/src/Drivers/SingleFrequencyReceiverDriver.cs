/*
 * Abstract contract for single-frequency receivers. Subclasses supply Init, SetFrequency and
 * Start, which returns one log-magnitude reading; PreStart is an empty hook a subclass may
 * override.
 */
using Daltalix.Hardware.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers
{
    public abstract class SingleFrequencyReceiverDriver : DeviceDriver
    {
        #region Constructors

        protected SingleFrequencyReceiverDriver() : base() { }

        protected SingleFrequencyReceiverDriver(Daltalix.Hardware.Common.DeviceDriver driver) : base(driver) { }


        #endregion Constructors

        #region Abstract

        public abstract void Init();

        public abstract LogMagnitude Start();

        public abstract void SetFrequency(FrequencyMagnitude magnitude);

        public virtual void PreStart()
        { }
        #endregion Abstract
    }
}
