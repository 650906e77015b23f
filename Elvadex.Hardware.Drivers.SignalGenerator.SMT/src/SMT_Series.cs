/*
 * Drives a signal generator over a text command interface. The constructor registers the model
 * names, interface and address choices, and default parameters, including a frequency range at its
 * widest span. PreInit1 narrows that range to the selected model. Init resets the instrument, and
 * the setters, Start and Stop each send one command through WriteSafe.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.SignalGenerator.SMT
{
    public class SMT_Series : SignalGeneratorDriver
    {
        public SMT_Series()
        {
            manufacturer = "Rohde&Schwarz";
            models = new StringParameter(new string[] { "SMT02", "SMT03", "SMT06" });

            _interface = CreateInterfaceParameter(true, true, false);
            _address = new StringParameter("28", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });

            version = 1.00f;

            // Read-only, so users cannot edit the limits. PreInit1 overwrites Min and Max for the
            // chosen model.
            _deviceParameters.Add(new FrequencyRange(null, null, "5kHz", "6GHz") { IsReadonly = true });
            _deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", "-30dBm", "-144dBm", "13dBm", new string[] { "13dBm", "0dBm", "-10dBm", SpecialValuesEnum.Param.ToString() }));
            _deviceParameters.Add(new TimeParameter("Delay", "0s", "0s", "100s", new string[] { SpecialValuesEnum.Param.ToString() }));
        }

        protected override void PreInit1()
        {
            FrequencyRange range = DeviceParameters.Get<FrequencyRange>("FrequencyRange");

            // An unmatched model keeps the constructor's 5kHz to 6GHz span. For example, SMT03
            // narrows it to 5kHz to 3GHz.
            switch (Models.ValueAsString)
            {
                case "SMT02":
                    range.Min = new FrequencyMagnitude("5kHz");
                    range.Max = new FrequencyMagnitude("1.5GHz");
                    break;
                case "SMT03":
                    range.Min = new FrequencyMagnitude("5kHz");
                    range.Max = new FrequencyMagnitude("3GHz");
                    break;
                case "SMT06":
                    range.Min = new FrequencyMagnitude("5kHz");
                    range.Max = new FrequencyMagnitude("6GHz");
                    break;
                default:
                    break;
            }
        }

        public override void Init()
        {
            EnableSRQ();

            WriteSafe("*RST;*CLS");
            // The *OPC? query returns only after the reset and clear have finished, so later
            // commands start from a known state.
            QueryCommand("*OPC?");
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            if (magnitude == null)
                return;

            // The value is sent in MHz, so 2.4GHz goes out as 2400 followed by "MHz". A null value
            // sends nothing.
            WriteSafe("FREQUENCY " + DoubleToString(magnitude.GetValue(FrequencyUnit.MHz)) + "MHz");
        }

        public override void SetPowerLevel(IDeviceParameter power)
        {
            if (power == null)
                return;

            // This cast throws InvalidCastException for any other parameter type.
            LogMagnitudeParameter magnitude = (LogMagnitudeParameter)power;
            WriteSafe("POWER " + DoubleToString(magnitude.Magnitude.GetValue(LogUnit.dBm)) + "dBm");
        }

        public override void Start()
        {
            // Switches the RF output on; Stop switches it off.
            WriteSafe("OUTP:STAT ON");
        }

        public override void Stop()
        {
            WriteSafe("OUTP:STAT OFF");
        }
    }
}
