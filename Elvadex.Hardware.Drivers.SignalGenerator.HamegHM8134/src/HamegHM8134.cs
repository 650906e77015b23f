/*
 * Drives a signal generator with SCPI text commands. The constructor sets the model, address
 * choices and device parameters (a read-only frequency range, a power level and a delay). PreInit1
 * narrows the frequency bounds by model, and Init resets the instrument. The setters and
 * Start/Stop each send one command through WriteSafe.
 */
using System;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.SignalGenerator.HamegHM8134
{
    public class HamegHM8134 : SignalGeneratorDriver
    {
        public HamegHM8134()
        {
            manufacturer = "HAMEG";
            models = new StringParameter(new[] { "HM8134-3" });
            _interface = CreateInterfaceParameter(false, false, false);
            _address = new StringParameter("28", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
            version = 2f;
            _deviceParameters.Add(new FrequencyRange(null, null, "1Hz", "1.2GHz") { IsReadonly = true });
            _deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", "0dBm", "-127dBm", "13dBm",
                "13dBm", "10dBm", "0dBm", "-10dBm", "-20dBm", "-30dBm", "Param"));
            _deviceParameters.Add(new TimeParameter("Delay", "0.5s", "0s", "100s", "Param"));
        }

        protected override void PreInit1()
        {
            var frequency = DeviceParameters.Get<FrequencyRange>("FrequencyRange");
            // The bounds change only when the model string contains the HM8134-3 name.
            if (Models.ValueAsString.Contains("HM8134-3"))
            {
                frequency.Min = new FrequencyMagnitude("1Hz");
                frequency.Max = new FrequencyMagnitude("1.2GHz");
            }
        }

        public override void Init()
        {
            WriteSafe("*RST");
            // Reads the error queue after the reset; the reply is not used.
            QueryCommand(":SYST:ERR?");
            // Sets the unit to dBm, so the :POW numbers that SetPowerLevel sends, already
            // converted to dBm, are read in that unit.
            WriteSafe(":POW:UNIT DBM");
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            if (magnitude != null)
                WriteSafe($"FREQ {ToString(magnitude.GetValue(FrequencyUnit.Hz))}");
        }

        public override void SetPowerLevel(IDeviceParameter power)
        {
            if (power != null)
            {
                // Any other parameter type makes this cast throw InvalidCastException.
                var level = (LogMagnitudeParameter)power;
                WriteSafe($":POW {ToString(level.Magnitude.GetValue(LogUnit.dBm))}");
            }
        }

        private static string ToString(decimal? value)
        {
            // Invariant culture keeps '.' as the decimal mark in any locale, and "E" gives six
            // decimals: 1000 becomes "1.000000E+003".
            return string.Format(System.Globalization.CultureInfo.InvariantCulture.NumberFormat, "{0:E}", value);
        }

        public override void Start()
        {
            WriteSafe("OUTP ON");
        }

        public override void Stop()
        {
            WriteSafe("OUTP OFF");
        }
    }
}
