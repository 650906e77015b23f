/*
 * Drives a network analyzer for swept, multi-segment measurements. The constructor declares the
 * models, the device parameters and three gating parameters. PreInit1 presets the instrument and
 * reads its frequency limits. Init(segments) defines one measurement named "my" from the first
 * segment's S-parameter and format, sets the reference level, and then configures either a single
 * linear gated sweep or a segment-sweep table with one entry per FrequencySegment, adding up an
 * estimated sweep time as it goes. Start(segments) triggers the sweep with a timeout based on that
 * estimate, reads the trace as a binary block of 32-bit floats and maps them in order onto the
 * segments' frequencies. The segments given to Start must match those given to Init in order and
 * point count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;

namespace Elvadex.Hardware.Drivers.NetworkAnalyzer.PNA_Series
{
    public class PNA_SeriesNetworkAnalyzer : NetworkAnalyzerDriver
    {


        #region constructor

        public PNA_SeriesNetworkAnalyzer()
        {
            manufacturer = "Agilent Technologies";
      
            models = new StringParameter(new[]
                                         {
                                             #region Entry -A, -E, -F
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
                                             
                                             #endregion
                                         });

            _interface = CreateInterfaceParameter(true, false, false);

            // Address-Parameter
            _address = new StringParameter("20",
                                           new[] {"1", "2", "3", "4", "5", "6", "7", "8", "9", "10"});
            // Treiber-Version
            version = 3.2f;

            // The range is read-only in the GUI; PreInit1 overwrites Min and Max with the limits
            // the instrument reports.
            _deviceParameters.Add(new FrequencyRange(null, null, "10MHz", "50GHz") { IsReadonly = true });

            _deviceParameters.Add(new CalibrateParameter());

            #region Dynamic Parameter

            // Each value holds a parameter and a display format separated by one space, and Init
            // splits it at that space.
            _deviceParameters.Add(new SParameter("S21 MLOG",
                                                 new[]
                                                     {
                                                         "S11 SWR",
                                                         "S21 MLOG",
                                                         "S21 PHAS",
                                                         "S22 SWR",
                                                         "S12 MLOG",
                                                         "S12 PHAS"
                                                     })
                );

            _deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", "0dBm", "-30dBm", "13dBm",
                                                new[] { "13dBm", "10dBm", "5dBm", "0dBm", "-5dBm", "-10dBm", "-15dBm", "-20dBm", "-30dBm" }));

            _deviceParameters.Add(new LogMagnitudeParameter("ReferenceLevel", "0dB", null, null,
                                                new[] { "-10dB", "-20dB", "-30dB", "-40dB" }));

            _deviceParameters.Add(new FrequencyParameter("Rbw", "100Hz", null, null,
                                                new[]
                                                             {
                                                             "1Hz",
                                                             "10Hz",
                                                             "50Hz",
                                                             "100Hz",
                                                             "500Hz",
                                                             "1kHz",
                                                             "5kHz",
                                                             "10kHz", SpecialValuesEnum.Auto.ToString()
                                                         }));

            _deviceParameters.Add(new TimeParameter("SweepTime", "10ms", "1ms", "1000s",
                                                             new[] { "Auto" }));

            _deviceParameters.Add(new TimeParameter("DwellTime", "0ms", "0ms", "100s",
                                            new[] { "0s", "10ms", "1s" }));

            _deviceParameters.Add(new ReferenceOscilator());

            #endregion



            // The gating parameters are kept in _specialParameters. Init reads them to choose its
            // branch, and with gating on it sends their value strings unchanged.
            _spGating = new StringParameter("Gating", "OFF", new[] { "ON", "OFF" });
            _specialParameters.Add(_spGating);

            _spGatingStart = new TimeParameter("Gate_Start", "0ms", "0ms", "1s", new[] { "0ms" });
            _specialParameters.Add(_spGatingStart);

            _spGatingStop = new TimeParameter("Gate_Stop", "0ms", "0ms", "1s", new[] { "0ms" });
            _specialParameters.Add(_spGatingStop);
        }

        #endregion

        #region private parameters

        /// <summary>
        /// Segment list last passed to Init.
        /// </summary>
        private List<FrequencySegment> _segments;
        /// <summary>
        /// Estimated sweep time in seconds. Init resets and adds to it, and Start uses it to size
        /// the SRQ timeout.
        /// </summary>
        private double estimsweeptime;


        private readonly StringParameter _spGating;
        private readonly TimeParameter _spGatingStart;
        private readonly TimeParameter _spGatingStop;

        #endregion

        protected bool smoothing;
        protected double smoothingFactor;

        protected override void PreInit1()
        {
            EnableSRQ();

            // The preset runs first, so the limit queries below see the instrument in its preset
            // state.
            WriteSafe("SYSTEM:PRESET");

            // FrequencyRange
            string antwort = QueryCommand("SENS:FREQ:START? MIN").Trim();
            FrequencyRange.Min = new FrequencyMagnitude(StringToDecimal(antwort), FrequencyUnit.Hz);
            antwort = QueryCommand("SENS:FREQ:STOP? MAX").Trim();
            FrequencyRange.Max = new FrequencyMagnitude(StringToDecimal(antwort), FrequencyUnit.Hz);

            string opt = QueryCommand("*OPT?");

            foreach (string item in DeviceDetector.ParseOPTString(opt))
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

        public override void Init(List<FrequencySegment> segments)
        {
            _segments = segments;

            // An empty list returns before any command is sent, so the instrument keeps its
            // previous settings.
            if (segments.Count == 0)
            {
                return;
            }

            EnableSRQ();

            WriteSafe("*CLS");

            // Only the first segment sets the measurement. For example, "S21 MLOG" has its space
            // at index 3, which gives val "S21" and format "MLOG".
            string strAntMess = GetParameterValue(segments[0], typeof(SParameter));

            int pos = strAntMess.IndexOf(' ', 0);
            string val = strAntMess.Substring(0, pos).Trim();
            string format = strAntMess.Substring(pos + 1).Trim();

            WriteSafe("CALCULATE1:PARAMETER:DEL:ALL");
            // The measurement is named "my", and Start selects it by that name before reading
            // data.
            WriteSafe("CALCULATE1:PARAMETER:DEFINE my, " + val);
            WriteSafe("CALC1:FORM " + format);
            WriteSafe("DISPLAY:WINDOW1:STATE OFF");
            WriteSafe("DISPLAY:WINDOW1:STATE ON");
            WriteSafe("DISPLAY:WINDOW1:TRACE1:FEED my");
            WriteSafe("INITIATE:CONTINUOUS OFF");

            // Reference-Level
            string strtemp = GetParameterValue(segments[0], "ReferenceLevel");
            // Drops the last two characters, which are the unit, so "-30dB" becomes "-30".
            string reflevel = strtemp.Substring(0, strtemp.Length - 2).Trim();

            WriteSafe("DISP:WIND1:TRAC1:Y:RLEV " + reflevel);
            WriteSafe("DISP:WIND:TRAC:Y:RPOS MAX");

            estimsweeptime = 0;

            if (_spGating.ValueAsString.Equals("ON"))
            {

                // A gated sweep is a single linear sweep, so more than one segment throws before
                // any gating command is sent.
                if (segments.Count != 1)
                {
                    throw new Exception("Only one segment allowed when GATING is ON");
                }


                WriteSafe("SENS:SWE:TYPE LIN");

                foreach (FrequencySegment segment in segments)
                {
                    List<decimal> xVals = segment.GetFrequencies(FrequencyUnit.MHz);

                    WriteSafe(":SENS:SWE:POIN " + xVals.Count);
                    // Start and stop are sent as plain numbers in Hz.
                    WriteSafe(":SENS:FREQ:STAR " + segment.Start.Magnitude.GetValue(FrequencyUnit.Hz));
                    WriteSafe(":SENS:FREQ:STOP " + segment.Stop.Magnitude.GetValue(FrequencyUnit.Hz));

                    // Converts the power to dBm before sending it.
                    WriteSafe(":SOUR:POW " + DoubleToString(new LogMagnitude(GetParameterValue(segment, "PowerLevel")).
                                                 GetValue(LogUnit.dBm)));
                    WriteSafe(":SENS:BAND " + new FrequencyMagnitude(GetParameterValue(segment, "Rbw")).GetValue(
                        FrequencyUnit.Hz));

                    string sweepTime = GetParameterValue(segment, "SweepTime");
                    if (sweepTime == "Auto")
                    {
                        WriteSafe(":SENS:SWE:TIME:AUTO ON");
                    }
                    else
                    {
                        decimal? measTime = new TimeMagnitude(sweepTime).
                            GetValue(TimeUnit.ms);
                        WriteSafe(":SENS:SWE:TIME " + DoubleToString(measTime) + "ms");
                    }

                    FrequencyMagnitude rbw = new FrequencyMagnitude(GetParameterValue(segment, "Rbw"));
                    // Adds the point count divided by the numeric Rbw value, scaled by 1e-6. For
                    // example, 201 points with a value of 100 adds 0.00000201.
                    estimsweeptime += (xVals.Count / (double) rbw.Value.Value) / 1000000; // sec

                    // In this branch gating is on, so the STAT command sends "ON".
                    WriteSafe("CALC:FILT:TIME:STAT " + _spGating.ValueAsString);
                    WriteSafe("CALC:FILT:TIME:STAR " + _spGatingStart.ValueAsString);
                    WriteSafe("CALC:FILT:TIME:STOP " + _spGatingStop.ValueAsString);
                }
            }
            else
            {
                // device has problems with recall if normalisation is on
                // so we delete it here
                
                // some versions of PNA have problems if correction is switched on at a non existing correction data
                // set: 
                bool support_correction_test = true;
                // Correction is checked only when the firmware version allows it. For "A.09.20"
                // the minor part is 9 and 20 is below 22, so the check is skipped. "A.08.x" is
                // skipped too, while "A.09.33" and versions that do not start with "A" are
                // checked. A part that is not numeric makes int.Parse throw.
                string[] version_items = deviceInfo.Version.Split('.');
                if (version_items.Length > 1 && version_items[0] == "A")
                {
                    if (int.Parse(version_items[1]) < 9)
                    {
                        support_correction_test = false;
                    }

                    else if (int.Parse(version_items[1]) == 9)
                    {
                        if (version_items.Length > 2)
                        {
                            if (int.Parse(version_items[2]) < 22)
                            {
                                support_correction_test = false;
                            }
                        }
                    }
                }

                string correctionStatus = "";
                if (support_correction_test)
                {
                    // The correction state is read before correction is switched off, and the last
                    // step uses it to decide whether to switch correction back on.
                    correctionStatus = QueryCommand("CALC:CORR:IND?").Trim();

                    WriteSafe("CALC:CORR OFF");
                }


                // -------------------------------------------------
                WriteSafe("CALC:FILT:TIME:STAT OFF");
                // The old segment table is cleared, so the numbers 1 to n below start from an
                // empty table.
                WriteSafe("SENSE:SEGMENT:DELETE:ALL");

                // Turns on per-segment bandwidth, power and sweep time, so the BWID and POW values
                // sent for each segment take effect.
                WriteSafe("SENS:SEGM:BWID:CONT ON");
                WriteSafe("SENS:SEGM:POW:CONT ON");
                WriteSafe("SENS:SEGM:SWE:TIME:CONT ON");

                int i = 1;

                foreach (FrequencySegment segment in segments)
                {
                    List<decimal> xVals = segment.GetFrequencies(FrequencyUnit.MHz);

                    // The frequency is written in MHz with a "MHZ" suffix, for example 1500
                    // becomes "1500MHZ".
                    String start = DoubleToString(segment.Start.Magnitude.GetValue(FrequencyUnit.MHz)) + "MHZ";
                    String stop = DoubleToString(segment.Stop.Magnitude.GetValue(FrequencyUnit.MHz)) + "MHZ";

                    {
                        String power = GetParameterValue(segment, "PowerLevel");
                        FrequencyMagnitude rbw = new FrequencyMagnitude(
                            GetParameterValue(segment, "Rbw"));
                        TimeMagnitude dwelltime = new TimeMagnitude(GetParameterValue(segment, "DwellTime"));

                        // These sweep commands carry no segment number, so each pass overwrites
                        // the last one, and the last segment's dwell time decides between stepped
                        // and analog sweeping.
                        if (dwelltime.Value > 0)
                        {
                            WriteSafe("SENS:SWE:GEN STEP");
                            WriteSafe("SENS:SWE:DWEL " + DoubleToString(dwelltime.Value) + "s");
                        }
                        else
                        {
                            WriteSafe("SENS:SWE:GEN ANALOG");
                        }

                        // The segment is created before its start, stop, point count, bandwidth
                        // and power are set, and it is then switched on.
                        WriteSafe("SENSE:SEGMENT" + i + ":ADD");
                        WriteSafe("SENSE:SEGMENT" + i + ":FREQUENCY:START " + start);
                        WriteSafe("SENSE:SEGMENT" + i + ":FREQUENCY:STOP " + stop);

                        WriteSafe("SENSE:SEGMENT" + i + ":SWEEP:POINTS " + xVals.Count);

                        WriteSafe("SENSE:SEGMENT" + i + ":BWID " +
                                  DoubleToString(rbw.GetValue(FrequencyUnit.Hz)) + "Hz");
                        WriteSafe("SENSE:SEGMENT" + i + ":POW " + power + "m");

                        WriteSafe("SENSE:SEGMENT" + i + ":STATE ON");

                        i++;
                    }
                }
                // The sweep type is switched to segment only after the whole table is built.
                WriteSafe("SENS:SWE:TYPE SEGMENT");

                {
                    // Adds the instrument's own total sweep time for the segment table to the
                    // estimate.
                    String str_totalsweeptime = QueryCommand("sens:swe:time?");
                    estimsweeptime += StringToDouble(str_totalsweeptime);

                    // Correction is switched back on only if it was checked and the indicator did
                    // not read "NONE".
                    if(support_correction_test && !correctionStatus.Equals("NONE"))
                    {
                      WriteSafe("CALC:CORR ON");
                    }
                }
            }
        }

        public override FrequencyLogMagnitudeItem[] Start(List<FrequencySegment> segments)
        {
            // A null or empty list returns an empty array without talking to the instrument.
            if (segments == null || segments.Count == 0)
            {
                return new FrequencyLogMagnitudeItem[0]; // Leeres Array
            }

            if (_spGating.ValueAsString.Equals("ON"))
            {
                WriteSafe("CALC:TRAN:TIME:STAT OFF");
            }

            

            // Settling for 5 seconds
            SetSRQTimeout(5 + (int)Math.Ceiling(estimsweeptime));

            // Continuous sweeping was turned off in Init, so this runs a single sweep.
            WriteSafe("INIT");

            SetSRQTimeout(10);

            WriteSafe("DISP:WINDOW1:TRACE1:Y:SCALE:AUTO");

            // Only get data of the trace MY
            WriteSafe("CALCULATE1:PARAMETER:SELECT my");

            // Swapped byte order and 32-bit reals match the 4-byte BitConverter.ToSingle reads
            // below.
            WriteSafe("FORMAT:BORD SWAP");
            WriteSafe("FORMAT REAL,32");

            Write("CALCulate:DATA? FDATA");
            // The reply is an IEEE 488.2 definite-length block: '#', one digit n, n digits giving
            // the byte count, then the data. This first read consumes the '#'.
            byte[] array = Read(1);

            array = Read(1);
            ASCIIEncoding aSCII = new ASCIIEncoding();
            // For the header "#3804", dataLen is 3, the next read gives recordLen 804, and
            // numValue is 804 / 4 = 201.
            int dataLen = int.Parse(aSCII.GetString(array)); //length of record-count

            array = Read(dataLen);
            int recordLen = int.Parse(aSCII.GetString(array)); //record-length in bytes

            int numValue = int.Parse(aSCII.GetString(array), CultureInfo.InvariantCulture) / 4; //4 = length of dataformat float, in bytes

            array = Read(recordLen);

            float[] data_array = new float[numValue];

            for (int i = 0; i < numValue; i++)
                data_array[i] = BitConverter.ToSingle(array, i*4);

            // Consumes the single byte that follows the data block.
            array = Read(1);

            // Einheit, in der Messwerte vom Messgerät gemeldet werden
            LogUnit logUnit = GetMeasurementDataUnit();

            // Einheit der Frequenz bei der weiteren Verarbeitung
            FrequencyUnit frequencyUnit = FrequencyUnit.MHz;

            // Liste der übernommenen Messwerte
            List<FrequencyLogMagnitudeItem> list = new List<FrequencyLogMagnitudeItem>();

            // Position in data_array
            int j = 0;

            // Messdaten für die einzelnen Segmente sammeln
            foreach (FrequencySegment segment in segments)
            {
                List<decimal> frequencies = segment.GetFrequencies(frequencyUnit);
                
                foreach (decimal frequency in frequencies)
                {
                    // j moves through data_array across all segments, so each segment's frequency
                    // count must equal the points that Init set for it.
                    LogMagnitude logMag = new LogMagnitude(new decimal?((decimal)data_array[j++]), logUnit);
                    FrequencyMagnitude freqMag = new FrequencyMagnitude(frequency, frequencyUnit);

                    FrequencyLogMagnitudeItem item = new FrequencyLogMagnitudeItem(freqMag, logMag);
                    list.Add(item);
                }

                // The list index and j move together, so start..end covers exactly the items this
                // segment just added, and only those are smoothed.
                if (IsSmoothingEnabled)
                {
                    // Die Daten des betreffenden Segmentes glätten
                    int start = j - frequencies.Count;
                    int end = start + frequencies.Count;
                    Tools.SmoothData(list, start, end, segment, SmoothingParameter);
                }
            }

            return list.ToArray();
        }

        #endregion

    }
}
