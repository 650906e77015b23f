/*
 * Drives Keysight MXG/EXG signal generators with SCPI commands. The constructor declares the
 * supported models, the interface, the address choices and the device parameters with default
 * ranges. PreInit1 queries the instrument's actual frequency and power limits and writes them into
 * those parameters. Init resets the instrument and selects the reference oscillator from its
 * parameter value, while the setters and Start/Stop each send one command through WriteSafe.
 */
using System;
using System.Text;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;

namespace Elvadex.Hardware.Drivers.SignalGenerator.Agilent_N5183A
{
    public class Keysight_MXG_EXG : SignalGeneratorDriver
    {
        public Keysight_MXG_EXG()
        {
            manufacturer = "Keysight Technologies";

            models = new StringParameter(new string[]
            {
                "N5161A",
                "N5162A",
                "N5171B",
                "N5173B",
                "N5181A",
                "N5182A",
                "N5183A",
                "N5183B"
            });

            _interface = CreateInterfaceParameter(true, true, false);

            _address = new StringParameter(
                "28",
                new[]
                {
                    "1",
                    "2",
                    "3",
                    "4",
                    "5",
                    "6",
                    "7",
                    "8",
                    "9",
                    "10"
                }
            );

            // Read-only range with a nominal 100kHz to 20GHz span, which PreInit1 replaces with
            // the limits the instrument reports.
            _deviceParameters.Add(new FrequencyRange(null, null, "100kHz", "20GHz") { IsReadonly = true});
            // Registered under the name PowerLevel, which PreInit1 looks up to overwrite its Min
            // and Max.
            _deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", "-10dBm", "-20dBm", "7dBm", "7dBm", "0dBm", "-10dBm", SpecialValuesEnum.Param.ToString()));
            _deviceParameters.Add(new ReferenceOscilator(REFERENCEOSCILLATOR));
            _deviceParameters.Add(new TimeParameter("Delay", "0s", "0s", "100s", SpecialValuesEnum.Param.ToString()));

            version = 1.1f;
        }

        protected override void PreInit1()
        {
            var frequencyParameter = DeviceParameters.Get<FrequencyRange>("FrequencyRange");
            var powerLevelParameter = DeviceParameters.Get<LogMagnitudeParameter>("PowerLevel");

            var model = Models.ValueAsString;

            var opt = QueryCommand(":DIAG:INFO:OPT?");
            DeviceDetector.ParseOPTString(opt);

            // The replies are treated as bare numbers in Hz and dBm, and units are added below
            // before the magnitudes are built.
            var strFreqMin = QueryCommand("FREQ:CENT? MIN");
            var strFreqMax = QueryCommand("FREQ:CENT? MAX");

            var strPowMin = QueryCommand("POW? MIN");
            var strPowMax = QueryCommand("POW? MAX");

            // The Hz reply is converted to kHz for Min and to GHz for Max before the matching unit
            // suffix is appended.
            frequencyParameter.Min = new FrequencyMagnitude(Elvadex.Common.Data.UnitConversions.Convert(strFreqMin, "Hz", "kHz") + "kHz");
            frequencyParameter.Max = new FrequencyMagnitude(Elvadex.Common.Data.UnitConversions.Convert(strFreqMax, "Hz", "GHz") + "GHz");

            powerLevelParameter.Min = new LogMagnitude(strPowMin + "dBm");
            powerLevelParameter.Max = new LogMagnitude(strPowMax + "dBm");
        }


        public override void Init()
        {
            EnableSRQ();

            WriteSafe("*RST;*CLS");

            WriteSafe("Output:Modulation OFF");

            // Blocks on the *OPC? reply so the reset and modulation-off commands finish before the
            // reference source is set.
            QueryCommand("*OPC?");

            var source1 = 
                DeviceParameters.GetParameterValueString("ReferenceOscillator");

            // Any value other than Internal or External sends no ROSC command, so the source stays
            // at its post-reset state.
            if (source1 == "Internal")
            {
                WriteSafe("ROSC:SOUR INT");
            }
            else if (source1 == "External")
            {
                WriteSafe("ROSC:SOUR EXT");
            }
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            // A null magnitude is ignored; otherwise the value is sent in MHz, so 2.4 GHz becomes
            // FREQ 2400MHz.
            if (magnitude != null)
            {
                WriteSafe("FREQ " + DeviceDriver.DoubleToString(magnitude.GetValue(FrequencyUnit.MHz)) + "MHz");
            }
        }

        public override void SetPowerLevel(IDeviceParameter power)
        {
            if (power != null)
            {
                // The cast throws InvalidCastException if any other IDeviceParameter type is
                // passed.
                var innerParameter = (LogMagnitudeParameter)power;
                WriteSafe("POW:AMPL " + DeviceDriver.DoubleToString(innerParameter.Magnitude.GetValue(LogUnit.dBm)) + "dBm");
            }
        }

        public override void Start()
        {
            // Turns the output on; Stop sends the matching OFF command.
            WriteSafe("OUTP:STAT ON");
        }

        public override void Stop()
        {
            WriteSafe("OUTP:STAT OFF");
        }
    }
}
