/*
 * Presents an Agilent function generator as a signal generator by sending SCPI text commands. The
 * constructor registers the frequency range, power and delay parameters, and PreInit1 then narrows
 * the frequency limits to the chosen model. Init resets the instrument to a sine output at minimum
 * amplitude with dBm units. SetFrequency and SetPowerLevel each send their setting and then
 * rewrite the front-panel text from two shared cached strings, so each call keeps the other's last
 * value shown. Start and Stop switch the output except on the 33120A, and Stop also clears the
 * display text.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;
using System;
using System.Globalization;

namespace Elvadex.Hardware.Drivers.SignalGenerator.Agilent_33xx
{
    /// <summary>
    /// Agilent 33120 A/33220A/33250A signal generators.
    /// </summary>
    [Serializable]
    public class Agilent33xx : SignalGeneratorDriver
    {
        // Cached values for the instrument display text
        private String actual_power = "-36.00 dBm";
        /// <summary>
        /// Together with actual_power, this holds the display text; both are used whenever either
        /// setter rewrites the panel.
        /// </summary>
        private String actual_frequency = "1.000 kHz";
        
        public Agilent33xx()
        {
            manufacturer = "Agilent Technologies";
            models = new StringParameter(new[] { "33120A", "33220A", "33250A" });
            _interface = DeviceDriver.CreateInterfaceParameter(true, true, false);
            _address = new StringParameter("29", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "192.168.10.10" });
            version = 1.3f;

            // ==========================================
            // MAPPED PARAMETERS
            // ==========================================

            _deviceParameters.Add(new FrequencyRange(null, null, "1Hz", "20MHz") { IsReadonly = true });
            _deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", "-30dBm", "-36dBm", "23dBm",
                "23dBm", "20dBm", "0dBm", "-10dBm", "-20dBm", "-30dBm", SpecialValuesEnum.Param.ToString()));
            _deviceParameters.Add(new TimeParameter("Delay", "0s", "0s", "100s", SpecialValuesEnum.Param.ToString()));        
        }

        protected override void ConfigureConnection(DeviceConnection conn)
        {
            // Service requests arrive as events; Init turns SRQ on only after the reset and clear.
            conn.SrqMode = DeviceConnection.SRQMode.Event;
        }

        protected override void PreInit1()
        {
            // Overwrites the limits of the read-only range added in the constructor; a model not
            // matched below keeps the 1Hz to 20MHz set there.
            FrequencyRange frequencyRange = DeviceParameters.Get<FrequencyRange>("FrequencyRange");
            switch (Models.ValueAsString)
            {
                case "33120A":
                    frequencyRange.Min = new FrequencyMagnitude("1Hz");
                    frequencyRange.Max = new FrequencyMagnitude("15MHz");
                    break;
                case "33220A":
                    frequencyRange.Min = new FrequencyMagnitude("1Hz");
                    frequencyRange.Max = new FrequencyMagnitude("20MHz");
                    break;
                case "33250A":
                    frequencyRange.Min = new FrequencyMagnitude("1Hz");
                    frequencyRange.Max = new FrequencyMagnitude("80MHz");
                    break;
            }
        }

        public override void Init()
        {
            WriteSafe("*RST;*CLS");
            // Waits for the reset and status clear to finish before the remaining setup commands
            // are sent.
            QueryCommand("*OPC?");
            EnableSRQ();
            // The output starts at the lowest amplitude until SetPowerLevel sends a level.
            WriteSafe("SOURCE:VOLTAGE MIN");
            // Later VOLTAGE values are read as dBm, which matches the unit SetPowerLevel sends.
            WriteSafe("VOLT:UNIT DBM");
            WriteSafe("SYSTEM:BEEPER");
            WriteSafe("FUNC SIN");
            WriteSafe("DISP:TEXT 'ElvaDex'");
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            if (magnitude is not null)
            {
                // The value is always sent in MHz with an explicit suffix; for example, 1.5 kHz
                // goes out as 0.0015 followed by MHz.
                WriteSafe("SOURCE:FREQUENCY " + DeviceDriver.DoubleToString(magnitude.GetValue(FrequencyUnit.MHz)) + "MHz");
                actual_frequency = magnitude.ValueAsString;
                String displayString = "'" + actual_frequency + " - " + actual_power + "'";
                WriteSafe("DISP:TEXT " + displayString);
            }
        }

        public override void SetPowerLevel(IDeviceParameter power)
        {
            if (power is not null)
            {
                // Any parameter type other than LogMagnitudeParameter makes this cast throw.
                LogMagnitudeParameter mag_power = (LogMagnitudeParameter)power;
                WriteSafe("VOLTAGE " + DeviceDriver.DoubleToString(mag_power.Magnitude.GetValue(LogUnit.dBm)) + "dBm");
               
                #region Refresh LCD 
                decimal dbm_value = mag_power.Magnitude.GetValue(LogUnit.dBm).Value;
                // F2 with the invariant culture gives two decimals and a dot separator on every
                // locale; for example, -10 becomes "-10.00 dBm".
                actual_power = dbm_value.ToString("F2", CultureInfo.InvariantCulture) + " dBm";
                // With no frequency set yet, this shows '1.000 kHz - -10.00 dBm'.
                String displayString = "'" + actual_frequency + " - " + actual_power + "'";
                WriteSafe("DISP:TEXT " + displayString);
                #endregion
            }
        }

        public override void Start()
        {
            // On the 33120A no output command is sent, so Start does nothing.
            if(!Models.ValueAsString.Equals("33120A"))WriteSafe("OUTPut ON");
        }

        public override void Stop()
        {
            if (!Models.ValueAsString.Equals("33120A")) WriteSafe("OUTPut OFF");
            // The display is cleared for every model, including the 33120A.
            WriteSafe("DISP:TEXT:CLE");
        }
    }
}
