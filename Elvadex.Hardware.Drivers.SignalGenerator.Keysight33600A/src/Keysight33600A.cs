/*
 * Controls a sine signal generator with one or two outputs by writing text commands. The
 * constructor declares the supported models, the connection choices and the device parameters:
 * frequency range, power level, delay and reference oscillator. PreInit1 reads the selected model,
 * narrows the frequency range and sets the dualchannel flag. Init, Start and Stop use that flag to
 * couple or switch the second output, so PreInit1 has to run before them. Init resets the device
 * and then applies the power and the reference oscillator taken from the parameters.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.SignalGenerator.Keysight33600A
{
    public class Keysight33600A : SignalGeneratorDriver
    {
        /// <summary>
        /// Set to true in PreInit1 only for two-output models; it stays false if PreInit1 never
        /// runs or no model matches.
        /// </summary>
        private bool dualchannel = false;
        public Keysight33600A()
        {
            int max_dBm = -56;
            int incr_dBm = 23;
            manufacturer = "Agilent Technologies";
            models = new StringParameter(new[] { "33611A", "33612A", "33621A", "33622A" });

            _interface = CreateInterfaceParameter (true, true, false);
            _address = new StringParameter("29", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });

            version = 1.1f;

            // Read-only range whose 1 Hz to 120 MHz bounds cover every listed model; PreInit1
            // narrows them to the selected model.
            DeviceParameters.Add(new FrequencyRange((string)null, (FrequencyMagnitude)null, new FrequencyMagnitude(1m, FrequencyUnit.Hz), new FrequencyMagnitude(120m, FrequencyUnit.MHz))
            {
                IsReadonly = true
            });
            DeviceParameters.Add(new LogMagnitudeParameter("PowerLevel", new LogMagnitude(0, LogUnit.dBm),new LogMagnitude(max_dBm, LogUnit.dBm),new LogMagnitude(incr_dBm, LogUnit.dBm)) { PredefinedValues = new[] {"23dBm","16dBm", "10dBm", "0dBm", "-10dBm", "-20dBm", "-30dBm", "Param"} });
            DeviceParameters.Add(new TimeParameter("Delay", new TimeMagnitude("0s"), new TimeMagnitude("0s"), new TimeMagnitude("100s")) { PredefinedValues = new[] { "Param" } });
            DeviceParameters.Add(new ReferenceOscilator(REFERENCEOSCILLATOR));

        }

        override protected void PreInit1()
        {
            FrequencyRange f = DeviceParameters.Get<FrequencyRange>("FrequencyRange");
            //Prüfen auf welchem Typ wir sind
            string model = Models.ValueAsString;
            // Models are matched with Contains, so an unmatched model keeps the default range and
            // a single channel; "33622A", for example, gives 1Hz to 120MHz with two channels.
            if (model.Contains("33611A"))
            {
                f.Min.ValueAsString = "1Hz";
                f.Max.ValueAsString = "80MHz";
            }
            else if (model.Contains("33612A"))
            {
                f.Min.ValueAsString = "1Hz";
                f.Max.ValueAsString = "80MHz";
                dualchannel = true;
            }
            else if (model.Contains("33621A"))
            {
                f.Min.ValueAsString = "1Hz";
                f.Max.ValueAsString = "120MHz";
            }
            else if (model.Contains("33622A"))
            {
                f.Min.ValueAsString = "1Hz";
                f.Max.ValueAsString = "120MHz";
                dualchannel = true;
            }
        }

        public override void Init()
        {
            //Enable SRQ when an error is raised in the event queue
            EnableSRQ();

            //Reset the generator and clear the status
            WriteSafe("*RST;*CLS");

            //Set unit to dBm
            WriteSafe("SOURCE:VOLTAGE:UNIT DBM");

            //Set the power
            string power = DeviceParameters.GetParameterValueString("PowerLevel");
            // The parameter string is sent unchanged, so it depends on the unit command above; the
            // reset before it would otherwise wipe out that unit setting.
            WriteSafe("SOURCE:VOLTAGE " + power);

            //Set Function to sine
            WriteSafe("FUNC SIN");

            //Set the Reference oscillator
            string ExtRef = DeviceParameters.GetParameterValueString("ReferenceOscillator");

            // Any other value sends nothing, leaving the oscillator source as the reset set it.
            if (ExtRef == "Internal")
            {
                WriteSafe("ROSC:SOUR INT");
            }
            else if (ExtRef == "External")
            {
                WriteSafe("ROSC:SOUR EXT");
            }

            // Coupling makes the voltage and frequency commands, which name no channel, carry over
            // to the second output.
            if (dualchannel)
            {
                WriteSafe("VOLT:COUP ON");
                WriteSafe("FREQ:COUP ON");
            }
        }
        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            // A null magnitude sends no command and leaves the current frequency unchanged.
            if (magnitude != null)
            {
                WriteSafe("SOURCE:FREQUENCY " + magnitude.ValueInDefaultUnitsAsString);
            }
        }

        public override void SetPowerLevel(IDeviceParameter power)
        {
            if (power != null)
            {
                // This cast throws if the parameter is not a LogMagnitudeParameter; the magnitude
                // is converted to dBm and sent with the unit written out.
                var pw = (LogMagnitudeParameter)power;
                WriteSafe("SOURCE:VOLTAGE " + DoubleToString(pw.Magnitude.GetValue(LogUnit.dBm)) + "dBm");
            }
        }

        public override void Start()
        {
            WriteSafe("OUTP1 ON");
            // The second output is switched only for two-channel models, matching the coupling in
            // Init.
            if (dualchannel)
            {
                WriteSafe("OUTP2 ON");
            }
        }

        public override void Stop()
        {
            WriteSafe("OUTP1 OFF");
            if (dualchannel)
            {
                WriteSafe("OUTP2 OFF");
            }
        }
    }
}
