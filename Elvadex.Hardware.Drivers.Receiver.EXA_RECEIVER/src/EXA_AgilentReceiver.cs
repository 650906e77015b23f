/*
 * Reuses the EXA_RECEIVER driver, changing only the manufacturer to Agilent Technologies and
 * overriding DeviceType to report ReceiverLFDriver.
 */
using System;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;

namespace Elvadex.Hardware.Drivers.Receiver.EXA_RECEIVER
{
    public class EXA_AgilentReceiver : EXA_RECEIVER
    {
        public EXA_AgilentReceiver()
        {
            manufacturer = "Agilent Technologies";
        }


        public override Type DeviceType
        {
            get { return typeof(ReceiverLFDriver); }
        }
    }
}
