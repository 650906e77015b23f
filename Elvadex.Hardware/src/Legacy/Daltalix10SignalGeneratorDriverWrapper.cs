/*
 * Wraps a device driver as a single-frequency signal generator whose output is switched through an
 * RF parameter. Init sends all device parameters with the stored frequency plus RF ON. Start sends
 * only the parameters changed through SetParameterValues, removes unmodified ones and also sets RF
 * ON. Stop sends a command that holds only RF OFF. SetFrequency must be called before Start, and
 * the power level cannot be set through this wrapper.
 */
using System;
using System.Collections.Generic;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;

namespace Elvadex.Hardware.Legacy
{
    public class Daltalix10SignalGeneratorDriverWrapper : SignalGeneratorDriver, IDaltalix10SingleFrequencyDriverWrapper
    {
        private FrequencyMagnitude _freqeuncyMagnitude;
        private ParameterDictionary _modifiedParameters;

        public Daltalix10SignalGeneratorDriverWrapper(Daltalix.Hardware.Common.DeviceDriver driver)
            : base(driver)
        {
            _modifiedParameters = new ParameterDictionary();
        }

        public virtual void SetParameterValues(ICollection<IDeviceParameter> parameters)
        {
            _modifiedParameters.PutParameters(parameters);
        }

        /// <inheritdoc />
        public override void Init()
        {
            var command = Daltalix10CommandFactory.CreateSingleFrequencyCommand(DeviceParameters.Parameters.Values, _freqeuncyMagnitude,
                WrappedDaltalix10Description);
            // Init switches the output on together with the full configuration.
            command.AddParameter(RF, "ON");
            WrappedDaltalix10Driver.InitDevice(command);
        }

        /// <inheritdoc />
        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            _freqeuncyMagnitude = magnitude;
        }

        /// <inheritdoc />
        public override void SetPowerLevel(IDeviceParameter power)
        {
            // Always throws, so power can only be changed as a parameter passed to
            // SetParameterValues.
            throw new InvalidOperationException("Set Power Level is Not supported");
        }

        /// <inheritdoc />
        public override void Stop()
        {
            // A fresh, otherwise empty command, so only the RF setting is sent and the other
            // device settings are not resent.
            var command = new DeviceDescriptionWrapper();
            command.AddParameter(RF, "OFF");
            WrappedDaltalix10Driver.StartMeasurementExported(command);
        }

        /// <inheritdoc />
        public override void Start()
        {
            if (_freqeuncyMagnitude == null)
                throw new InvalidOperationException("Frequency value not set");

            var command = Daltalix10CommandFactory.CreateSingleFrequencyCommand(_modifiedParameters.Modified,
                _freqeuncyMagnitude, WrappedDaltalix10Description);
            // Parameters recorded as not modified are removed before RF ON is added, so the output
            // switch is still sent.
            Daltalix10CommandFactory.RemoveParameters(command, _modifiedParameters.NotModified);
            command.AddParameter(RF, "ON");
            try
            {
                WrappedDaltalix10Driver.StartMeasurementExported(command);
            }
            catch (Exception e)
            {
                // A failed start discards every collected parameter change before the error is
                // rethrown with the original as inner exception.
                _modifiedParameters = new ParameterDictionary();
                throw new Exception(e.Message, e);
            }
            finally
            {
                // Runs on both success and failure of the start command.
                SetSRQTimeout(10);
            }
        }
    }
}
