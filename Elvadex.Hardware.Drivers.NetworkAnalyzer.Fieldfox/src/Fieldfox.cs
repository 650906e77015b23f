/*
 * Drives a handheld vector network analyzer over VISA, exposing its settings as device parameters
 * and returning a measured trace resampled onto the caller's frequency segments. The constructor
 * builds the parameter list, and PreInit1 resets the instrument, narrows the S-parameter choices
 * to the installed options and sets the frequency limits for the selected model. Init pushes the
 * chosen parameters and the overall sweep span to the instrument and stores the point count in a
 * field. Start reads that field, so Init must run first: it triggers one sweep, decodes the binary
 * trace, and interpolates and optionally smooths it per segment.
 */
using System;
using System.Collections.Generic;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;
using Elvadex.Common;
using Elvadex.Common.Algo;
using Elvadex.Common.Data;
using System.Threading;

namespace Elvadex.Hardware.Drivers.NetworkAnalyzer.Fieldfox
{
    public class Fieldfox : NetworkAnalyzerDriver
    {
        /// <summary>
        /// Display format chosen by the user; Init sends its value to CALC:FORM and uses it to pick
        /// the Y-axis scaling.
        /// </summary>
        StringParameter Format;

        /// <summary>
        /// Kept as a field, not only in the parameter list, so PreInit1 can replace Min and Max
        /// once the model is known.
        /// </summary>
        readonly FrequencyRange _frequencyRange;

        bool preservePreamp;
        /// <summary>
        /// Sweep point count parsed in Init and used by Start to space the frequency axis; it stays
        /// 0 until Init has run.
        /// </summary>
        int points;

        /// <summary>
        /// Declares the supported models and the default parameter set; PreInit1 later adjusts the
        /// S-parameter list and frequency range to the real instrument.
        /// </summary>
        public Fieldfox()
        {
            version = 1.0f;
            manufacturer = "Keysight Technologies";
            models = new StringParameter(new[]
            {
                "N9913A", "N9914A", "N9915A", "N9916A",
                "N9917A", "N9918A", "N9950A", "N9951A", "N9952A", "N9913B", "N9914B", "N9915B", "N9916B",
                "N9917B", "N9918B", "N9950B", "N9951B", "N9952B", "N9953B",

            });

            _interface = CreateInterfaceParameter(true, true, false);
            // Address defaults to "1" and is limited to the ten listed values.
            _address = new StringParameter("1", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9","10" });
            // Wide default limits, read-only for the user; they remain in force if PreInit1
            // matches none of the model prefixes.
            _frequencyRange = new FrequencyRange(null, null, "5kHz", "26GHz")
            {
                IsReadonly = true
            };
            _deviceParameters.Add(_frequencyRange);
            // The default "MLOG" equals FormType.LOGMAG, so a fresh driver measures log magnitude.
            Format = new StringParameter("Format:", "MLOG", new[] {
                FormType.LOGMAG,
                FormType.LINMAG,
                FormType.PHASE,
                FormType.SWR,
            });
            _deviceParameters.Add(Format);

            _deviceParameters.Add(new SParameter("S21", new[] { "S11", "S21", "S12", "S22" }));
            _deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", "0dBm", "-60dBm", "10dBm",
                new[] { "10dBm", "5dBm", "3dBm", "0dBm", "-5dBm", "-10dBm", "-15dBm", "-30dBm", "-40dBm", "-60dBm" }));

            _deviceParameters.Add(new LogMagnitudeParameter("ReferenceLevel", "0dB", "-600dB", "600dB",
                new[] { "20dB", "10dB", "0dB", "-10dB", "-20dB" }));

            _deviceParameters.Add(new FrequencyParameter("IFBW", "100Hz", null, null,
                new[] { "3Hz", "10Hz", "30Hz", "100Hz", "300Hz", "1kHz", "3kHz", "10kHz", "30kHz","100kHz", SpecialValuesEnum.Auto.ToString() }));

            _deviceParameters.Add(new TimeParameter("SweepTime", "Auto", "0.001s", "100s",
                new[] { "Auto", "0.1s", "0.05s", "0.001s" }));

            // Points is a string parameter, but each listed value is numeric, so the
            // Convert.ToInt32 in Init succeeds; the smallest choice, 2, keeps points - 1 in Start
            // at least 1.
            _deviceParameters.Add(new StringParameter("Points", "201", new[] { "2", "101", "201", "401", "601", "801", "1001", "1601", "4001","10001" }));

        }


        protected override void ConfigureConnection(DeviceConnection conn)
        {
            // USB connections use polled service requests; any other interface uses event-driven
            // ones.
            if (_interface.Magnitude.Value.ToString() == "USB")
            {
                conn.SrqMode = DeviceConnection.SRQMode.Polling;
            }
            else
            {
                conn.SrqMode = DeviceConnection.SRQMode.Event;
            }

        }
        protected override void PreInit1()
        {
            EnableSRQ();
            // Reset first so every later setting starts from the instrument's defaults; the 2
            // second sleep gives the reset time to finish before the option query.
            Write("*RST");
            Thread.Sleep(2000);
            string model = Models.ValueAsString;
            var optionArray = DeviceDetector.ParseOPTString(QueryCommand("*OPT?"));

            Console.WriteLine("FieldFox options:");


            // NA records that some network analyzer option exists; NA4 and NA2 record which
            // S-parameter set to offer.
            bool NA = false;
            bool NA4 = false;
            bool NA2 = false;
            foreach (string opt in optionArray)
            {
                // Matching is by substring on each returned option token, so the quoted test is
                // already covered by the unquoted one.
                if (opt.Contains("\"210\"") || opt.Contains("210"))
                {
                    NA = true;
                    NA4 = true;
                }
                if (opt.Contains("\"DST\"") || opt.Contains("DST"))
                {
                    NA = true;
                    NA2 = true;
                }
                if (opt.Contains("\"211\"") || opt.Contains("211"))
                {
                    NA = true;
                    NA2 = true;
                }
            }

            // Without one of the recognized options the instrument cannot be used as a network
            // analyzer and initialization stops with an exception.
            if (!NA)
            {
                throw new Exception("Network Analyzer mode not supported.");
            }
            else
            {
                // When both 210 and 211/DST are present, the full two-port NA2 list is offered.
                if (NA4 && !NA2)
                {
                    _deviceParameters.Remove("S-Parameter");
                    _deviceParameters.Add(new SParameter(SparamType.S21, new[] { SparamType.S11, SparamType.S21 }));

                }
                else if (NA2)
                {
                    _deviceParameters.Remove("S-Parameter");
                    _deviceParameters.Add(new SParameter(SparamType.S21, new[] { SparamType.S11, SparamType.S21, SparamType.S12, SparamType.S22 }));

                   

                }
            }

            #region model
            // Models are matched by prefix in order, and the first match sets both limits; for
            // example a model string starting with N9917B gives 30 kHz to 18 GHz.
            if (model.StartsWith("N9913A"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("30kHz");
                _frequencyRange.Max = new FrequencyMagnitude("4GHz");
            }

            else if (model.StartsWith("N9914A"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("30kHz");
                _frequencyRange.Max = new FrequencyMagnitude("6.5GHz");
            }

            else if (model.StartsWith("N9915A"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("30kHz");
                _frequencyRange.Max = new FrequencyMagnitude("9GHz");
            }

            else if (model.StartsWith("N9916A"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("30kHz");
                _frequencyRange.Max = new FrequencyMagnitude("14GHz");
            }

            else if (model.StartsWith("N9917A"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("30kHz");
                _frequencyRange.Max = new FrequencyMagnitude("18GHz");
            }

            else if (model.StartsWith("N9918A"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("30kHz");
                _frequencyRange.Max = new FrequencyMagnitude("26.5GHz");
            }

            else if (model.StartsWith("N9950A"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("300kHz");
                _frequencyRange.Max = new FrequencyMagnitude("32GHz");
            }

            else if (model.StartsWith("N9951A"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("300kHz");
                _frequencyRange.Max = new FrequencyMagnitude("44GHz");
            }

            else if (model.StartsWith("N9952A"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("300kHz");
                _frequencyRange.Max = new FrequencyMagnitude("50GHz");
            }
            else if (model.StartsWith("N9913B"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("30kHz");
                _frequencyRange.Max = new FrequencyMagnitude("4GHz");

            }

            else if (model.StartsWith("N9914B"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("30kHz");
                _frequencyRange.Max = new FrequencyMagnitude("6.5GHz");
            }

            else if (model.StartsWith("N9915B"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("30kHz");
                _frequencyRange.Max = new FrequencyMagnitude("9GHz");
            }

            else if (model.StartsWith("N9916B"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("30kHz");
                _frequencyRange.Max = new FrequencyMagnitude("14GHz");
            }

            else if (model.StartsWith("N9917B"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("30kHz");
                _frequencyRange.Max = new FrequencyMagnitude("18GHz");
            }

            else if (model.StartsWith("N9918B"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("30kHz");
                _frequencyRange.Max = new FrequencyMagnitude("26.5GHz");
            }

            else if (model.StartsWith("N9950B"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("300kHz");
                _frequencyRange.Max = new FrequencyMagnitude("32GHz");
            }

            else if (model.StartsWith("N9951B"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("300kHz");
                _frequencyRange.Max = new FrequencyMagnitude("44GHz");
            }

            else if (model.StartsWith("N9952B"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("300kHz");
                _frequencyRange.Max = new FrequencyMagnitude("50GHz");
            }
            else if (model.StartsWith("N9953B"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("300kHz");
                _frequencyRange.Max = new FrequencyMagnitude("54GHz");
            }

            #endregion
        }


        /// <summary>
        /// Configures one sweep covering all segments, from the first segment's start to the last
        /// segment's stop; segments must hold at least one entry, since segments[0] throws on an
        /// empty list.
        /// </summary>
        public override void Init(List<FrequencySegment> segments)
        {
           

            string mode = QueryCommand("INST:SEL?");

            // The timeout is raised to 30 only around the mode switch and then set back to 10, the
            // value the other calls here run with.
            if (mode != "NA")
            {
                SetSRQTimeout(30);
                WriteSafe("INST:SEL \"NA\"");    // switch instument to NA mode
                SetSRQTimeout(10);

            }


            /// Get BASIC parameters
            GetParameterValue(segments[0], typeof(SParameter));
            string SParam = GetParameterValue(segments[0], "S-Parameter");
            string Form1 = Format.ValueAsString;


            // -----> basic
            WriteSafe(":CALC:PAR:DEF " + SParam );
            WriteSafe(":CALC:PAR:SEL");

            /// Set format
            
           

            WriteSafe(":CALC:FORM " + Form1);
            // Log magnitude, SWR and phase get fixed per-division and reference-position scaling;
            // linear magnitude keeps whatever scale the instrument already has.
            switch (Form1)
            {
                case FormType.LOGMAG:
                    WriteSafe(":DISP:WIND:TRAC1:Y:PDIV 20");
                    WriteSafe(":DISP:WIND:TRAC1:Y:RPOS 8");
                    break;
                case FormType.SWR:
                    WriteSafe(":DISP:WIND:TRAC1:Y:PDIV 1");
                    WriteSafe(":DISP:WIND:TRAC1:Y:RPOS 0");
                    break;
                case FormType.PHASE:
                    WriteSafe(":DISP:WIND1:TRAC1:Y:PDIV 50");
                    WriteSafe(":DISP:WIND1:TRAC1:Y:RPOS 5");
                    break;
            }

            // ----> set Reference level
            var _refLevel = _deviceParameters.Get<LogMagnitudeParameter>("ReferenceLevel");
            var refLevel = _deviceParameters.GetParameterValueString("ReferenceLevel");
            WriteSafe(":DISP:WIND:TRAC1:Y:RLEV " + _refLevel.Magnitude.Value.ToString());

            // Trace data comes back as 4-byte IEEE floats, which Start relies on when it divides
            // the byte count by 4.
            WriteSafe(":FORM:DATA REAL,32");
            // Swapped byte order sends the floats little-endian, the order Start decodes.
            WriteSafe(":FORM:BORD SWAP");

            // ----> Set number of points

            var points_s = _deviceParameters.GetParameterValueString("Points");
            // Stored in the field because Start needs the count to rebuild the frequency axis,
            // which the binary trace does not carry.
            points = Convert.ToInt32(points_s);

            //-----> Set Power level
            var _powL = _deviceParameters.Get<LogMagnitudeParameter>("PowerLevel");
            WriteSafe("SOUR:POW " + DoubleToString(_powL.Magnitude.Value));

            // -----> set IFBandwith 

            var _ifbwL = _deviceParameters.Get<FrequencyParameter>("IFBW");

            WriteSafe("SENS:BWID " + _ifbwL.Magnitude.ValueInDefaultUnitsAsString);

            // -----> Set sweep time
            if (_deviceParameters.Get("SweepTime").ValueAsString == "Auto")
                WriteSafe("SENS:SWE:TIME 0");
            else
            {
                decimal? _sweepTime = _deviceParameters.Get<TimeParameter>("SweepTime").Magnitude.GetValue(TimeUnit.s);
                WriteSafe("SENS:SWE:TIME " + _sweepTime.ToDotValueString());
            }


            // Only the outer ends of the segment list reach the instrument; gaps between segments
            // are swept too and later dropped by the interpolation in Start.
            decimal? start = segments[0].Start.Magnitude.GetValue(FrequencyUnit.Hz);
            decimal? end = segments[segments.Count - 1].Stop.Magnitude.GetValue(FrequencyUnit.Hz);

            WriteSafe("SENSE:FREQUENCY:START " + DoubleToString(start));
            WriteSafe("SENSE:FREQUENCY:STOP " + DoubleToString(end));
            WriteSafe("SENSE:SWEEP:POIN " + points_s);

            return;

        }


        /// <summary>
        /// Triggers a sweep and returns one item per frequency of each segment, in segment order;
        /// an empty or null list returns an empty array without touching the instrument.
        /// </summary>
        public override FrequencyLogMagnitudeItem[] Start(List<FrequencySegment> segments)
        {
            if (segments == null || segments.Count == 0)
                return new FrequencyLogMagnitudeItem[0];

            // ------> start unit

            SetSRQTimeout(500);
            // The long timeout covers the time the sweep may take to complete before the trace is
            // read; it is reset to 10 afterwards.
            WriteSafe(":INIT:IMM");
            SetSRQTimeout(10);

            Write(":CALC:DATA:FDAT?");
            // The reply is an IEEE 488.2 definite-length block: a leading marker byte, one digit
            // giving the length of the byte count, the byte count, then the data.
            byte[] bb = Read(1);

            // For a header "#3804" this reads 3, then the next three characters as 804, so 804
            // data bytes follow.
            var lengthOflengthString = Convert.ToInt32(bytesToString(Read(1)));
            var lengthString = Convert.ToInt32(bytesToString(Read(lengthOflengthString)));

            var bytes = Read(lengthString);

            // Consumes the bytes that follow the block so they are not left waiting to be read
            // before the next command.
            var bytesNL = Read(2);

            LogUnit unit = GetMeasurementDataUnit();

            FrequencyLogMagnitudeSeries series = new FrequencyLogMagnitudeSeries(FrequencyUnit.Hz, unit);

            decimal? dStart = segments[0].Start.Magnitude.GetValue(FrequencyUnit.Hz);
            decimal? dEnd = segments[segments.Count - 1].Stop.Magnitude.GetValue(FrequencyUnit.Hz);

            decimal? dStartI = dStart;
            // Points are assumed evenly spaced: from 1 MHz to 3 MHz with 201 points the step is 2
            // MHz / 200 = 10 kHz.
            decimal? dStepI = (dEnd-dStart)/(points-1);
            // Each value is a 4-byte float, so 804 bytes give 201 points.
            int len = lengthString / 4;
            
            for (int i = 0; i < len; i++)
            {
                // BitConverter uses the host byte order, little-endian, which FORM:BORD SWAP
                // selects in Init.
                var val = Convert.ToDecimal(BitConverter.ToSingle(bytes, i * 4));
                var xx = Convert.ToDecimal(dStartI);
                series.Add(xx, val);

                dStartI = dStartI + dStepI;
            }

               

            // Repeated adding of a rounded step can miss the stop by a few units in the last digit
            // (a span of 1 over 4 points steps 0.333…, reaching 0.999…), so the last point is
            // forced to exactly the requested stop.
            series.SetX(len - 1, Convert.ToDecimal(dEnd));
                

            FrequencyUnit outUnit = FrequencyUnit.MHz;

            FrequencyAmplitudeInterpolation interpol = new FrequencyAmplitudeInterpolation(series);
            List<FrequencyLogMagnitudeItem> result = new List<FrequencyLogMagnitudeItem>();

            int segCount = 0;

            // Each segment's own frequencies, in MHz, are read from the interpolated trace, so the
            // result length follows the segments, not the instrument's point count.
            foreach (var segment in segments)
            {
                List<decimal> freqs = segment.GetFrequencies(outUnit);

                foreach (var freq in freqs)
                {
                    LogMagnitude logMag = new LogMagnitude(interpol.GetValueForFrequency(new FrequencyMagnitude(freq, outUnit)).Value, unit);
                    FrequencyMagnitude fq = new FrequencyMagnitude(freq, outUnit);
                    result.Add(new FrequencyLogMagnitudeItem(fq, logMag));
                }

                // Smoothing covers only the slice of result added for this segment, from segCount
                // up to segCount + freqs.Count; segCount is advanced only here because it is only
                // read here.
                if (IsSmoothingEnabled)
                {
                    Tools.SmoothData(result, segCount, segCount + freqs.Count, segment, SmoothingParameter);
                    segCount += freqs.Count;
                }
            }

            return result.ToArray();

        }

        /// <summary>
        /// Casts each byte straight to a char, which turns the ASCII digits of the block header
        /// into a string for Convert.ToInt32.
        /// </summary>
        private string bytesToString(byte[] bytes)
        {
            string res = "";

            foreach (byte b in bytes)
            {
                res += (char)b;
            }
            return res;
        }

    }

    /// <summary>
    /// Format tokens written after CALC:FORM; the constructor offers the first four as choices, and
    /// X and R are not among them.
    /// </summary>
    static class FormType
    {
        public const string LOGMAG = "MLOG";
        public const string LINMAG = "MLIN";
        public const string PHASE = "PHASe";        
        public const string SWR = "SWR";
        public const string X = "X";
        public const string R = "R";
    }

    /// <summary>
    /// S-parameter names used to build the SParameter choices that PreInit1 offers, depending on
    /// the installed options.
    /// </summary>
    static class SparamType
    {
        public const string S11 = "S11";
        public const string S12 = "S12";
        public const string S21 = "S21";
        public const string S22 = "S22";
    }
}
