/*
 * Controls the listed Rohde&Schwarz signal generator models by sending text commands through
 * WriteSafe and QueryCommand. The constructor declares the selectable models, the interface, the
 * address and the device parameters with their limits. PreInit1 narrows the frequency range to the
 * selected model. Init resets the instrument and selects the reference source, and the remaining
 * overrides turn parameter values into RF and LEVEL commands.
 */
#region USING

using System;

using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;

#endregion

namespace Elvadex.Hardware.Drivers.SignalGenerator.SMG
{
    public class SMG_Series : SignalGeneratorDriver
    {

        public SMG_Series()
        {
            manufacturer = "Rohde&Schwarz";
            models = new StringParameter(new string[] { "SMG", "SMH", "SMHU", "SMX", "SMY" });
            _interface = DeviceDriver.CreateInterfaceParameter(true, true, false);
            _address = new StringParameter(28.ToString(), new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
            version = 1.0F;

            // These 10 kHz to 2 GHz bounds stay in effect only until PreInit1 replaces them for a
            // recognized model.
            _deviceParameters.Add(new FrequencyRange(null, null, "10kHz", "2GHz") { IsReadonly = true });
            _deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", "-30dBm", "-30dBm", "13dBm", new string[] { "13dBm", "0dBm", "-10dBm", SpecialValuesEnum.Param.ToString() }));
            _deviceParameters.Add(new TimeParameter("Delay", "0s", "0s", "100s", new string[] { SpecialValuesEnum.Param.ToString() }));
            _deviceParameters.Add(new StringParameter("ReferenceOscillator", "Internal", new string[] { "Internal", "External" }));
        }

        protected override void PreInit1()
        {
            DeviceDetector.ParseOPTString(QueryCommand("*OPT?"));

            FrequencyRange freqRange = DeviceParameters.Get<FrequencyRange>("FrequencyRange");
            string mod = ((DeviceParameter<StringValue>)Models).ValueAsString;

            #region FREQUENCY RANGE

            if (mod.StartsWith("SMG"))
            {
                (freqRange).Min = new FrequencyMagnitude("10kHz");
                (freqRange).Max = new FrequencyMagnitude("1GHz");
            }
            // These checks run in sequence and are not exclusive. An SMHU name also starts with
            // SMH, so it first gets 100 GHz here, and the SMHU block below then overwrites that
            // with 4.32 GHz.
            if (mod.StartsWith("SMH"))
            {
                freqRange.Min = new FrequencyMagnitude("10kHz");
                freqRange.Max = new FrequencyMagnitude("100GHz");
            }
            if (mod.StartsWith("SMHU"))
            {
                freqRange.Min = new FrequencyMagnitude("10kHz");
                freqRange.Max = new FrequencyMagnitude("4.32GHz");
            }
            if (mod.StartsWith("SMX"))
            {
                freqRange.Min = new FrequencyMagnitude("100kHz");
                freqRange.Max = new FrequencyMagnitude("1GHz");
            }
            if (mod.StartsWith("SMY"))
            {
                freqRange.Min = new FrequencyMagnitude("9kHz");
                freqRange.Max = new FrequencyMagnitude("1.04GHz");
            }
            #endregion
        }

        public override void Init()
        {
            // Resets and clears the instrument before the reference oscillator is configured.
            WriteSafe("*RST;*CLS;");

            string reference = DeviceParameters.GetParameterValueString("ReferenceOscillator");

            // Any value other than Internal or External sends no reference command.
            if (reference == "Internal")
            {
                WriteSafe("ROSC:SOUR:AUTO OFF");
            }
            else if (reference == "External")
            {
                WriteSafe("ROSC:SOUR:AUTO ON");
            }
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            if (magnitude != null)
            {
                // Always sent in MHz, so 2 GHz goes out as 2000 before the MHz suffix. A null
                // frequency sends nothing.
                WriteSafe("RF " + DoubleToString(magnitude.GetValue(FrequencyUnit.MHz)) + "MHz");
            }
        }

        public override void SetPowerLevel(IDeviceParameter power)
        {
            if (power != null)
            {
                // Any other parameter type throws InvalidCastException here. The level is
                // converted to dBm, so -30 dBm becomes LEVEL -30dBm.
                LogMagnitudeParameter magnitude = (LogMagnitudeParameter)power;
                WriteSafe("LEVEL " + DoubleToString(magnitude.Magnitude.GetValue(LogUnit.dBm)) + "dBm");
            }
        }

        public override void Start()
        {
            // Start and Stop only toggle the output. Frequency and level come from the separate
            // setters.
            WriteSafe("LEVEL ON");
        }

        public override void Stop()
        {
            WriteSafe("LEVEL OFF");
        }
    }
}
