/*
 * Exposes a Daltalix device driver as a single-frequency power meter. A frequency must be stored
 * with SetFrequency before ReadSensor. Parameter values given to SetParameterValues collect in a
 * ParameterDictionary. ReadSensor builds a command from the modified ones and removes the
 * unmodified ones. Init instead uses the base class's DeviceParameters.
 */
using Daltalix.Hardware.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Collections.Generic;

namespace Elvadex.Hardware.Legacy
{
    public class Daltalix10PowerMeterDriverWrapper : PowerMeterDriver, IDaltalix10SingleFrequencyDriverWrapper
    {
        private readonly Daltalix10DataReceiver receiver;
        private FrequencyMagnitude frequency;
        /// <summary>
        /// Replaced by a new dictionary when starting a measurement fails, so earlier values are
        /// then lost.
        /// </summary>
        private ParameterDictionary parameterDictionary;

        public Daltalix10PowerMeterDriverWrapper(Daltalix.Hardware.Common.DeviceDriver driver)
            : base(driver)
        {
            receiver = new Daltalix10DataReceiver(LogUnit.dBm);
            driver.MeasurementDataReceived += receiver.ReceiverEventHandler;
            parameterDictionary = new ParameterDictionary();
        }

        public override void Init()
        {
            var wrapper = Daltalix10CommandFactory.CreateSingleFrequencyCommand(base.DeviceParameters.Parameters.Values, frequency, WrappedDaltalix10Description);
            WrappedDaltalix10Driver.InitDevice(wrapper);
        }

        public virtual void SetParameterValues(ICollection<IDeviceParameter> parameters)
        {
            parameterDictionary.PutParameters(parameters);
        }

        public override void SetFrequency(FrequencyMagnitude frequency)
        {
            this.frequency = frequency;
        }

        public override LogMagnitude ReadSensor(int sensorNumber)
        {
            // The receiver is reset even when the frequency check below throws.
            receiver.Reset();
            if (frequency == null)
            {
                throw new InvalidOperationException("Frequency value not set");
            }
            var wrapper = Daltalix10CommandFactory.CreateSingleFrequencyCommand(parameterDictionary.Modified, frequency, WrappedDaltalix10Description);
            // Only changed parameters stay in the command; parameters reported as not modified are
            // stripped from it.
            Daltalix10CommandFactory.RemoveParameters(wrapper, parameterDictionary.NotModified);
            WrappedDaltalix10Driver.StartEventDispatcherExported();
            try
            {
                WrappedDaltalix10Driver.StartMeasurementExported(wrapper);
            }
            catch (Exception exc)
            {
                // A failed start discards the collected parameter values; they must be set again
                // before the next read.
                parameterDictionary = new ParameterDictionary();
                throw new Exception(exc.Message, exc);
            }
            finally
            {
                // Runs whether or not the start succeeded.
                SetSRQTimeout(10);
            }
            WrappedDaltalix10Driver.WaitUntilEventsAreHandledExported();
            receiver.WaitForData();
            // A null or empty result yields null rather than an exception.
            if (receiver.Data == null)
            {
                return null;
            }
            if (receiver.Data.Length == 0)
            {
                return null;
            }
            // Only the first item is used, and it must be a
            // FrequencyDataItemAdapter<LogMagnitude>, or the cast throws InvalidCastException.
            return ((FrequencyDataItemAdapter<LogMagnitude>)receiver.Data[0]).Amplitude;
        }
    }
}
