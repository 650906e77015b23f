/*
 * Abstract base for broadband receiver drivers that reports a fixed display name as the device
 * type. Subclasses must supply Init, which configures the driver from a list of device parameters,
 * and Start, which returns one log-magnitude reading.
 */
using System.Collections.Generic;
using Daltalix.Hardware.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers
{
    public abstract class BroadbandSignalReceiverDriver : PowerDriver
    {
        public const string Displayname = "Broadband Signal Receiver";

        #region Constructors

        protected BroadbandSignalReceiverDriver() :base() { }

        protected BroadbandSignalReceiverDriver(Daltalix.Hardware.Common.DeviceDriver driver) : base(driver) { }

        #endregion Constructors

        #region Properties

        public override string DeviceTypeName
        {
            get { return Displayname; }
        }

        #endregion Properties

        public abstract void Init(List<IDeviceParameter> parameters);
        public abstract LogMagnitude Start();
    }
}
