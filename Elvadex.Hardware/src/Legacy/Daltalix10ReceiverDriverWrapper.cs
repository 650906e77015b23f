/*
 * Exposes a Daltalix device driver as a ReceiverLFDriver that reports levels in dBm. Init
 * configures the device with a list-frequency command built from the segments. Start resets the
 * receiver and starts the event dispatcher and the measurement. It sets the SRQ timeout, waits for
 * events and data, and returns the receiver's collected items.
 */
using System.Collections.Generic;

using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Common.Data;

namespace Elvadex.Hardware.Legacy
{
    public class Daltalix10ReceiverDriverWrapper : ReceiverLFDriver
    {
        private readonly Daltalix10DataReceiver receiver;

        public Daltalix10ReceiverDriverWrapper(Daltalix.Hardware.Common.DeviceDriver driver)
            : base(driver)
        {
            receiver = new Daltalix10DataReceiver(LogUnit.dBm);
            driver.MeasurementDataReceived += receiver.ReceiverEventHandler;
        }

        public override void Init(List<FrequencySegment> segments)
        {
            var wrapper = Daltalix10CommandFactory.CreateListFrequencyCommand(segments, WrappedDaltalix10Description, DeviceType);
            WrappedDaltalix10Driver.InitDevice(wrapper);
        }

        public override FrequencyLogMagnitudeItem[] Start(List<FrequencySegment> segments)
        {
            receiver.Reset();

            var wrapper = Daltalix10CommandFactory.CreateListFrequencyCommand(segments, WrappedDaltalix10Description, DeviceType);
            WrappedDaltalix10Driver.StartEventDispatcherExported();
            WrappedDaltalix10Driver.StartMeasurementExported(wrapper);
            SetSRQTimeout(10);
            WrappedDaltalix10Driver.WaitUntilEventsAreHandledExported();
            receiver.WaitForData();
            return receiver.Data;
        }
    }
}
