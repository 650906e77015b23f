/*
 * Two demo signal generator drivers describe their settings only as device parameters, which their
 * constructors add to the inherited _deviceParameters collection. Both declare a read-only
 * frequency range from 1 Hz to 100 GHz, a PowerLevel parameter in dBm and a reference oscillator.
 * The broadband driver's PowerLevel is read-only, while the single-frequency driver's PowerLevel
 * stays writable and it also adds a Delay setting. The single-frequency driver's control overrides
 * do no hardware work: only SetFrequency has an effect, passing non-null values to Print.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;

namespace Elvadex.Hardware.Drivers.SignalGenerator.Demo
{
    public class DemoSignalGeneratorBroadband : BroadbandSignalGeneratorDriver
    {
        public DemoSignalGeneratorBroadband()
        {
            // This value is used only as the middle magnitude of the read-only PowerLevel
            // parameter below.
            int startPowerLevel = -19;

            #region Settings

            Demo = true;

            manufacturer = DeviceDriverPool.DemoDevicesManufacturer;
            models = new StringParameter(new[] { "Demo Generator Broadband" });

            version = 1.0f;

            // Fixed frequency range
            _deviceParameters.Add(new FrequencyRange(null, null, new FrequencyMagnitude(1, FrequencyUnit.Hz),
                new FrequencyMagnitude(100, FrequencyUnit.GHz)) { IsReadonly = true });
            // PowerLevel is marked read-only here, unlike in the single-frequency driver, so it
            // stays at its constructed values.
            _deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", new LogMagnitude(0, LogUnit.dBm),
                new LogMagnitude(startPowerLevel, LogUnit.dBm), new LogMagnitude(0, LogUnit.dBm)) { PredefinedValues = new[] { "Param" }, IsReadonly = true });
            _deviceParameters.Add(new ReferenceOscilator());

            #endregion
        }
    }

    public class DemoSignalGeneratorSingleFrequency : SignalGeneratorDriver
    {
         
        public DemoSignalGeneratorSingleFrequency()
        {
            // These limits feed the PowerLevel parameter together with 0 dBm, giving a writable
            // span from -50 to 10 dBm.
            int startPowerLevel = -50;
            int maxPowerLevel = 10;

            Demo = true;

            manufacturer = DeviceDriverPool.DemoDevicesManufacturer;
            models = new StringParameter(new[] { "Demo Generator Single Frequency" });

            version = 1.0f;
          
            // Fixed frequency range
            _deviceParameters.Add(new FrequencyRange(null, null, new FrequencyMagnitude(1, FrequencyUnit.Hz),
                new FrequencyMagnitude(100, FrequencyUnit.GHz)) { IsReadonly = true });
            _deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", new LogMagnitude(0,LogUnit.dBm), 
                new LogMagnitude(startPowerLevel, LogUnit.dBm), new LogMagnitude(maxPowerLevel, LogUnit.dBm)) { PredefinedValues = new[] { "Param" } });
           
            _deviceParameters.Add(new ReferenceOscilator());
            // Delay runs from 0s to 100s and also accepts Param as a special value.
            _deviceParameters.Add(new TimeParameter("Delay", "0s", "0s", "100s", new[] { SpecialValuesEnum.Param.ToString() }));
        }

        #region SignalGenerator members
        public override void Init()
        {
            // This fixed frequency generator is always ready to use
        }

        /// <summary>
        /// A null magnitude is ignored; any other value is only passed to Print, and no frequency
        /// is stored.
        /// </summary>
        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            if (magnitude != null)
            {
                Print("Frequency", magnitude);
            }
        }

        /// <summary>
        /// The requested power is ignored, so calling this changes no driver state.
        /// </summary>
        public override void SetPowerLevel(IDeviceParameter power)
        {
            // Does nothing
        }

        public override void Start()
        {
            // Does nothing
        }

        public override void Stop()
        {
            // Does nothing
        }
        #endregion
    }
}
