/*
 * Wraps a device driver as a single-frequency receiver that returns one level reading per Start.
 * The constructor hooks a dBm data receiver to the driver's measurement event. Init sends every
 * device parameter with the stored frequency. SetFrequency must come before Start, and
 * SetParameterValues collects the changes that Start sends. Start runs the measurement, waits for
 * the driver's events to be handled and for the receiver's data, then returns the level of the
 * first point.
 */
using System;
using Daltalix.Measurement.Settings;
using System.Collections.Generic;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;

namespace Elvadex.Hardware.Legacy
{
    public class Daltalix10ReceiverSFDriverWrapper : ReceiverSFDriver, IDaltalix10SingleFrequencyDriverWrapper
    {
        private readonly Daltalix10DataReceiver _dataReceiver;
        private FrequencyMagnitude _freqeuncyMagnitude;
        private ParameterDictionary _modifiedParameters;

        public Daltalix10ReceiverSFDriverWrapper(Daltalix.Hardware.Common.DeviceDriver driver)
            : base(driver)
        {
            _dataReceiver = new Daltalix10DataReceiver(LogUnit.dBm);
            driver.MeasurementDataReceived += _dataReceiver.ReceiverEventHandler;
            _modifiedParameters = new ParameterDictionary();
        }

        /// <inheritdoc />
        public override void Init()
        {
            // Unlike Start, this sends the full parameter set and does not check whether a
            // frequency has been set.
            var initCommand = Daltalix10CommandFactory.CreateSingleFrequencyCommand(DeviceParameters.Parameters.Values,
                _freqeuncyMagnitude, WrappedDaltalix10Description);
            WrappedDaltalix10Driver.InitDevice(initCommand);
        }

        public virtual void SetParameterValues(ICollection<IDeviceParameter> parameters)
        {
            _modifiedParameters.PutParameters(parameters);
        }

        /// <inheritdoc />
        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            _freqeuncyMagnitude = magnitude;
        }

        /// <inheritdoc />
        public override LogMagnitude Start()
        {
            // Runs before the frequency check, so old data is cleared and the semaphore reset even
            // when Start then throws.
            _dataReceiver.Reset();
            if (_freqeuncyMagnitude == null)
                throw new InvalidOperationException("Frequency value not set");

            var startcommand = Daltalix10CommandFactory.CreateSingleFrequencyCommand(_modifiedParameters.Modified,
                _freqeuncyMagnitude, WrappedDaltalix10Description);

            // Parameters recorded as not modified are taken out of the built command, so only
            // changed values are sent.
            Daltalix10CommandFactory.RemoveParameters(startcommand, _modifiedParameters.NotModified);
            // The event dispatcher is started before the command is sent, and the receiver's
            // handler is already subscribed from the constructor.
            WrappedDaltalix10Driver.StartEventDispatcherExported();
            try
            {
                WrappedDaltalix10Driver.StartMeasurementExported(startcommand);
            }
            catch (Exception e)
            {
                // On failure all collected parameter changes are discarded, and the error is
                // rethrown with the same message and the original as inner exception.
                _modifiedParameters = new ParameterDictionary();
                throw new Exception(e.Message, e);
            }
            finally
            {
                // Runs whether or not starting the measurement succeeded.
                SetSRQTimeout(10);
            }
            WrappedDaltalix10Driver.WaitUntilEventsAreHandledExported();
            // Blocks until the handler has processed an event that carries XML.
            _dataReceiver.WaitForData();
            if (_dataReceiver.Data == null || _dataReceiver.Data.Length == 0)
                return null;
            // Only the first point's level is returned; the cast requires that item to be a
            // FrequencyDataItemAdapter<LogMagnitude>.
            return ((FrequencyDataItemAdapter<LogMagnitude>)_dataReceiver.Data[0]).Amplitude;
        }

    }
}
