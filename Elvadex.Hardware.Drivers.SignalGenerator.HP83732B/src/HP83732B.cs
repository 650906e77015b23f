/*
 * Drives a signal generator by sending text commands through WriteSafe. The constructor declares
 * the model, connection defaults and the adjustable frequency, power and delay parameters. Init
 * enables service requests, then resets and clears the instrument. The setters and Start/Stop turn
 * values into FREQ, POWER:LEVEL and OUTP:STAT commands.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.SignalGenerator.HP83732B
{
    public class HP83732B : SignalGeneratorDriver
    {
        public HP83732B()
        {
            manufacturer = "Hewlett Packard ";
            models = new StringParameter(new[] { "83732B" });
            _interface = DeviceDriver.CreateInterfaceParameter(true, true, false);
            _address = new StringParameter("28", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
            version = NOT_TESTED_VERSION1;
            _deviceParameters.Add(new FrequencyRange(null, null, "10MHz", "20GHz") { IsReadonly = true });
            _deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", "0dBm", "-20dBm", "10dBm", "10dBm", "0dBm", "-10dBm",
                                                            SpecialValuesEnum.Param.ToString()));
            _deviceParameters.Add(new TimeParameter("Delay", "0s", "0s", "100s", SpecialValuesEnum.Param.ToString()));
        }

        protected override void PreInit1()
        {
        }

        public override void Init()
        {
            EnableSRQ();
            // Reset runs first, and *CLS then empties the status and error queues.
            WriteSafe("*RST");
            WriteSafe("*CLS");
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            // A null magnitude leaves the frequency unchanged. The value is always sent in MHz, so
            // 2.5 GHz is converted to 2500 before formatting.
            if (magnitude != null)
                WriteSafe("FREQ " + DoubleToString(magnitude.GetValue(FrequencyUnit.MHz)) + "MHz");
        }

        public override void SetPowerLevel(IDeviceParameter power)
        {
            if (power != null)
            {
                // The cast throws if the caller passes any other parameter type.
                LogMagnitudeParameter amp = (LogMagnitudeParameter)power;
                WriteSafe("POWER:LEVEL " + DoubleToString(amp.Magnitude.GetValue(LogUnit.dBm)) + "dBm");
            }
        }

        public override void Start()
        {
            WriteSafe("OUTP:STAT ON");
        }

        public override void Stop()
        {
            WriteSafe("OUTP:STAT OFF");
        }
    }
}
