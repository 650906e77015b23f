/*
 * Drives a network analyzer as a single-point source and receiver. The constructor declares the
 * accepted models, the bus address choices and the device parameters the GUI can set. PreInit1
 * presets the instrument and reads its frequency limits. Init builds a zero-span, three-point
 * sweep on an S21 trace named "C11", with a marker, the source outputs off and continuous sweeping
 * off. The setters turn GUI values into SCPI commands, SetPowerLevel switches the outputs on,
 * Start runs one sweep and returns the marker reading in dBm, and Stop turns the outputs off
 * again. Init must run before Start, because Start reads the marker on the trace that Init
 * creates.
 */
using System;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.NetworkAnalyzer.PNA
{
    public class PNA_SF : NetworkAnalyzerSFDriver
    {
        #region constructor

        public PNA_SF()
        {
            manufacturer = "Agilent Technologies";

            // These model names are the choices the Models parameter offers, and PreInit1 compares
            // its value against them.
            models = new StringParameter(new[]
                                         {
                                             "E8362C",
                                             "E8362B",
                                             "E8363B",
                                             "E8363C",
                                             "E8364B",
                                             "E8364C",

                                             "N5224A",
                                             "N5225A",
                                             "N5230A",
                                             "N5230C",
                                             "N5234A",
                                             "N5235A",
                                             "N5244A"
                                         });

            _interface = CreateInterfaceParameter(true, false, false);

            // Address-Parameter
            _address = new StringParameter("20",
                                           new[] {"1", "2", "3", "4", "5", "6", "7", "8", "9", "10"});
            // Treiber-Version
            version = 1.1f;

            // These limits are the defaults only: PreInit1 replaces Min and Max with the limits
            // the instrument reports.
            _deviceParameters.Add(new FrequencyRange(null, null, "10MHz", "20GHz"));

            // The chosen value is later applied to trace "C11" by SetSParameter.
            _deviceParameters.Add(new SParameter("S21", new[] { "S21", "S12" }));

            _deviceParameters.Add(new FrequencyParameter("Rbw", "10Hz", "1Hz", "1MHz",
                                                new[] { "10 Hz", "100 Hz", "1kHz", "10kHz", SpecialValuesEnum.Auto.ToString() }));

            _deviceParameters.Add(new TimeParameter("SweepTime", "Auto", "0s", "1000s",
                                                new[] { "Auto", "0s", "10ms", "100ms", "1s" }));

            _deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", "0dBm", "-25dBm", "13dBm",
                                                new[] { "12dBm", "10dBm", "8dBm", "0dBm", "-5dBm", "-10dBm", "-15dBm", "-20dBm", "-25dBm" }));

            // The parameter is read-only and has equal default, minimum and maximum, so it carries
            // a fixed value that the GUI cannot change.
            _deviceParameters.Add(new PowerRange("Max Input", "20dBm", "20dBm", "20dBm") { IsReadonly = true });
        }

        #endregion

        protected override void PreInit1()
        {
            EnableSRQ();

            // The preset runs first, so the limit queries below see the instrument in its preset
            // state.
            WriteSafe("SYSTEM:PRESET");

            // FrequencyRange
            string antwort = QueryCommand("SENS:FREQ:START? MIN").Trim();
            // The reply is parsed as a plain number in Hz.
            FrequencyRange.Min = new FrequencyMagnitude(StringToDecimal(antwort), FrequencyUnit.Hz);
            antwort = QueryCommand("SENS:FREQ:STOP? MAX").Trim();
            FrequencyRange.Max = new FrequencyMagnitude(StringToDecimal(antwort), FrequencyUnit.Hz);

            string opt = QueryCommand("*OPT?");

            foreach (string item in Elvadex.Hardware.Visa.DeviceDetector.ParseOPTString(opt))
            {
            }

            string model = Models.ValueAsString;

            // Cuts the model at the first hyphen, so a value such as "E8362C-x" becomes "E8362C"
            // for the check below.
            if (model.Contains("-"))
            {
                model = model.Substring(0, model.IndexOf("-", 0, 8));
            }

            // E8362C
            if (model == "E8362C")
            {
                // For this model the queried limits are replaced by a fixed 10 MHz to 20 GHz
                // range.
                FrequencyRange.Min = new FrequencyMagnitude("10MHz");
                FrequencyRange.Max = new FrequencyMagnitude("20GHz");
            }
        }

        #region methods for messaging between gui and driver

        public override void Init()
        {
            EnableSRQ();

            WriteSafe("*RST");
            // Both outputs stay off after Init and are only switched on by SetPowerLevel.
            WriteSafe("SOURCE:POW1:MODE OFF");
            WriteSafe("SOURCE:POW2:MODE OFF");
            // Zero span with three points keeps every point at the center frequency, which
            // SetFrequency sets.
            WriteSafe("SENSE:SWEEP:POIN 3");
            WriteSafe("SENSE:FREQ:SPAN 0");
            // Removes all old measurements and defines "C11" as S21, the trace that SetSParameter,
            // the marker and Start use.
            WriteSafe("CALC:PAR:DEL:ALL");
            WriteSafe("CALC:PAR \"C11\", S21");
            WriteSafe("DISP:WIND:TRAC:FEED \"C11\"");
            WriteSafe("DISP:WIND:TRAC:Y:RLEV -30");
            WriteSafe("DISP:WIND:TITL:DATA 'DaltaLix'");
            // Start reads its result from this marker.
            WriteSafe("CALC:MARK ON");
            // With continuous sweeping off, the instrument only sweeps when it receives INIT:IMM.
            WriteSafe("INIT:CONT OFF");
        }

        public override void SetRbw(IDeviceParameter parameter)
        {
            WriteSafe("SENSE:BAND " + ((FrequencyParameter) parameter).ValueInDefaultUnitsAsString);
        }

        public override void SetSParameter(IDeviceParameter sParameter)
        {
            // C11 is selected first, so the change of S-parameter that follows acts on that
            // measurement.
            WriteSafe("CALC:PAR:SEL \"C11\"");
            WriteSafe("CALC:PAR:MOD:EXT " + sParameter.ValueAsString);
        }

        public override void SetSweepTime(IDeviceParameter parameter)
        {
            string sweepTime = parameter.ValueAsString;

            decimal? measTime;
            // "Auto" maps to 0, and 0 turns automatic sweep time on.
            if (sweepTime == "Auto")
            {
                measTime = 0;
            }
            else
            {
                // The value is taken in ms, so "100ms" gives 100, which is sent below as 0.1; "0s"
                // gives 0 and takes the automatic branch.
                measTime = new TimeMagnitude(sweepTime).GetValue(TimeUnit.ms);
            }

            if (sweepTime == SpecialValuesEnum.Auto.ToString() || measTime == 0)
            {
                WriteSafe("SENSE:SWEEP:TIME:AUTO ON");
                return;
            }

            WriteSafe("SENSE:SWEEP:TIME:AUTO OFF");
            // The value is sent in seconds with no unit suffix.
            WriteSafe("SENS:SWEEP:TIME " + (measTime / 1000).ToDotValueString());
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            // The center and the marker get the same value, so the marker reads at the measured
            // frequency.
            WriteSafe("SENSE:FREQ:CENTER " + magnitude.ValueInDefaultUnitsAsString);
            WriteSafe("CALC:MARK:X " + magnitude.ValueInDefaultUnitsAsString);
        }

        public override void SetPowerLevel(IDeviceParameter power)
        {
            // An "m" is appended to the value string before it is sent as the source power and
            // shown in the window title.
            string level = power.ValueInDefaultUnitsAsString + "m";

            WriteSafe("SOURCE:POW " + level);
            WriteSafe("DISP:WIND:TITL:DATA 'Output Power: " + level + "'");
            WriteSafe("SOURCE:POW1:MODE AUTO");
            WriteSafe("SOURCE:POW2:MODE AUTO");
            Write("INIT:IMM");
        }

        public override LogMagnitude Start()
        {
            // *WAI holds later commands until the sweep is complete, so the marker query below
            // reads the finished sweep.
            Write("INIT:IMM;*WAI");

            // Only the first comma-separated field of the marker reply is used; it is parsed as a
            // double, converted to decimal and labelled dBm.
            string answer = QueryCommand("CALC:MARK:Y?").Split(',')[0];
            return new LogMagnitude(new decimal?((decimal) Utils.StringToDouble(answer)), LogUnit.dBm);
        }

        public override void Stop()
        {
            // Turns both outputs off, as Init does, and shows in the title that the power is off.
            WriteSafe("SOURCE:POW1:MODE OFF");
            WriteSafe("SOURCE:POW2:MODE OFF");
            WriteSafe("DISP:WIND:TITL:DATA 'Output Power: OFF'");
        }

        #endregion
    }
}
