/*
 * Drives a spectrum receiver through the instrument connection: the constructor declares the
 * supported models, addresses and tunable parameters, and PreInit1 adjusts them from the installed
 * options and the selected model. Init resets the instrument, applies the global settings and
 * programs one scan range per segment, adding up an estimated scan time. Start uses that estimate
 * as the service-request timeout, triggers one scan, reads the binary trace and pairs each float
 * with a frequency rebuilt from the segments. Init should therefore run before Start, or the
 * timeout falls back to its base value. The nested handler turns questionable-status events into
 * IOExceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Elvadex.Hardware.Visa;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using Elvadex.Common.IO;

namespace Elvadex.Hardware.Drivers.Receiver.ESI
{
    public class ESI : ReceiverLFDriver
    {
        /// <summary>
        /// Kept as a field so PreInit1 can narrow Min and Max after construction, while users see
        /// it as read-only.
        /// </summary>
        private readonly Elvadex.Hardware.Drivers.Parameter.FrequencyRange _frequencyRange;
        /// <summary>
        /// Estimated scan duration in milliseconds; Init resets it to zero and sums it per segment,
        /// and Start adds it to the service-request timeout.
        /// </summary>
        private double totalsweeptime = 0;
        /// <summary>
        /// Becomes true only when the option query reports an entry containing "B10"; it gates both
        /// the tracking-generator parameters and their commands in Init.
        /// </summary>
        private bool preserveTg=false;

        public ESI()
            : base()
        {
            manufacturer = "Rohde&Schwarz";
            models = new StringParameter(new string[] { "ESI 7", "ESIB 7", "ESI 26", "ESIB 26", "ESI 40", "ESIB 40" });
            _interface = CreateInterfaceParameter(false, false, false);
            _address = new StringParameter("20", new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
            version = 1.1f;

            _frequencyRange = new FrequencyRange(null, null, "10kHz", "40GHz");
            _frequencyRange.IsReadonly = true;
            _deviceParameters.Add(_frequencyRange);

            _deviceParameters.Add(new FrequencyParameter("Rbw", "10kHz", "10Hz", "10MHz", new string[] { "10Hz", "100Hz", "200Hz", "1kHz", "9kHz", "10kHz", "100kHz", "120kHz", "1MHz", "10MHz", "Param" }));
            _deviceParameters.Add(new TimeParameter("SweepTime", "10ms", "0.001ms", "1000s", new string[] { "1s", "100ms", "50ms", "10ms", "Param" }));
            _deviceParameters.Add(new LogMagnitudeParameter("InputAttenuator", "10dB", "0dB", "70dB", new string[] { "10dB", "20dB", "30dB", "Auto", "Param" }));
            _deviceParameters.Add(new StringParameter("Input", "1", new string[] { "1", "2" }));
            _deviceParameters.Add(new StringParameter("Preamplifier", "Off", new string[] { "On", "Off" }));
            _deviceParameters.Add(new StringParameter("Detector", "Average", new string[] { "Average", "Positive", "Negative", "Sample", "RMS", "Auto" }));
            _deviceParameters.Add(new StringParameter("ReferenceOscillator", "Internal", new string[] { "Internal", "External" }));
            _deviceParameters.Add(new BooleanParameter("TrackingGenerator", false));
            _deviceParameters.Add(new LogMagnitudeParameter("TrackingGeneratorLevel", "0dBm", "-90dBm", "5dBm", new string[] { "0dB", "-10dB", "-20dB" }));

            QuestionableStatusHandler = new Handler();
        }

        protected override void PreInit1()
        {
            // Each option string is checked, so one matching entry anywhere in the list is enough
            // to keep the tracking generator.
            List<string> options = DeviceDetector.ParseOPTString(this.QueryCommand("*OPT?"));
            foreach (string str in options)
            {
                if (str.Contains("B10"))
                {
                    preserveTg = true;
                }
            }
            // Without the option, both tracking-generator parameters are removed, and Init skips
            // reading them because it checks the same flag.
            if (preserveTg == false)
            {
                _deviceParameters.Remove("TrackingGenerator");
                _deviceParameters.Remove("TrackingGeneratorLevel");
            }

            string modelname = Models.ValueAsString;
            // "ESIB" names also start with "ESI", so all six listed models enter here. For
            // example, "ESIB 26" gives a range of 20Hz to 26.5GHz. A name that matches none of the
            // numbers keeps the 10kHz–40GHz default.
            if (modelname.StartsWith("ESI"))
            {
                if (modelname.Contains("7"))
                {
                    _frequencyRange.Min = new FrequencyMagnitude("20Hz");
                    _frequencyRange.Max = new FrequencyMagnitude("7GHz");
                }
                else if (modelname.Contains("26"))
                {
                    _frequencyRange.Min = new FrequencyMagnitude("20Hz");
                    _frequencyRange.Max = new FrequencyMagnitude("26.5GHz");
                }
                else if (modelname.Contains("40"))
                {
                    _frequencyRange.Min = new FrequencyMagnitude("20Hz");
                    _frequencyRange.Max = new FrequencyMagnitude("40GHz");
                }
            }
        }

        public override void Init(List<FrequencySegment> segments)
        {
            // Adds the end point to each segment's point count: 30 MHz to 40 MHz in 1 MHz steps
            // gives (40−30)/1+1 = 11 points.
            int overlap = 1;
            EnableSRQ();
            this.Write("*ESE 253");
            SetSTBFilter(0xAC);

            WriteSafe(":SYSTem:PRESet:COMPatible OFF");
            // The reset wipes earlier instrument state, so every setting after it is reapplied on
            // each Init.
            WriteSafe("*RST;*CLS");
            WriteSafe(":FORM:DATA REAL");
            WriteSafe(":UNIT:PROB OFF;*CLS");
            WriteSafe(":UNIT:POW DBM");

            // Continuous scanning is turned off so that the INIT2:IMM in Start runs exactly one
            // scan.
            WriteSafe(":INIT2:CONT OFF");
            
            WriteSafe(":DISP:TRACE1:Y:TOP 0");
            WriteSafe(":DISP:TRACE1:Y:BOTT -120");

            WriteSafe(":DISP:TRACE1:MODE WRITE");
            WriteSafe(":DISP:TRACE2 OFF");

            string str;
            if(preserveTg == true)
            {
                
                str = DeviceParameters.GetParameterValueString("TrackingGenerator");
                // The boolean parameter's string is compared with bool.TrueString, so any other
                // text turns the output off.
                if (str == bool.TrueString)
                {
                    str = DeviceParameters.GetParameterValueString("TrackingGeneratorLevel");
                    WriteSafe("OUTP ON");
                    WriteSafe("SOUR:POW " + str);
                }
                else
                {
                    WriteSafe("OUTP OFF");
                }
            }

            str = DeviceParameters.GetParameterValueString("Detector");
            // "Auto" switches on automatic detector selection; any other detector name is sent as
            // it stands.
            if (str == SpecialValuesEnum.Auto.ToString())
            {
                WriteSafe("SENSE:DETECTOR:AUTO ON");
            }
            else
            {
                WriteSafe("SENSE:DETECTOR " + str);
            }

            str = DeviceParameters.GetParameterValueString("ReferenceOscillator");
            // Values other than "Internal" and "External" send no command and leave the reset
            // default.
            if (str == "Internal") WriteSafe("ROSC:SOUR INT");
            else if (str == "External") WriteSafe("ROSC:SOUR EXT");

            WriteSafe(":INP:TYPE INPUT" + DeviceParameters.GetParameterValueString("Input"));

            // The range count and the overall start and stop use the list as passed. The first
            // segment's start and the last one's stop must bound the sweep, and an empty list
            // throws here when it is indexed.
            WriteSafe("SENSE:SCAN:RANGES " + segments.Count.ToString());
            WriteSafe("FREQ:START " + segments[0].Start.ValueInDefaultUnitsAsString);
            WriteSafe("FREQ:STOP " + segments[segments.Count - 1].Stop.ValueInDefaultUnitsAsString);
            WriteSafe("SWEEP:SPACING LIN");

            // From here on, the per-range commands and the sweep-time estimate use the transformed
            // list in place of the original.
            segments = ListFrequencyReceiverDriver.TransformToStopStartOverlap(segments);

            totalsweeptime = 0;

            for (int i = 0; i < segments.Count; i++)
            {
                FrequencySegment seg = segments[i];
                
                decimal? startf = seg.Start.Magnitude.ValueInDefaultUnit;
                decimal? stopf = seg.Stop.Magnitude.ValueInDefaultUnit;
                decimal? stepf = seg.Step.Magnitude.ValueInDefaultUnit;
                // Start, stop and step are nullable, so a missing value makes this cast throw; a
                // fractional quotient is truncated before the overlap point is added.
                int pointCount = (int)(((stopf - startf) / stepf) + (decimal)(overlap));

                // Instrument scan ranges are numbered from 1.
                int range = i+1; 
                WriteSafe("SENSE:SCAN" + range.ToString() + ":START " + seg.Start.ValueInDefaultUnitsAsString);
                WriteSafe("SENSE:SCAN" + range.ToString() + ":STOP " + seg.Stop.ValueInDefaultUnitsAsString);
                WriteSafe("SENSE:SCAN" + range.ToString() + ":STEP " + seg.Step.ValueInDefaultUnitsAsString);


                str = GetParameterValue(seg, "Rbw");
                WriteSafe("SENSE:SCAN" + range.ToString() + ":BAND:RES " + str);

                str = GetParameterValue(seg, "SweepTime");
                // Ranges written before this point stay programmed when the exception is thrown.
                if (str == SpecialValuesEnum.Auto.ToString()) throw new System.IO.IOException("Sweep time Auto mode not supported in receiver mode.");
                WriteSafe("SENSE:SCAN" + range.ToString() + ":TIME " + str);

                TimeParameter sweeptimep = (TimeParameter)GetParameter(seg, "SweepTime");
                // The estimate is points × sweep time in ms × 1.6; for example, 11 points at 10 ms
                // add 176 ms.
                totalsweeptime += (pointCount * ((double)sweeptimep.Magnitude.GetValue(Elvadex.Common.Data.TimeUnit.ms)) *  1.6);

                str = GetParameterValue(seg, "Input");
                WriteSafe("SENSE:SCAN" + range.ToString() + ":INP:TYPE INPUT" + str);

                str = GetParameterValue(seg, "InputAttenuator");
                if (str == SpecialValuesEnum.Auto.ToString()) WriteSafe("SENSE:SCAN" + range.ToString() + ":INPUT:ATTENUATION:AUTO ON");
                else WriteSafe("SENSE:SCAN" + range.ToString() + ":INPUT:ATTENUATION " + str);

                str = GetParameterValue(seg, "Preamplifier");
                // "Auto" is handled even though it is not among the declared choices; any other
                // value sends nothing.
                if (str == "On") WriteSafe("SENSE:SCAN" + range.ToString() + ":INP:GAIN:STAT ON");
                else if (str == "Off") WriteSafe("SENSE:SCAN" + range.ToString() + ":INP:GAIN:STAT OFF");
                else if (str == "Auto") WriteSafe("SENSE:SCAN" + range.ToString() + ":INP:GAIN:AUTO ON");
            }
        }

        /// <summary>
        /// Reads the questionable event register. Bit 0x100 throws "Device uncalibrated" at once,
        /// while any other non-zero value first sends *CLS and then throws with the register value.
        /// </summary>
        private class Handler : IStbHandler
        {
            public void Process(int stb, DeviceConnection conn)
            {
                conn.Write("STATus:QUEStionable:EVENt?", true);
                int status = conn.ReadInt();
                if ((status & 0x100) > 0) throw new System.IO.IOException("Device uncalibrated");
                if (status != 0)
                {
                    conn.Write("*CLS", true);
                    throw new System.IO.IOException("Status questionable (register value: " + status + ")");
                }
            }
        }

        public override FrequencyLogMagnitudeItem[] Start(List<FrequencySegment> segments)
        {
            // The frequencies are rebuilt from these segments, so the trace pairing below works
            // only if they give as many points as the instrument returns.
            if (segments == null) throw new InvalidOperationException("Segments are no defined. Call Init() method first.");
            this.Write(":UNIT:PROB OFF;*CLS");
			// The timeout is 300 plus Init's estimate (176 ms gives 476) while the scan runs, then
			// drops to 10 for the trace read.
			SetSRQTimeout((int)(300 + totalsweeptime));
			WriteSafe("*CLS");
            WriteSafe("INIT2:IMM");
			SetSRQTimeout(10);
			// The reply is an IEEE 488.2 definite-length block: '#', one digit giving the
			// length-field size, that many length digits, then the data. For "#3400", the length
			// field is 3 digits, there are 400 bytes and 100 floats.
			Write("TRAC? TRACE1");
			Read(1);
            byte[] bHeaderLength = Read(1);
            var ascii = new System.Text.ASCIIEncoding();
            int headerLength = int.Parse(ascii.GetString(bHeaderLength));

            byte[] bDataLength = Read(headerLength);


            int nNumberOfFloats = (int)Utils.StringToDouble(ascii.GetString(bDataLength)) / 4;

            // reading data
			byte[] awData = Read(nNumberOfFloats * 4+1);
			float[] afValues = new float[nNumberOfFloats];
			for (int i = 0; i < nNumberOfFloats; i++)
			{
				// The floats are decoded in this machine's byte order from the REAL data format
				// chosen in Init.
				afValues[i] = BitConverter.ToSingle(awData, i * 4);
			}
			int nextElem = 0;
            List<FrequencyLogMagnitudeItem> result = new List<FrequencyLogMagnitudeItem>();
            Elvadex.Common.Data.FrequencyUnit freqUnit = Elvadex.Common.Data.FrequencyUnit.MHz;
            Elvadex.Common.Data.LogUnit logUnit = Elvadex.Common.Data.LogUnit.dBm;
            int totalPoints=0;
            for (int s = 0; s < segments.Count; s++)
            {
                FrequencySegment segment = segments[s];
                Console.WriteLine(segment.Start.ValueInDefaultUnitsAsString + "  " + segment.Stop.ValueInDefaultUnitsAsString + "  " + segment.Step.ValueInDefaultUnitsAsString);
                List<decimal> freqs = segment.GetFrequencies(freqUnit);
                totalPoints += freqs.Count;
            }
            for (int s = 0; s < segments.Count; s++)
            {
                FrequencySegment segment = segments[s];

                List<decimal> freqs = segment.GetFrequencies(freqUnit);
                foreach(var freq in freqs)
                {
                    // nextElem runs on across all segments, so more frequencies than floats would
                    // index past the array and throw.
                    LogMagnitude val = new LogMagnitude((decimal)afValues[nextElem++], logUnit);
                    FrequencyMagnitude f = new FrequencyMagnitude(freq, freqUnit);
                    result.Add(new FrequencyLogMagnitudeItem(f, val));
                }
                if (IsSmoothingEnabled)
                {
                    // The result and nextElem grow together, so this is the index of the segment's
                    // first item, and smoothing covers just that segment's span.
                    int index = nextElem - freqs.Count;
                   
                    Tools.SmoothData(result, index, index+freqs.Count, segment, SmoothingParameter);
                }
            }
            

            return result.ToArray();
        }
    }
}
