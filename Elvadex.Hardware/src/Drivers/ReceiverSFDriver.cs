/*
 * Serializable abstract base for single-frequency receivers reported under a fixed display name.
 * SetRbw takes a device parameter for the resolution bandwidth and does nothing unless a subclass
 * overrides it.
 */
using System;
using Daltalix.Hardware.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers
{

    [Serializable]
    public abstract class ReceiverSFDriver : SingleFrequencyReceiverDriver
    {
        public const string Displayname = "Receiver SF";

        #region Constructors

        protected ReceiverSFDriver() : base() { }

        protected ReceiverSFDriver(Daltalix.Hardware.Common.DeviceDriver driver) : base(driver) { }

        #endregion Constructors

        #region Properties

        public override string DeviceTypeName 
        {
            get { return Displayname; }
        }

        #endregion Properties

        public virtual void SetRbw(IDeviceParameter magnitude)
        {

        }
  }
}
