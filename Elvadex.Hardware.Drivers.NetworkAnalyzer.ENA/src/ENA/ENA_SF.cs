/*
 * Drives a network analyzer as a single-frequency source and level meter over text commands. The
 * constructor declares supported models and default parameter limits. PreInit1 presets the
 * instrument, reads its installed options and narrows the frequency range (and, for one model,
 * bandwidth and power limits) to match. Init then sets up a zero-span, one-point, bus-triggered
 * sweep read through a marker. The setters program bandwidth, S-parameter, sweep time, power and
 * frequency on that setup. Start fires one sweep and returns the marker level, and Stop switches
 * the output off.
 */
using System;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using Elvadex.Common;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Common.IO;
using Elvadex.Hardware.Visa;

namespace Elvadex.Hardware.Drivers.NetworkAnalyzer.ENA
{
    /// <summary>
    /// Each setter below assumes Init has already fixed span 0 and one point, so the center
    /// frequency is the only frequency measured.
    /// </summary>
    public class ENA_SF : NetworkAnalyzerSFDriver
    {

        public ENA_SF()
        {
            manufacturer = "Agilent Technologies";
            models = new StringParameter(new string[] { "E5071C", "E5071B", "E5070B", "E5061B", "E5063A" });

            _interface = CreateInterfaceParameter(true, true, false);
            _address = new StringParameter("20", new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
            version = 1.3f;
            // These defaults stay in force whenever PreInit1 finds no matching model or option
            // case.
            _deviceParameters.Add(new FrequencyRange(null, null, "10MHz", "20GHz"));
            _deviceParameters.Add(new SParameter("S21", new string[] { "S21", "S12" }));
            _deviceParameters.Add(new FrequencyParameter("Rbw", "10Hz", "1Hz", "1MHz", new string[] { "10 Hz", "100 Hz", "1kHz", "10kHz", SpecialValuesEnum.Auto.ToString() }));
            _deviceParameters.Add(new TimeParameter("SweepTime", "Auto", "0s", "1000s", new string[] { "Auto", "0s", "10ms", "100ms", "1s" }));
            _deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", "0dBm", "-25dBm", "13dBm", new string[] { "12dBm", "10dBm", "8dBm", "0dBm", "-5dBm", "-10dBm", "-15dBm", "-20dBm", "-25dBm" }));
            // Marked read-only, so the maximum input level is reported but cannot be changed.
            _deviceParameters.Add(new PowerRange("Max Input", "20dBm", "20dBm", "20dBm") { IsReadonly = true });
        }


        protected override void PreInit1()
        {
            // SRQ is enabled here and again in Init, so each phase works even if run on its own.
            this.EnableSRQ();

            this.WriteSafe(":SYST:PRES"); // preset to start from the same point
            // The option reply is split into a list, and only its first entry decides the
            // frequency range below.
            var options = DeviceDetector.ParseOPTString(QueryCommand("*OPT?"));
            var clearedModel = Models.ValueAsString;
            // A model string may carry a suffix after a hyphen; for example "E5071C-285" is cut at
            // index 6 to "E5071C". The hyphen search covers only the first eight characters.
            if (clearedModel.Contains("-"))
            {
                clearedModel = clearedModel.Substring(0, clearedModel.IndexOf("-", 0, 8));
            }
            switch (clearedModel)
            {
                case "E5071C":
                    // An option code not listed here leaves the constructor's default range
                    // unchanged.
                    switch (options[0])
                    {
                        case "230":
                        case "430":
                            this.FrequencyRange.Min = new FrequencyMagnitude("9kHz");
                            this.FrequencyRange.Max = new FrequencyMagnitude("3GHz");
                            break;
                        case "240":
                        case "440":
                            this.FrequencyRange.Min = new FrequencyMagnitude("9kHz");
                            this.FrequencyRange.Max = new FrequencyMagnitude("4.5GHz");
                            break;
                        case "280":
                        case "480":
                            this.FrequencyRange.Min = new FrequencyMagnitude("9kHz");
                            this.FrequencyRange.Max = new FrequencyMagnitude("8.5GHz");
                            break;
                        case "235":
                        case "435":
                            this.FrequencyRange.Min = new FrequencyMagnitude("100kHz");
                            this.FrequencyRange.Max = new FrequencyMagnitude("3GHz");
                            break;
                        case "245":
                        case "445":
                            this.FrequencyRange.Min = new FrequencyMagnitude("100kHz");
                            this.FrequencyRange.Max = new FrequencyMagnitude("4.5GHz");
                            break;
                        case "285":
                        case "485":
                            this.FrequencyRange.Min = new FrequencyMagnitude("100kHz");
                            this.FrequencyRange.Max = new FrequencyMagnitude("8.5GHz");
                            break;
                        case "2K5":
                        case "4K5":
                            this.FrequencyRange.Min = new FrequencyMagnitude("300kHz");
                            this.FrequencyRange.Max = new FrequencyMagnitude("20GHz");
                            break;
                    }
                    break;
                case "E5071B":
                    this.FrequencyRange.Min = new FrequencyMagnitude("300kHz");
                    this.FrequencyRange.Max = new FrequencyMagnitude("8.5GHz");
                    break;
                case "E5070B":
                    this.FrequencyRange.Min = new FrequencyMagnitude("300kHz");
                    this.FrequencyRange.Max = new FrequencyMagnitude("3GHz");
                    break;
                case "E5061B":
                    switch (options[0])
                    {
                        case "235":
                            this.FrequencyRange.Min = new FrequencyMagnitude("100kHz");
                            this.FrequencyRange.Max = new FrequencyMagnitude("3GHz");
                            break;
                        case "215":
                            this.FrequencyRange.Min = new FrequencyMagnitude("100kHz");
                            this.FrequencyRange.Max = new FrequencyMagnitude("1.5GHz");
                            break;
                        case "3L3":
                            this.FrequencyRange.Min = new FrequencyMagnitude("5Hz");
                            this.FrequencyRange.Max = new FrequencyMagnitude("500MHz");
                            break;
                        case "3L4":
                            this.FrequencyRange.Min = new FrequencyMagnitude("5Hz");
                            this.FrequencyRange.Max = new FrequencyMagnitude("1.5GHz");
                            break;
                        case "3L5":
                            this.FrequencyRange.Min = new FrequencyMagnitude("5Hz");
                            this.FrequencyRange.Max = new FrequencyMagnitude("3GHz");
                            break;
                    }
                    break;
                case "E5063A":
                    this.FrequencyRange.Min = new FrequencyMagnitude("100kHz");
                    this.FrequencyRange.Max = new FrequencyMagnitude("18GHz");
                    // The limits are looked up by the names given in the constructor, so those
                    // names must stay in step with these lookups.
                    var rbw = DeviceParameters.Get<FrequencyParameter>("Rbw");
                    rbw.Min.ValueAsString = "10Hz";
                    rbw.Max.ValueAsString = "300kHz";
                    var powerLevel = DeviceParameters.Get<LogMagnitudeParameter>("PowerLevel");
                    powerLevel.Min.ValueAsString = "-20dBm";
                    powerLevel.Max.ValueAsString = "0dBm";
                    break;
            }
        }

        public override void Init()
        {
            this.EnableSRQ();

            // Power starts off; only SetPowerLevel turns it on.
            this.WriteSafe("OUTPUT:STAT OFF"); // Turn power off
            this.WriteSafe("SENSE:FREQ:SPAN 0"); // Fix Frequency
            // With span 0 and one point, each triggered sweep yields exactly one measured value at
            // the center frequency.
            this.WriteSafe("SENSE:SWEEP:POIN 1"); // 1 Datapoint
            this.WriteSafe("INIT:CONT ON"); // Always read
            // With bus triggering, a sweep runs only when Start sends the single-trigger command,
            // so readings are taken on demand.
            this.WriteSafe(":TRIG:SOUR BUS"); // Trigger from the bus

            // Start reads its result from this marker, so the marker must stay enabled.
            this.WriteSafe("CALC:MARK ON"); // Display a marker on screen

            this.WriteSafe("DISP:WIND:TRAC:Y:RLEV -30"); // Set Y-Axis scale
            this.WriteSafe("DISP:WIND1:TRAC1:Y:PDIV 20"); // Set grid divisions

            this.WriteSafe("DISP:WIND1:TRAC1:Y:RPOS 8"); // Set reference Line at the top

            this.WriteSafe("DISP:WIND:TITL ON"); // Turn feedback on
            this.WriteSafe("DISP:WIND:TITL:DATA 'DaltaLix'"); // Put DaltaLix on the screen
        }

        public override void SetRbw(IDeviceParameter parameter)
        {
            // The bandwidth is converted to plain hertz before sending; for example, 1kHz becomes
            // 1000 and is written as "SENS:BWID 1000".
            var mag = ((FrequencyParameter)parameter).Magnitude;
            var value = mag.GetValue(FrequencyUnit.Hz);
            var calculatedVal = value.ToDotValueString();
            this.WriteSafe("SENS:BWID " + calculatedVal);
        }

        public override void SetSParameter(IDeviceParameter sParameter)
        {
            _connection.Flush();
            // The parameter text, S21 or S12, is sent unchanged as the measurement definition.
            this.WriteSafe("CALC:PAR:DEF " + sParameter.ValueAsString);
        }

        public override void SetSweepTime(IDeviceParameter parameter)
        {
            var sParameter = (TimeParameter)parameter;
            // The special value is matched by its text, which is also the constructor's default,
            // so the default sweep time leaves timing to the instrument.
            if (sParameter.ValueAsString == SpecialValuesEnum.Auto.ToString())
            {
                this.WriteSafe("SENSE:SWEEP:TIME:AUTO ON");
            }
            else
            {
                // Auto timing must be switched off first, or the explicit time written next would
                // not take effect.
                this.WriteSafe("SENSE:SWEEP:TIME:AUTO OFF");
                var mag = sParameter.Magnitude;
                // The time is converted to seconds before it is sent, so 1s is written as 1.
                var value = mag.GetValue(TimeUnit.s);
                var calculatedVal = value.ToDotValueString();
                this.WriteSafe("SENS:SWEEP:TIME " + calculatedVal);
            }
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            // Frequency is sent in hertz; for example, 2GHz becomes 2000000000 as the new center,
            // which under zero span is the measured frequency.
            var value = magnitude.GetValue(FrequencyUnit.Hz);
            var calculatedVal = value.ToDotValueString();
            this.WriteSafe("SENSE:FREQ:CENTER " + calculatedVal);
            // The marker is put back at X 0 after every frequency change, so Start reads the
            // single point.
            this.WriteSafe("CALC:MARK:X 0");
        }

        public override void SetPowerLevel(IDeviceParameter power)
        {
            var sParameter = (LogMagnitudeParameter)power;
            // The magnitude's raw value is sent with no unit conversion, so -10dBm is written as
            // "SOURCE:POW -10".
            var calculatedVal = sParameter.Magnitude.Value.ToDotValueString();
            this.WriteSafe("SOURCE:POW " + calculatedVal);
            // Setting the power also turns the output on, so the source emits from here until Stop
            // or Init turns it off.
            this.WriteSafe("OUTPUT:STAT ON"); // Turn power on
            this.WriteSafe("DISP:WIND:TITL:DATA 'Output Power: " + calculatedVal + " dBm'"); // Out put the Power leven on the screen
        }

        public override LogMagnitude Start()
        {
            this.WriteSafe(":TRIG:SING"); // Let the Analyzer Make the Measurement
            // The marker query is sent only after the single trigger, so the reply belongs to the
            // sweep just started.
            string response = QueryCommand("CALC:MARK:Y?");
            // The reply holds comma-separated values, and only the first is kept as the level; for
            // example, "-32.5,0" gives -32.5 dBm.
            return new LogMagnitude((decimal)Utils.StringToDouble(response.Split(',')[0]), LogUnit.dBm);
        }

        public override void Stop()
        {
            this.WriteSafe("OUTPUT:STAT OFF");
            // The on-screen title is updated to match the switched-off output, replacing the power
            // text written by SetPowerLevel.
            this.WriteSafe("DISP:WIND:TITL:DATA 'Output Power: OFF'");
        }
    }
}
