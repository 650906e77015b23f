/*
 * Exposes a Daltalix device driver as a NetworkAnalyzerDriver. Init and Start build a
 * list-frequency command from the frequency segments. Init configures the device with it. Start
 * runs the measurement through the driver's event dispatcher and returns the data the receiver
 * gathered from MeasurementDataReceived.
 */
using System;
using System.Collections.Generic;

using Elvadex.Hardware.Drivers;

using Elvadex.Hardware.Drivers.Parameter;

using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Legacy
{
    public class Daltalix10NetworkAnalyzerDriverWrapper : NetworkAnalyzerDriver
    {
        private readonly Daltalix10DataReceiver receiver;

        public Daltalix10NetworkAnalyzerDriverWrapper(Daltalix.Hardware.Common.DeviceDriver driver)
            : base(driver)
        {
            // The unit comes from GetMeasurementDataUnit at construction time; a later change in
            // that unit is not seen by the receiver.
            receiver = new Daltalix10DataReceiver(GetMeasurementDataUnit());
            driver.MeasurementDataReceived += receiver.ReceiverEventHandler;
        }

        public override void Init(List<FrequencySegment> segments)
        {
            var wrapper = Daltalix10CommandFactory.CreateListFrequencyCommand(segments, WrappedDaltalix10Description, DeviceType);
            WrappedDaltalix10Driver.InitDevice(wrapper);
        }

        public virtual void Test(List<FrequencySegment> segments)
        {
            // Writes the generated command to the console and sends nothing to the device.
            Console.WriteLine(Daltalix10CommandFactory.CreateListFrequencyCommand(segments, WrappedDaltalix10Description, DeviceType));
        }

        public override FrequencyLogMagnitudeItem[] Start(List<FrequencySegment> segments)
        {
            // Reset comes before the measurement starts, then the two waits run in order before
            // Data is read.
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
