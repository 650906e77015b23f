/*
 * Exposes a Daltalix device driver as an ImpedanceAnalyzerDriver that reports results in ohms.
 * Init and Start each build a list-frequency command from the segments. Init configures the device
 * with it. Start runs a full measurement and returns what the receiver collected through the
 * driver's MeasurementDataReceived event.
 */
using System.Collections.Generic;

using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Legacy
{
    public class Daltalix10ImpedanceAnalyzerDriverWrapper : ImpedanceAnalyzerDriver
    {
        private readonly Daltalix10DataReceiver receiver;

        public Daltalix10ImpedanceAnalyzerDriverWrapper(Daltalix.Hardware.Common.DeviceDriver driver)
            : base(driver)
        {
            receiver = new Daltalix10DataReceiver(LogUnit.Ohm);
            driver.MeasurementDataReceived += receiver.ReceiverEventHandler;
        }

        public override void Init(List<FrequencySegment> segments)
        {
            var wrapper = Daltalix10CommandFactory.CreateListFrequencyCommand(segments, WrappedDaltalix10Description, DeviceType);
            WrappedDaltalix10Driver.InitDevice(wrapper);
        }

        public override FrequencyLogMagnitudeItem[] Start(List<FrequencySegment> segments)
        {
            // Reset comes first, before the dispatcher and measurement are started and can deliver
            // data.
            receiver.Reset();
            var wrapper = Daltalix10CommandFactory.CreateListFrequencyCommand(segments, WrappedDaltalix10Description, DeviceType);
            WrappedDaltalix10Driver.StartEventDispatcherExported();
            WrappedDaltalix10Driver.StartMeasurementExported(wrapper);
            // The SRQ timeout is set only after the measurement has started, and before the two
            // waits.
            SetSRQTimeout(10);
            WrappedDaltalix10Driver.WaitUntilEventsAreHandledExported();
            receiver.WaitForData();
            return receiver.Data;
        }
    }
}
