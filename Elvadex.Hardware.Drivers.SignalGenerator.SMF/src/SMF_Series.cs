/*
 * Driver for a signal generator model that declares its default parameters in the constructor,
 * adjusts frequency and power limits from the instrument's installed-option reply in PreInit1, and
 * resets the device and selects the reference oscillator source in Init. The setters convert
 * values to MHz or dBm before writing text commands through WriteSafe, and Start and Stop switch
 * the RF output. The _deviceParameters collection is shared state: PreInit1 and Init look entries
 * up by name, so those names must match the ones added here.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;
using System.Collections.Generic;

namespace Elvadex.Hardware.Drivers.SignalGenerator.SMF
{
    public class SMF_Series : SignalGeneratorDriver
    {

        public SMF_Series()
        {
            base.manufacturer = "Rohde&Schwarz";

            models = new StringParameter(new string[] { "SMF100A" });
            _interface = CreateInterfaceParameter(true, true, false);
            _address = new StringParameter("28", new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });

            base.version = NOT_TESTED_VERSION1;

            //FrequencyRange
            _deviceParameters.Add(new FrequencyRange(min: "1GHz", max: "22GHz") { IsReadonly = true });

            //Power
            _deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", "-10dBm", "-20dBm", "30dBm", new string[] { "10dBm", "0dBm", "-10dBm", "-20dBm", SpecialValuesEnum.Param.ToString() }));
            //ReferenceOscillator
            _deviceParameters.Add(new StringParameter("ReferenceOscillator", "Internal", new string[] { "Internal", "External" }));
            _deviceParameters.Add(new TimeParameter("Delay", "0s", "0s", "100s", new string[] { SpecialValuesEnum.Param.ToString() }));
        }

        protected override void PreInit1()
        {
            // Each option is tested both with and without the "SMF-" prefix, so either reply form
            // enables it.
            List<string> optList = DeviceDetector.ParseOPTString(QueryCommand("*OPT?"));
            FrequencyRange fr = _deviceParameters.Get<FrequencyRange>("FrequencyRange");
            LogMagnitudeParameter power = _deviceParameters.Get<LogMagnitudeParameter>("PowerLevel");

            // These defaults match the constructor, so an instrument reporting no matching options
            // is reset to 1GHz–22GHz and -20dBm.
            string MinimumFrequency = "1GHz";
            if (optList.Contains("SMF-B2") || optList.Contains("B2"))
            {
                MinimumFrequency = "100kHz";
            }

            string MaximumFrequency = "22GHz";
            if (optList.Contains("SMF-B144") || optList.Contains("B144"))
            {
                MaximumFrequency = "43.5GHz";
            }

            string PowerMin = "-20dBm";
            // Either B26 or B27 lowers the minimum to -130dBm; the 30dBm maximum does not change.
            if (optList.Contains("SMF-B26") || optList.Contains("B26") || optList.Contains("SMF-B27") || optList.Contains("B27"))
            {
                PowerMin = "-130dBm";
            }


            // The limits are applied only for SMF100A; for any other model the computed strings
            // are discarded.
            if (this.Models.ValueAsString == "SMF100A")
            {
                fr.Min = new FrequencyMagnitude(MinimumFrequency);
                fr.Max = new FrequencyMagnitude(MaximumFrequency);

                power.Min = new LogMagnitude(PowerMin);
                power.Max = new LogMagnitude("30dBm");

            }
        }

        public override void Init()
        {
            WriteSafe("*RST");
            WriteSafe("*CLS");
            
            string paramValue = _deviceParameters.GetParameterValueString("ReferenceOscillator");
            // Any value other than these two sends no command, so the oscillator setting stays as
            // *RST left it.
            if (paramValue == "Internal")
                WriteSafe("ROSC:SOUR:AUTO OFF");
            if (paramValue == "External")
                WriteSafe("ROSC:SOUR:AUTO ON");
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            // A null magnitude is ignored. For example, 2.5 GHz is sent as 2500 followed by "MHz".
            if (magnitude != null)
                WriteSafe("FREQUENCY " + DoubleToString(magnitude.GetValue(FrequencyUnit.MHz)) + "MHz");
        }

        public override void SetPowerLevel(IDeviceParameter power)
        {
            if (power != null)
            {
                // Passing any other parameter type throws an InvalidCastException here.
                LogMagnitudeParameter p = (LogMagnitudeParameter)power;
                WriteSafe("POWER " + DoubleToString(p.Magnitude.GetValue(LogUnit.dBm)) + "dBm");
            }
        }

        public override void Start()
        {
            WriteSafe(":OUTP:STAT ON");
        }

        public override void Stop()
        {
            WriteSafe(":OUTP:STAT OFF");
        }
    }
}
