/*
 * Drives an EMI-mode swept receiver as a ReceiverLFDriver. The constructor declares the device
 * parameters with fixed limits. PreInit1 switches the instrument into EMI mode, reads the real
 * frequency and reference-level limits, and removes parameters the model or installed options
 * lack. Init resets the instrument, programs one scan-table range per frequency segment and sums
 * the expected dwell time into totalsweeptime. Start uses that sum to size its wait, triggers one
 * sweep, reads the binary trace and pairs each value with the segments' frequencies in order, so
 * Init has to run before Start.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;

namespace Elvadex.Hardware.Drivers.Receiver.EXA_RECEIVER
{
    public class EXA_RECEIVER : ReceiverLFDriver
    {
        /// <summary>
        /// Registered read-only with placeholder limits; PreInit1 fetches the FrequencyRange
        /// parameter by name and overwrites its Min and Max with values the instrument reports.
        /// </summary>
        readonly FrequencyRange _frequencyRange;
        /// <summary>
        /// Set by PreInit1 when any listed preamplifier option code is reported; while false, the
        /// Preamplifier parameter is removed.
        /// </summary>
        bool preamp = false;
        /// <summary>
        /// Seconds of expected scan time, summed by Init and added to Start's 60 s wait.
        /// </summary>
        double totalsweeptime;
        /// <summary>
        /// Scratch string that Init reuses for each parameter value it reads and sends.
        /// </summary>
        string val;

        public EXA_RECEIVER()
        {
            manufacturer = "Keysight Technologies";
            models = new StringParameter(new string[] { "N9010A", "N9010B", "N9020A", "N9038A" });
            _interface = CreateInterfaceParameter(false, false, false);
            _address = new StringParameter("1", new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
            version = 1.1f;

            _frequencyRange = new FrequencyRange(null, null, "10kHz", "44GHz")
            {
                IsReadonly = true
            };
            _deviceParameters.Add(_frequencyRange);

            _deviceParameters.Add(new FrequencyParameter("Rbw", "10kHz", "1Hz", "8MHz", new string[] { "1MHz", "120kHz", "100kHz", "10kHz", "9kHz", "1kHz", "100Hz", "30Hz", "10Hz", "Param" }));
            _deviceParameters.Add(new TimeParameter("SweepTime", "Auto", "0s", "6000s", new string[] { "0.01s", "0.05s", "0.001s", "Auto", "Param" }));
            _deviceParameters.Add(new TimeParameter("DwellTime", "0.001s", "0.0001s", "60s", new string[] { "0.001s", "0.01s", "0.1s", "1s", "Auto", "Param" }));
            _deviceParameters.Add(new LogMagnitudeParameter("InputAttenuator", "10dB", "0dB", "60dB", new string[] { "10dB", "20dB", "30dB", "Param" }));
            _deviceParameters.Add(new StringParameter("Input", "RFIN", new string[] { "RFIN", "RFIN2" }));
            _deviceParameters.Add(new LogMagnitudeParameter("ReferenceLevel", "0dBm", "-250dBm", "250dBm", new string[] { "20dBm", "10dBm", "0dBm", "-10dBm", "-20dBm", "-30dBm", "-40dBm", "-50dBm", "Param" }));
            // Init sends GAIN OFF for No; for any other value it turns gain on and sends the value
            // uppercased as the band, e.g. Low becomes LOW.
            _deviceParameters.Add(new StringParameter("Preamplifier", "No", new string[] { "No", "Low","Full" }));
            _deviceParameters.Add(new StringParameter("Detector", "Average", new string[] { "Average", "Positive", "Sample", "Negative", "Qpeak", "Eaverage", "Raverage" }));
            _deviceParameters.Add(new StringParameter("ReferenceOscillator", "Internal", new string[] { "Internal", "External" }));
            _deviceParameters.Add(new StringParameter("Coupling", "AC", new string[] { "AC", "DC" }));
        }

        protected override void PreInit1()
        {
            // Mode switching can be slow, so the SRQ timeout is raised to 15 before selecting EMI
            // and then restored; a second query confirms the switch took effect.
            if (!QueryCommand("INST:SEL?").Contains("EMI"))
            {
                SetSRQTimeout(15);
                WriteSafe("INST:SEL \"EMI\"");
                SetSRQTimeout();
                if (!QueryCommand("INST:SEL?").Contains("EMI"))
                {
                    throw new Exception("EXA Receiver mode not available");
                }
            }

            WriteSafe(":UNIT:POW DBM");

            string fmin = QueryCommand("FREQ:START? MIN");
            // Clamps the reported minimum start frequency to at least 3 Hz: a reported 2 becomes
            // 3, which is stored as 0.003kHz.
            fmin = (Utils.DoubleToString(Math.Max(StringToDouble(fmin),3)));
            string fmax = QueryCommand("FREQ:CENT? MAX");
            FrequencyRange par;
            par = DeviceParameters.Get<FrequencyRange>("FrequencyRange");
            par.Min = new FrequencyMagnitude(UnitConversions.Convert(fmin, "Hz", "kHz") + "kHz");
            par.Max = new FrequencyMagnitude(UnitConversions.Convert(fmax, "Hz", "GHz") + "GHz");

            // Reference-level limits come from the instrument and replace the constructor's -250
            // to 250 dBm range.
            string reflevmin = QueryCommand("DISP:FSC:VIEW:WIND:TRAC:Y:RLEV? MIN");
            string reflevmax = QueryCommand("DISP:FSC:VIEW:WIND:TRAC:Y:RLEV? MAX");
            LogMagnitudeParameter reflev;
            reflev = DeviceParameters.Get<LogMagnitudeParameter>("ReferenceLevel");
            reflev.Min = new LogMagnitude(reflevmin + "dBm");
            reflev.Max = new LogMagnitude(reflevmax + "dBm");

            List<string> list = DeviceDetector.ParseOPTString(QueryCommand("*OPT?"));

            // Drops a suffix after a hyphen, so N9038A-503 becomes N9038A and matches a case
            // below.
            string model = Models.ValueAsString;
            if (model.Contains("-"))
            {
                model = model.Substring(0, model.IndexOf("-", 0, 8));
            }
            // N9038A loses Coupling and N9010B loses Input; Init then reads null for these and
            // sends no command.
            switch (model)
            {
                case "N9038A":
                    _deviceParameters.Remove("Coupling");
                    break;

                case "N9010B":
                    _deviceParameters.Remove("Input");
                    break;
            }
            Console.WriteLine("Options:");
            foreach (string operation in list)
            {
                if (operation == "P03" || operation == "P07" || operation == "P13" || operation == "P26" ||
                   operation == "P32" || operation == "P44" || operation == "P50")
                { preamp = true; }
                Console.WriteLine(operation);
            }
            if (!preamp)
            { _deviceParameters.Remove("Preamplifier"); }
        }

        /// <summary>
        /// Starts from a reset state, then applies detector, coupling, reference level and input
        /// globally before building the per-segment scan table.
        /// </summary>
        public override void Init(List<FrequencySegment> segments)
        {
            EnableSRQ();

            WriteSafe("*RST;*CLS;");


            // 32-bit floats with swapped byte order, which Start decodes with
            // BitConverter.ToSingle on a little-endian host.
            WriteSafe(":FORM:DATA REAL,32");
            WriteSafe(":FORM:BORD SWAP");
            // Single-scan mode, so the measurement runs only when Start sends INIT2:IMM.
            WriteSafe(":INIT2:CONT OFF");
            WriteSafe(":DISP:TRACE1:Y:TOP 0");
            WriteSafe(":DISP:TRACE1:Y:BOTT -120");
            WriteSafe(":DISP:TRACE1:MODE WRITE");
            WriteSafe(":DISP:TRACE2 OFF");


            // Global settings come from the first segment only; later segments' values for these
            // parameters are ignored.
            val = GetParameterValue(segments[0], "Detector");
            WriteSafe("SENSE:DETECTOR:FUNC " + val);

            val = GetParameterValue(segments[0], "Coupling");
            if(val!=null)
            WriteSafe("INPut:COUPling " + val);

            val = GetParameterValue(segments[0], "ReferenceLevel");
            WriteSafe("DISP:FSC:VIEW:WIND:TRAC:Y:RLEV " + val + "m");

            // Read from the device parameters rather than a segment; null after PreInit1 removed
            // Input, so nothing is sent.
            val = DeviceParameters.GetParameterValueString("Input");
            if (val != null)
            WriteSafe(":FEED:RF:PORT " + val);

            // The scan table is built from the transformed list; the overall start comes from its
            // first segment and the stop from its last.
            segments = TransformToStopStartOverlap(segments);
            totalsweeptime = 0;

            WriteSafe("SENSE:SCAN:RANGES " + segments.Count.ToString());
            WriteSafe("FREQ:START " + segments[0].Start.ValueInDefaultUnitsAsString);
            WriteSafe("FREQ:STOP " + segments[segments.Count - 1].Stop.ValueInDefaultUnitsAsString);
            WriteSafe("SWE:SPAC LIN");

            for (int i = 0; i < segments.Count; i++)
            {
                FrequencySegment segment = segments[i];
                decimal? start = segment.Start.Magnitude.ValueInDefaultUnit;
                decimal? stop = segment.Stop.Magnitude.ValueInDefaultUnit;
                decimal? step = segment.Step.Magnitude.ValueInDefaultUnit;
                List<decimal> freq = segment.GetFrequencies(FrequencyUnit.MHz);
                // Scan ranges on the instrument are numbered from 1.
                int n = i + 1;

          
                WriteSafe("SENSE:FSC:SCAN" + n + ":START " + segment.Start.ValueInDefaultUnitsAsString);
                WriteSafe("SENSE:FSC:SCAN" + n + ":STOP " + segment.Stop.ValueInDefaultUnitsAsString);
                WriteSafe("SENSE:FSC:SCAN" + n + ":STEP " + segment.Step.ValueInDefaultUnitsAsString);

                     val = GetParameterValue(segment, "Rbw");
                    WriteSafe("SENSE:FSC:SCAN" + n + ":BAND:RES "+ val);

                // With Auto, the instrument picks the dwell time and the query reads it back, so
                // val stays numeric for the sum below; e.g. 0.001 s over 1000 points adds 1 s.
                val = GetParameterValue(segment, "DwellTime");
                        if(val==SpecialValuesEnum.Auto.ToString())
                            { WriteSafe("SENSE:FSC:SCAN" + n + ":TIME:AUTO ON");
                            val = QueryCommand("SENSE:FSC:SCAN" + n + ":TIME?");
                        }
                        else
                        WriteSafe("SENSE:FSC:SCAN" + n + ":TIME " + val);
                // The dwell time is per point, so the scan takes it once for each frequency.
                totalsweeptime += StringToDouble(val) * freq.Count;

                val = GetParameterValue(segment, "InputAttenuator");
                    WriteSafe("SENSE:FSC:SCAN" + n + ":INPUT:ATTENUATION " + val + ";");


                // Null when PreInit1 removed Preamplifier, in which case no gain command is sent.
                val = GetParameterValue(segment, "Preamplifier");
                        if(val=="No")
                        WriteSafe(":SENSE:FSCan:SCAN" + n + ":POW:GAIN OFF");
                        else if (val != null)
                        {
                            WriteSafe(":SENSE:FSCan:SCAN" + n + ":POW:GAIN ON");
                            WriteSafe(":SENSE:FSCan:SCAN" + n + ":POW:GAIN:BAND " + val.ToUpper());
                        }
            }
        }

        public override FrequencyLogMagnitudeItem[] Start(List<FrequencySegment> segments)
        {
            // The sweep waits up to 60 s plus totalsweeptime, the sum of all scans' dwell times
            // that Init adds up.
            SetSRQTimeout((int)(60+totalsweeptime));
            // Clears status before triggering; e.g. totalsweeptime 12.7 gives a wait of (int)72.7
            // = 72. The default timeout is restored after the sweep.
            WriteSafe("*CLS");
            WriteSafe("INIT2:IMM");
            SetSRQTimeout();

            // The reply is a definite-length block: a '#', one digit giving how many length digits
            // follow, those digits giving the byte count, then data. The first Read(1) consumes
            // the '#'.
            Write("TRAC:DATA? TRACE1");

            byte[] buffer = Read(1);
            buffer = Read(1);

            ASCIIEncoding encoding = new ASCIIEncoding();
            // Example: a header #48000 gives 4 length digits, 8000 bytes, and 2000 floats.
            int lenl = int.Parse(encoding.GetString(buffer));
            buffer = Read(lenl);
            int cnt = (int)Utils.StringToDouble(encoding.GetString(buffer)) / 4;
            // Reads one byte beyond the float data, consuming the terminator that follows the
            // block.
            buffer = Read((cnt * 4) + 1);
            float[] datafloat = new float[cnt];
            for (int i = 0; i < cnt; i++)
            {
                datafloat[i] = BitConverter.ToSingle(buffer, i * 4);
            }


            int pos = 0;
            List<FrequencyLogMagnitudeItem> items = new List<FrequencyLogMagnitudeItem>();
            FrequencyUnit defaultFrequency = FrequencyUnit.MHz;
            LogUnit defaultreversary = LogUnit.dBm;
            int folpos = 0;
            for (int i = 0; i < segments.Count; i++)
            {
                FrequencySegment segment = segments[i];
                Console.WriteLine(segment.Start.ValueInDefaultUnitsAsString + "  " + segment.Stop.ValueInDefaultUnitsAsString + "  " + segment.Step.ValueInDefaultUnitsAsString);
                List<decimal> freq3 = segment.GetFrequencies(defaultFrequency);
                folpos += freq3.Count;
            }

            // pos runs across all segments, so values are assigned to frequencies in segment
            // order, one float per frequency point.
            for (int i = 0; i < segments.Count; i++)
            {
                FrequencySegment segment = segments[i];
                List<decimal> frequencies = segment.GetFrequencies(defaultFrequency);
                foreach (decimal frequency in frequencies)
                {
                    // Values are in dBm because PreInit1 set the power unit to DBM.
                    LogMagnitude reversarymagnitude = new LogMagnitude((decimal)datafloat[pos++], defaultreversary);
                    FrequencyMagnitude frequencyMagnitude = new FrequencyMagnitude(frequency, defaultFrequency);
                    items.Add(new FrequencyLogMagnitudeItem(frequencyMagnitude, reversarymagnitude));
                }
            
            // Smooths only this segment's items, the range from ind up to ind plus the segment's
            // point count.
            if (IsSmoothingEnabled)
                {
                    int ind = pos - frequencies.Count;
                    Tools.SmoothData(items, ind, ind + frequencies.Count, segment, SmoothingParameter);
                }
            }
            return items.ToArray();
        }
    }
}
