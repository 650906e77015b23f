using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Daltalix.Hardware.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Receiver.FieldFox_Network_Analyzer
{
    /// <summary>
    /// Keysight FieldFox in network analyzer mode, list frequency. The instrument sweeps once from
    /// the first segment's start to the last segment's stop with the set number of points; the
    /// segments' frequencies are read off that sweep by linear interpolation. The models and the
    /// parameter description come from the subclass.
    /// </summary>
    [Driver]
    public abstract class FieldFox_Network_Analyzer : DeviceDriver
    {
        // Model prefix, lowest and highest frequency.
        private static readonly string[][] frequencyRanges =
        {
            new[] { "N9913", "30kHz", "4GHz" },
            new[] { "N9914", "30kHz", "6.5GHz" },
            new[] { "N9915", "30kHz", "9GHz" },
            new[] { "N9916", "30kHz", "14GHz" },
            new[] { "N9917", "30kHz", "18GHz" },
            new[] { "N9918", "30kHz", "26.5GHz" },
            new[] { "N9950", "300kHz", "32GHz" },
            new[] { "N9951", "300kHz", "44GHz" },
            new[] { "N9952", "300kHz", "50GHz" },
            new[] { "N9953", "300kHz", "54GHz" },
        };

        protected override void PreInit1(DeviceDescriptionWrapper descWrapper, DeviceInfo devIDNInfo)
        {
            EnableSRQ();
            Write("*RST");
            // The pause after *RST gives the instrument time to reset before it is queried.
            Thread.Sleep(2000);

            // Network analysis needs option 210, 211 or DST.
            List<string> opts = HardwareWorker.ParseOPTString(QueryCommand("*OPT?"));
            if (!opts.Exists(opt => opt.Contains("210") || opt.Contains("211") || opt.Contains("DST")))
                throw new Exception("Network Analyzer mode not supported.");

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
            // Switching the instrument mode takes longer than other commands.
            if (!QueryCommand("INST:SEL?").Contains("NA"))
            {
                SetSRQTimeout(30);
                WriteSafe("INST:SEL \"NA\"");
                SetSRQTimeout(10);
            }

            // "S21 MLOG": the S-parameter, then the format.
            string sParamStr = Utils.ReadParameterValue(parameters, "S-Parameter");
            int spaceidx = sParamStr.IndexOf(' ');
            WriteSafe(":CALC:PAR:DEF " + sParamStr.Substring(0, spaceidx).Trim());
            WriteSafe(":CALC:PAR:SEL");
            WriteSafe(":CALC:FORM " + sParamStr.Substring(spaceidx + 1).Trim());

            WriteParameter(":DISP:WIND:TRAC1:Y:RLEV ", Utils.ReadParameterValue(parameters, "ReferenceLevel", 0, true));
            // 32-bit floats, little-endian, as StartMeasurement decodes them.
            WriteSafe(":FORM:DATA REAL,32");
            WriteSafe(":FORM:BORD SWAP");
            WriteParameter("SOUR:POW ", Utils.ReadParameterValue(parameters, "PowerLevel", 0, true));
            // Rbw is the IF bandwidth.
            WriteParameter("SENS:BWID ", Utils.ReadParameterValue(parameters, "Rbw"));
            string sweepTime = Utils.ReadParameterValue(parameters, "SweepTime", 0, true);
            WriteParameter("SENS:SWE:TIME ", sweepTime == "Auto" ? "0" : sweepTime);

            List<double> startFreqList = parameters.GetParameter("Start").ValuesInBasicUnit;
            List<double> stopFreqList = parameters.GetParameter("Stop").ValuesInBasicUnit;
            WriteSafe("SENSE:FREQUENCY:START " + DoubleToString(startFreqList[0]) + "MHZ");
            WriteSafe("SENSE:FREQUENCY:STOP " + DoubleToString(stopFreqList[stopFreqList.Count - 1]) + "MHZ");
            WriteParameter("SENSE:SWEEP:POIN ", Utils.ReadParameterValue(parameters, "Points"));
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper parameters)
        {
            if (parameters == null)
                return;

            SetSRQTimeout(500);
            WriteSafe(":INIT:IMM");
            SetSRQTimeout(10);

            // The trace arrives as a definite-length block: '#', one digit giving the number of
            // length digits, the length digits, then the data bytes.
            Write(":CALC:DATA:FDAT?");
            Read(1);
            int lengthOfLength = int.Parse(Encoding.ASCII.GetString(Read(1)));
            int length = int.Parse(Encoding.ASCII.GetString(Read(lengthOfLength)));
            byte[] data = Read(length);
            // Consumes the line end after the block.
            Read(2);

            int npoints = length / 4;
            float[] sweep = new float[npoints];
            for (int i = 0; i < npoints; i++)
                sweep[i] = BitConverter.ToSingle(data, i * 4);

            List<double> startFreqList = parameters.GetParameter("Start").ValuesInBasicUnit;
            List<double> stopFreqList = parameters.GetParameter("Stop").ValuesInBasicUnit;
            List<double> stepFreqList = parameters.GetParameter("FrequencyStep").ValuesInBasicUnit;
            double sweepStartMHz = startFreqList[0];
            double sweepStepMHz = (stopFreqList[stopFreqList.Count - 1] - sweepStartMHz) / (npoints - 1);

            for (int seg = 0; seg < startFreqList.Count; seg++)
            {
                double stopFreqMHz = stopFreqList[seg];
                double stepFreqMHz = stepFreqList[seg];
                double lp = startFreqList[seg];
                // A segment's start is the previous segment's stop, which is measured there.
                if (seg > 0)
                    lp = lp + stepFreqMHz;
                while (lp <= stopFreqMHz)
                {
                    // Linear interpolation between the two sweep points around lp.
                    double pos = (lp - sweepStartMHz) / sweepStepMHz;
                    int k = Math.Max(0, Math.Min(npoints - 2, (int)Math.Floor(pos)));
                    parameters.AddDataPoint(lp, sweep[k] + (sweep[k + 1] - sweep[k]) * (pos - k));
                    if (Math.Abs(lp - stopFreqMHz) < 0.000001)
                        break;
                    lp = Utility.RoundNicely(lp + stepFreqMHz, 6);
                }
            }

            MeasurementDataSendAsync(new DriverEventArgs(parameters.WrappedElement));
        }

        public override void Interrupt()
        {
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
