using System;
using System.Collections.Generic;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Receiver.FieldFox_Spectrum_Analyzer
{
    /// <summary>
    /// Keysight FieldFox in spectrum analyzer mode, single frequency: one sweep around the
    /// frequency, and the peak marker level as the result. The models and the parameter
    /// description come from the subclass.
    /// </summary>
    [Driver]
    public abstract class FieldFox_Spectrum_Analyzer : DeviceDriver
    {
        // Model prefix, lowest and highest frequency.
        private static readonly string[][] frequencyRanges =
        {
            new[] { "N9913A", "100kHz", "4GHz" },
            new[] { "N9914A", "100kHz", "6.5GHz" },
            new[] { "N9915A", "100kHz", "9GHz" },
            new[] { "N9916A", "100kHz", "14GHz" },
            new[] { "N9917A", "100kHz", "18GHz" },
            new[] { "N9918A", "100kHz", "26.5GHz" },
            new[] { "N9913B", "9kHz", "4GHz" },
            new[] { "N9914B", "9kHz", "6.5GHz" },
            new[] { "N9915B", "9kHz", "9GHz" },
            new[] { "N9916B", "9kHz", "14GHz" },
            new[] { "N9917B", "9kHz", "18GHz" },
            new[] { "N9918B", "9kHz", "26.5GHz" },
            new[] { "N9950", "9kHz", "32GHz" },
            new[] { "N9951", "9kHz", "44GHz" },
            new[] { "N9952", "9kHz", "50GHz" },
            new[] { "N9953B", "9kHz", "54GHz" },
            new[] { "N9961B", "0Hz", "44GHz" },
        };

        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            // Options: 233 spectrum analysis, 235 preamplifier, DST both.
            List<string> opts = HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));
            if (!opts.Exists(opt => opt.Contains("233") || opt.Contains("DST")))
                throw new Exception("Spectrum Analyzer mode not supported.");
            if (!opts.Exists(opt => opt.Contains("235") || opt.Contains("DST")))
                descWrapper.RemoveParameter("Preamplifier");

            foreach (string[] range in frequencyRanges)
            {
                if (devIDNInfo.Model.StartsWith(range[0]))
                {
                    Utils.SetFrequencyRange(descWrapper, range[1], range[2]);
                    break;
                }
            }

            descWrapper.GetParameter("Model").Value = devIDNInfo.Model;
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
            EnableSRQ();
            WriteSafe("*RST;*CLS");
            // Switching the instrument mode takes longer than other commands.
            if (!QueryCommand("INST:SEL?").Contains("SA"))
            {
                SetSRQTimeout(15);
                WriteSafe("INST:SEL \"SA\"");
                SetSRQTimeout(10);
            }
            // Continuous sweep off, so that the INIT in StartMeasurement runs one sweep.
            WriteSafe(":INIT:CONT OFF");
            WriteSafe("CALC:MARK1 NORM");
            SetParameters(parameters);
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            if (parameters == null || parameters.GetParameter("SingleFrequency") == null)
                return;

            SetParameters(parameters);

            // The SRQ wait covers the sweep time plus 10 s.
            int sweepTime = (int)StringToDouble(QueryCommand("SWE:TIME?").Trim());
            SetSRQTimeout(10 + sweepTime);
            WriteSafe("INIT");
            SetSRQTimeout(10);

            // The peak marker level, in dBm.
            WriteSafe("CALC:MARK1:FUNC:MAX");
            Write("CALC:MARK:Y?");
            double value = Utility.RoundNicely(StringToDouble(ReadString()));
            parameters.AddDataPoint(StringToDouble(Utils.ReadParameterValue(parameters, "Start", 0, false)), value);
            MeasurementDataSendAsync(new DriverEventArgs(parameters.WrappedElement));
        }

        public override void Interrupt()
        {
        }

        /// <summary>
        /// Sends the settings the command holds; the others stay as they are on the instrument.
        /// </summary>
        private void SetParameters(DeviceDescriptionWrapper parameters)
        {
            WriteParameter("SENSE:FREQUENCY:CENTER ", Utils.ReadParameterValue(parameters, "Start"));
            WriteParameter("SENSE:FREQ:SPAN ", Utils.ReadParameterValue(parameters, "Span"));
            WriteParameter("SENSE:BAND:RES ", Utils.ReadParameterValue(parameters, "Rbw"));
            WriteParameter("SENSE:BAND:VID ", Utils.ReadParameterValue(parameters, "Vbw"));
            WriteParameter(":DISP:WIND:TRAC:Y:RLEV ", Utils.ReadParameterValue(parameters, "ReferenceLevel", 0, true));

            string attenuator = Utils.ReadParameterValue(parameters, "InputAttenuator");
            if (attenuator == "Auto")
                WriteSafe("POW:ATT:AUTO ON");
            else
                WriteParameter("POW:ATT ", attenuator);

            // A sweep time of 0 lets the instrument sweep as fast as the settings allow.
            string sweepTime = Utils.ReadParameterValue(parameters, "SweepTime", 0, true);
            WriteParameter("SENS:SWE:TIME ", sweepTime == "Auto" ? "0" : sweepTime);

            // The detector name (Average, Positive ...) is the instrument's own.
            WriteParameter("DET:FUNC ", Utils.ReadParameterValue(parameters, "Detector"));

            string preamplifier = Utils.ReadParameterValue(parameters, "Preamplifier");
            if (preamplifier == bool.TrueString)
                WriteSafe("POW:GAIN ON");
            else if (preamplifier == bool.FalseString)
                WriteSafe("POW:GAIN OFF");
        }

        /// <summary>
        /// Sends the command with the value; a parameter that the command does not hold is left as
        /// it is on the instrument.
        /// </summary>
        private void WriteParameter(string command, string value)
        {
            if (value != "!N/A!")
                WriteSafe(command + value);
        }
    }
}
