/*
 * Configures and controls a Rohde&Schwarz SMR-series signal generator by sending text commands
 * through the base driver's WriteSafe and QueryCommand. The constructor declares the selectable
 * models, the interface, the address and the default device parameters. PreInit1 narrows the
 * frequency range using the selected model and the options the instrument reports. Init resets the
 * instrument and applies the reference oscillator choice. SetFrequency and SetPowerLevel turn
 * parameter values into commands, and Start and Stop switch the output state.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;
using System.Collections.Generic;
using System.IO;

namespace Elvadex.Hardware.Drivers.SignalGenerator.SMR
{
    public class SMR_Series : SignalGeneratorDriver
    {
        #region ContructorAndInit
        public SMR_Series()
        {
            manufacturer = "Rohde&Schwarz";
            models = new StringParameter(new string[] { "SMR20", "SMR27", "SMR30", "SMR40" });
            _interface = DeviceDriver.CreateInterfaceParameter(true, true, false);
            _address = new StringParameter("28", new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
            version = 1.0f;

            // Placeholder span covering every model; PreInit1 overwrites Min and Max on the same
            // object.
            _deviceParameters.Add(new FrequencyRange(min: "10MHz", max: "40GHz") { IsReadonly = true });
            
            _deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", "-30dBm", "-30dBm", "13dBm",
                    new string[] { "10dBm", "0dBm", "-10dBm", "-30dBm", SpecialValuesEnum.Param.ToString() }));

            _deviceParameters.Add(new StringParameter("ReferenceOscillator", "Internal", new string[] { "Internal", "External" }));

            _deviceParameters.Add(new TimeParameter("Delay", "0s", min: "0s", max: "100s", predefinedValues: new string[] { SpecialValuesEnum.Param.ToString() }));
        }
        #endregion ContructorAndInit

        protected override void PreInit1()
        {
            // The minimum frequency is 1GHz unless the reported options include SMR-B11 or B11,
            // which lowers it to 10MHz.
            List<string> options = DeviceDetector.ParseOPTString(QueryCommand("*OPT?"));
            FrequencyRange fr = DeviceParameters.Get<FrequencyRange>("FrequencyRange");
            string model = Models.ValueAsString;
            string minFreq = "1GHz";
            if (options.Contains("SMR-B11") || options.Contains("B11"))
            {
                minFreq = "10MHz";
            }
            // The maximum comes from the model, e.g. SMR27 without B11 gives 1GHz to 27GHz; a
            // model outside these four leaves the constructor's range unchanged.
            switch (model)
            {
                case "SMR20":
                    fr.Min = new FrequencyMagnitude(minFreq);
                    fr.Max = new FrequencyMagnitude("20GHz");
                    break;
                case "SMR27":
                    fr.Min = new FrequencyMagnitude(minFreq);
                    fr.Max = new FrequencyMagnitude("27GHz");
                    break;
                case "SMR30":
                    fr.Min = new FrequencyMagnitude(minFreq);
                    fr.Max = new FrequencyMagnitude("30GHz");
                    break;
                case "SMR40":
                    fr.Min = new FrequencyMagnitude(minFreq);
                    fr.Max = new FrequencyMagnitude("40GHz");
                    break;
            }
        }

        #region PublicMethods

        public override void Init()
        {
            EnableSRQ();
            // The reset runs before the oscillator command so that it does not undo that setting;
            // a value other than Internal or External sends no oscillator command.
            WriteSafe("*RST;*CLS;");
            string osciallatorSource = DeviceParameters.GetParameterValueString("ReferenceOscillator");
            if (osciallatorSource == "Internal")
            {
                WriteSafe("ROSC:SOUR INT;");
            }
            else if (osciallatorSource == "External")
            {
                WriteSafe("ROSC:SOUR EXT;");
            }
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            if (magnitude != null)
            {
                // The value is always sent in MHz, so 2.5GHz goes out as 2500 formatted by
                // DoubleToString followed by MHz; a null magnitude sends nothing.
                WriteSafe("FREQUENCY " + DeviceDriver.DoubleToString(magnitude.GetValue(FrequencyUnit.MHz)) + "MHz");
            }
        }

        public override void SetPowerLevel(IDeviceParameter power)
        {
            if (power != null)
            {
                // The cast throws InvalidCastException for any parameter that is not a
                // LogMagnitudeParameter.
                LogMagnitudeParameter logPower = (LogMagnitudeParameter)power;
                WriteSafe("POWER " + DeviceDriver.DoubleToString(logPower.Magnitude.GetValue(LogUnit.dBm)) + "dBm");
            }
        }

        public override void Start()
        {
            try
            {
                WriteSafe("OUTP:STAT ON");
            }
            catch (IOException ex)
            {
                // An IOException whose message contains -330 is swallowed; any other is rethrown
                // to the caller.
                if (!ex.Message.Contains("-330"))
                {
                    throw ex;
                }
            }
        }

        public override void Stop()
        {
            try
            {
                WriteSafe("OUTP:STAT OFF");
            }
            catch (IOException ex)
            {
                // Uses the same -330 rule as Start.
                if (!ex.Message.Contains("-330"))
                {
                    throw ex;
                }
            }
        }
        #endregion PublicMethods
    }
}
