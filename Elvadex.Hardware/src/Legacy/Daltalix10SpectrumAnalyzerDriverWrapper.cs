/*
 * Adapts a legacy spectrum analyzer driver to single-frequency measurement: frequency and
 * parameter values are stored by setter calls, and Start turns them into one command for the
 * wrapped driver. Results arrive through the driver's MeasurementDataReceived event into a
 * Daltalix10DataReceiver, which Start resets before measuring and then waits on. SetFrequency must
 * be called before Start, which otherwise throws.
 */
using System;
using Daltalix.Measurement.Settings;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System.Collections.Generic;
using Daltalix.Hardware.Common;

namespace Elvadex.Hardware.Legacy
{
    public class Daltalix10SpectrumAnalyzerDriverWrapper : SpectrumAnalyzerSFDriver, IDaltalix10SingleFrequencyDriverWrapper
    {
        private readonly Daltalix10DataReceiver m_receiver;
        private FrequencyMagnitude m_Frequency;
        /// <summary>
        /// Holds parameter values given to SetParameterValues; Start sends only the modified ones
        /// and strips the unmodified ones from the command.
        /// </summary>
        private ParameterDictionary m_storedParameters;

        public Daltalix10SpectrumAnalyzerDriverWrapper(Daltalix.Hardware.Common.DeviceDriver driver)
            : base(driver)
        {
            m_receiver = new Daltalix10DataReceiver(LogUnit.dBm);
            driver.MeasurementDataReceived += m_receiver.ReceiverEventHandler;
            m_storedParameters = new ParameterDictionary();
        }

        public override void Init()
        {
            // m_Frequency is still null here unless SetFrequency ran before Init.
            DeviceDescriptionWrapper spectrumAnalyzerCommand = Daltalix10CommandFactory.CreateSingleFrequencyCommand(DeviceParameters.Parameters.Values, m_Frequency, WrappedDaltalix10Description);
            WrappedDaltalix10Driver.InitDevice(spectrumAnalyzerCommand);
        }

        public virtual void SetParameterValues(ICollection<IDeviceParameter> parameters)
        {
            m_storedParameters.PutParameters(parameters);
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            m_Frequency = magnitude;
        }

        public override void SetToZeroSpan()
        {
            throw new NotImplementedException("SetToZeroSpan method is not implemented.");
        }

        public override LogMagnitude Start()
        {
            DeviceDescriptionWrapper spectrumAnalyzerCommand;
            m_receiver.Reset();
            if (m_Frequency == null)
            {
                throw new InvalidOperationException("Frequency value not set");
            }
            spectrumAnalyzerCommand = Daltalix10CommandFactory.CreateSingleFrequencyCommand(m_storedParameters.Modified, m_Frequency, WrappedDaltalix10Description);
            Log.Info("Frequency: " + m_Frequency);
            // Unchanged parameters are removed so that only changed values reach the device.
            Daltalix10CommandFactory.RemoveParameters(spectrumAnalyzerCommand, m_storedParameters.NotModified);
            WrappedDaltalix10Driver.StartEventDispatcherExported();
            try
            {
                WrappedDaltalix10Driver.StartMeasurementExported(spectrumAnalyzerCommand);
            }
            catch (Exception ex)
            {
                // After a failed start the stored parameters are cleared, so later calls begin
                // from an empty set.
                m_storedParameters = new ParameterDictionary();
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                // Runs whether or not the start succeeded.
                SetSRQTimeout(10);
            }
            WrappedDaltalix10Driver.WaitUntilEventsAreHandledExported();
            m_receiver.WaitForData();
            if (m_receiver.Data == null)
            {
                return null;
            }
            if (m_receiver.Data.Length == 0)
            {
                return null;
            }
            // Only the first data item is used; its amplitude is in dBm, the unit given to the
            // receiver in the constructor.
            return ((FrequencyDataItemAdapter<LogMagnitude>)m_receiver.Data[0]).Amplitude;
        }
    }
}
