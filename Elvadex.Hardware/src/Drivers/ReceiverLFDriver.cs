/*
 * Low-frequency receiver base that only reports its display name as the device type name on top of
 * the list-frequency receiver contract.
 */
using System;
using Daltalix.Hardware.Common;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;

// ReSharper disable once CheckNamespace
namespace Elvadex.Hardware.Drivers
{
    [Serializable]
    public abstract class ReceiverLFDriver : ListFrequencyReceiverDriver
    {
        public const string Displayname = "Receiver LF";
        protected ReceiverLFDriver()
        {
        }

        protected ReceiverLFDriver(Daltalix.Hardware.Common.DeviceDriver driver)
            : base(driver)
        {
        }

        public override string DeviceTypeName
        {
            get { return Displayname; }
        }
    }
}
