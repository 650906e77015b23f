/*
 * Drives a vector network analyzer over a command link: it sets up a segmented frequency sweep,
 * triggers one sweep, reads the complex trace as a binary block and turns each point into a
 * magnitude, phase, VSWR or impedance-derived value. The constructor registers the parameters the
 * user can choose. PreInit1 presets the instrument and may narrow the frequency range from its
 * option string. Init checks the chosen S-parameter, format and transform, then writes the segment
 * table and display setup and records the frequency of each point and a sweep timeout. Start calls
 * Sparam, which fills the shared complex array, and converts it using those frequencies, so Init
 * must run with the same segments before Start. The three static classes hold the strings that the
 * parameters offer and that the driver compares against.
 */
using Elvadex.Common;
using Elvadex.Common.Algo;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Elvadex.Hardware.Drivers.NetworkAnalyzer.Ceyear3656
{

    /// <summary>
    /// Network-analyzer driver whose per-run state (segments, point frequencies, the last trace and
    /// the sweep timeout) lives in fields written by Init and Sparam and read by Start.
    /// </summary>
    public class Ceyear3656 : NetworkAnalyzerDriver
    {
        private List<FrequencySegment> _segments;
        /// <summary>
        /// Complex trace of the last sweep, one element per point across all segments, replaced on
        /// every Sparam call.
        /// </summary>
        private Complex[] SparamArray;
        /// <summary>
        /// Selected output format; its value is compared by exact text with the FormType strings in
        /// both Init and Start.
        /// </summary>
        private StringParameter Format;
        private readonly StringParameter Transform;
        private readonly SParameter sparamValues;
        /// <summary>
        /// Frequencies in Hz of every point of every segment, in order, rebuilt by Init. Start
        /// indexes it with the same point index as SparamArray.
        /// </summary>
        private List<decimal> frequencies_Whole = new List<decimal>();
        private double pi = Math.PI;
        /// <summary>
        /// Timeout passed to SetSRQTimeout while a sweep runs. It is 60 until Init replaces it with
        /// the queried sweep time rounded up plus 5, so 2.3 becomes 8.
        /// </summary>
        private int sweeptimefromnwa = 60;
        /// <summary>
        /// Reference impedance of 50 + 0j used by every transform in Start.
        /// </summary>
        private Complex R50 = new Complex(50, 0);
        /// <summary>
        /// Read by loadGainPhaseParam; PreInit1 sets it to false before calling that method.
        /// </summary>
        public bool TR_PORT = true;
        /// <summary>
        /// Sets the identity, the address choices and the parameters that Init later reads by name.
        /// </summary>
        public Ceyear3656() : base()
        {
            manufacturer = "CETC41";
            models = new StringParameter(new[] { "AV3656D" });
            _interface = CreateInterfaceParameter(true, true, false);
            _address = new StringParameter("20", new[] {
                                           "1",
                                           "2",
                                           "3",
                                           "4",
                                           "5",
                                           "6",
                                           "7",
                                           "8",
                                           "9",
                                           "10" });
            version = 0.9F;
            // Read-only default range of 300 kHz to 20 GHz. PreInit1 may overwrite Min and Max
            // after it reads the installed options.
            _deviceParameters.Add(new FrequencyRange(null, null, "300kHz", "20GHz")
            { IsReadonly = true});
            _deviceParameters.Add(new CalibrateParameter());
            // Init reads the chosen trace from the first segment only, under the name S-Parameter.
            sparamValues = new SParameter(SparamType.S21,
                                            SparamType.S11,
                                             SparamType.S21,
                                              SparamType.S12,
                                               SparamType.S22);
            sparamValues.AddValueChangedListener(USE_SPARAM_ParameterValueChanged);
            _deviceParameters.Add(sparamValues);

            // Format and Transform go into _specialParameters rather than _deviceParameters. Init
            // and Start read them straight from these fields, not per segment.
            Format = new StringParameter("Format:",
                                                FormType.LOGMAG, new[] {
                                                FormType.LOGMAG,
                                                FormType.LINMAG,
                                                FormType.PHASE,
                                                FormType.VSWR,
                                                FormType.X,
                                                FormType.R,
                                                FormType.G,
                                                FormType.B,
                                                FormType.Cp,
                                                FormType.Cs,
                                                FormType.Lp,
                                                FormType.Ls,
                                                FormType.Rp,
                                                FormType.Rs,
                                                FormType.D,
                                                FormType.Q
                                                 });
            _specialParameters.Add(Format);

            Transform = new StringParameter("Transform:",
                                                         TransformType.NONE, new[] {
                                                         TransformType.NONE,
                                                         TransformType.REFLECTION,
                                                         TransformType.SERIES_THRU,
                                                         TransformType.SHUNT_THRU });
            Transform.AddValueChangedListener(USE_Transform_ParameterValueChanged);
            _specialParameters.Add(Transform);

            // Init reads this per segment under the name PowerLevel and sends it in dBm in the
            // segment table.
            _deviceParameters.Add(new LogMagnitudeParameter("PowerLevel",
                                                                "0dBm",
                                                                "-25dBm",
                                                                "15dBm",
                                                                "10dBm",
                                                                "5dBm",
                                                                "0dBm",
                                                                "-5dBm",
                                                                "-10dBm",
                                                                "-20dBm",
                                                                "-30dBm",
                                                                "-40dBm",
                                                                 SpecialValuesEnum.Auto.ToString()));

            _deviceParameters.Add(new LogMagnitudeParameter("ReferenceLevel",
                                                                "0dB",
                                                                "-500dB",
                                                                "500dB",
                                                                "0dB",
                                                                "-10dB",
                                                                "-20dB",
                                                                "-30dB",
                                                                "-40dB"));

            // Init reads this per segment in Hz and writes it as the field after the point count
            // in each segment group.
            _deviceParameters.Add(new FrequencyParameter("Rbw",
                                                             "100Hz",
                                                             "1Hz",
                                                             "5MHz",
                                                             "1Hz",
                                                             "10Hz",
                                                             "50Hz",
                                                             "100Hz",
                                                             "1kHz",
                                                             "10kHz",
                                                             "100kHz",
                                                             SpecialValuesEnum.Auto.ToString()));
            // Per-segment sweep time; Init sends "Auto" as 0 s.
            _deviceParameters.Add(new TimeParameter("SweepTime",
                                                        "Auto",
                                                        "5s",
                                                        "86440s",
                                                        "Auto",
                                                        "0s",
                                                        "10ms",
                                                        "100ms",
                                                        "1s"));


        }
        /// <summary>
        /// Runs before Init. It presets the instrument with :SYST:PRES and queries *OPT?. For the
        /// two model names it recognizes, it replaces the frequency range. Any other model or
        /// option code keeps the range set in the constructor.
        /// </summary>
        protected override void PreInit1()
        {
            TR_PORT = false;
            EnableSRQ();
            WriteSafe(":SYST:PRES");
            List<string> P = DeviceDetector.ParseOPTString(QueryCommand("*OPT?"));
            string Selected_Model = Models.ValueAsString;
            // A model name that contains a dash is cut before the first dash found within its
            // first eight characters, so "E5071C-280" becomes "E5071C" and the suffix does not
            // affect the switch.
            if (Selected_Model.Contains("-"))
            {
                Selected_Model = Selected_Model.Substring(0, Selected_Model.IndexOf("-", 0, 8));
            }
            switch (Selected_Model)
            {
                case "E5071C":
                    {
                        // Only the first item parsed from the *OPT? reply selects the range. Each
                        // pair of codes maps to the same minimum and maximum.
                        switch (P[0])
                        {
                            case "230":
                            case "430":
                                {
                                    FrequencyRange.Min = new FrequencyMagnitude("9kHz");
                                    FrequencyRange.Max = new FrequencyMagnitude("3GHz");
                                    break;
                                }

                            case "240":
                            case "440":
                                {
                                    FrequencyRange.Min = new FrequencyMagnitude("9kHz");
                                    FrequencyRange.Max = new FrequencyMagnitude("4.5GHz");
                                    break;
                                }

                            case "280":
                            case "480":
                                {
                                    FrequencyRange.Min = new FrequencyMagnitude("9kHz");
                                    FrequencyRange.Max = new FrequencyMagnitude("8.5GHz");
                                    break;
                                }

                            case "235":
                            case "435":
                                {
                                    FrequencyRange.Min = new FrequencyMagnitude("100kHz");
                                    FrequencyRange.Max = new FrequencyMagnitude("3GHz");
                                    break;
                                }

                            case "245":
                            case "445":
                                {
                                    FrequencyRange.Min = new FrequencyMagnitude("100kHz");
                                    FrequencyRange.Max = new FrequencyMagnitude("4.5GHz");
                                    break;
                                }

                            case "285":
                            case "485":
                                {
                                    FrequencyRange.Min = new FrequencyMagnitude("100kHz");
                                    FrequencyRange.Max = new FrequencyMagnitude("8.5GHz");
                                    break;
                                }

                            case "2K5":
                            case "4K5":
                                {
                                    FrequencyRange.Min = new FrequencyMagnitude("300kHz");
                                    FrequencyRange.Max = new FrequencyMagnitude("20GHz");
                                    break;
                                }
                        }

                        break;
                    }

                // This model gets a fixed range without looking at the options.
                case "E5071B":
                    {
                        FrequencyRange.Min = new FrequencyMagnitude("300kHz");
                        FrequencyRange.Max = new FrequencyMagnitude("8.5GHz");
                        break;
                    }
            }
            loadGainPhaseParam();
        }

        /// <summary>
        /// When TR_PORT is false, replaces the S-Parameter entry in _deviceParameters with a new
        /// SParameter that has the same choices.
        /// </summary>
        private void loadGainPhaseParam()
        {
            if (!TR_PORT)
            {
                _deviceParameters.Remove("S-Parameter");
                _deviceParameters.Add(new SParameter(SparamType.S21,
                                            SparamType.S11,
                                             SparamType.S21,
                                              SparamType.S12,
                                               SparamType.S22));
            }
        }

        private void USE_Transform_ParameterValueChanged(IDeviceParameter parameter)
        {
            string value = ((StringParameter)parameter).ValueAsString;
        }

        private void USE_SPARAM_ParameterValueChanged(IDeviceParameter parameter)
        {
            string value = ((StringParameter)parameter).ValueAsString;
        }

        /// <summary>
        /// Stores the segments and throws on inconsistent S-parameter, format and transform
        /// combinations. It then builds and writes the segment table, reads back the total sweep
        /// time, and sets the trace, format, reference level and binary output. An empty list
        /// returns before anything is sent, so frequencies_Whole and the timeout keep their values
        /// from the previous call.
        /// </summary>
        public override void Init(List<FrequencySegment> segments)
        {
            _segments = segments;
            if (segments.Count == 0)
            {
                return;
            }
            string s_param = GetParameterValue(segments[0], "S-Parameter");
            string format = Format.ValueAsString;
            string transform = Transform.ValueAsString;
            // Without a transform, VSWR needs S11 or S22. Reflection needs S11 or S22. The two
            // thru transforms need S21 or S12. No transform allows LOGMAG or VSWR, since Start
            // computes no value for those formats once a transform is active.
            if (transform == TransformType.NONE && format == FormType.VSWR)
            {
                if (s_param == SparamType.S12 || s_param == SparamType.S21)
                {
                    throw new System.Exception("Invalid Parameter configuration -> VSWR is not possible with S12 or with S21");
                }
            }
            if (transform == TransformType.REFLECTION)
            {
                if (s_param == SparamType.S12 || s_param == SparamType.S21 || format == FormType.LOGMAG || format == FormType.VSWR)
                {
                    throw new System.Exception("Invalid Parameter configuration -> Reflection is not possible with S12 or S21 or with LOGMAG or VSWR format");
                }
            }
            if (transform == TransformType.SHUNT_THRU || transform == TransformType.SERIES_THRU)
            {
                if (s_param == SparamType.S11 || s_param == SparamType.S22 || format == FormType.LOGMAG || format == FormType.VSWR)
                {
                    throw new System.Exception("Invalid Parameter configuration -> Shunt thru/Series through is not possible with S11 or S22 or with LOGMAG or VSWR format");
                }
            }

            EnableSRQ();
            WriteSafe("*CLS");
            WriteSafe(":DISP:SPL D1");
            WriteSafe(":INIT1:CONT ON");
            // Instrument format mnemonic for the five formats that have one. Every other format
            // keeps the log-magnitude default, as Start derives those values itself from the
            // complex data.
            string format_type = "MLOGarithmic";
            switch (format)
            {
                case FormType.LOGMAG:
                    {
                        format_type = "MLOGarithmic";
                        break;
                    }

                case FormType.LINMAG:
                    {
                        format_type = "MLINear";
                        break;
                    }

                case FormType.PHASE:
                    {
                        format_type = "PHASe";
                        break;
                    }

                case FormType.VSWR:
                    {
                        format_type = "SWR";
                        break;
                    }

                case FormType.X:
                    {
                        format_type = "SMIT";
                        break;
                    }
            }
            // Collects one group of six comma-led fields per segment: start and stop in Hz, point
            // count, Rbw in Hz, power in dBm and sweep time in s. A start of 1 MHz is written as
            // 1.000000E+006.
            StringBuilder sb = new StringBuilder();
            sb.Remove(0, sb.Length);
            // The invariant culture keeps the decimal separator a dot whatever the host's locale.
            NumberFormatInfo numberFormatInfo = CultureInfo.InvariantCulture.NumberFormat;
            frequencies_Whole.Clear();
            foreach (var segment in segments)
            {
                // The MHz list is used only for its count, which must match the number of Hz
                // frequencies appended below.
                List<decimal> frequencies = segment.GetFrequencies(FrequencyUnit.MHz);
                // Frequencies in Hz of this Init's segments; the list is cleared above. Start uses
                // index i into this list to find each point's frequency.
                frequencies_Whole.AddRange(segment.GetFrequencies(FrequencyUnit.Hz));
                var start = segment.Start.Magnitude.GetValue(FrequencyUnit.Hz);
                var stop = segment.Stop.Magnitude.GetValue(FrequencyUnit.Hz);
                var step = segment.Step.Magnitude.GetValue(FrequencyUnit.Hz);
                var powerLevel = new LogMagnitude(GetParameterValue(segment, "PowerLevel")).GetValue(LogUnit.dBm);
                var rbw = new FrequencyMagnitude(GetParameterValue(segment, "Rbw")).GetValue(FrequencyUnit.Hz);
                sb.Append("," + String.Format(numberFormatInfo, "{0:E}", start) + ","
                             + String.Format(numberFormatInfo, "{0:E}", stop) + ","
                             + frequencies.Count + ",");
                sb.Append(String.Format(numberFormatInfo, "{0:E}", rbw) + ",");
                sb.Append(String.Format(numberFormatInfo, "{0}", powerLevel) + ",");
                string sw = GetParameterValue(segment, "SweepTime");
                // "Auto" is sent as a sweep time of 0 s. Any other value is converted to seconds,
                // e.g. "100ms" becomes 1.000000E-001.
                decimal? sweepTimeS = sw == "Auto" ? (decimal?)0 : new TimeMagnitude(sw).GetValue(TimeUnit.s);
                sb.Append(String.Format(numberFormatInfo, "{0:E}", sweepTimeS) ?? "");
            }
            WriteSafe(":SENS1:SWE:TYPE SEGM");
            WriteSafe(":FORM:DATA ASCII");
            // The fixed leading fields are followed by the segment count and then the groups built
            // above, one per segment.
            Write(":SENS1:SEGM:DATA 5,0,1,1,0,1," + segments.Count + sb.ToString());
            // The instrument's sweep time for the whole table becomes the SRQ timeout that Sparam
            // uses.
            double sweep = DeviceDriver.StringToDouble(QueryCommand(":SENS1:SEGM:SWE:TIME?"));
            sweeptimefromnwa = (int)System.Math.Ceiling(sweep) + 5;
            WriteSafe(":CALC1:PAR1:DEF " + s_param);
            WriteSafe(":CALC1:PAR1:SEL");
            WriteSafe(":CALC1:FORM " + format_type);
            // The reference level comes from the first segment only and is written with a dot as
            // decimal separator.
            var refLevel = new LogMagnitude(GetParameterValue(segments[0], "ReferenceLevel")).GetValue(LogUnit.dBm);
            WriteSafe(":DISP:WIND1:TRAC1:Y:RLEV " + refLevel.ToDotValueString());
            // The scale and reference position are set only for these three formats. The case
            // labels are the literal values of FormType.LOGMAG, VSWR and PHASE and must change
            // with them.
            switch (format)
            {
                case "Log Mag":
                    WriteSafe(":DISP:WIND1:TRAC1:Y:PDIV 20");
                    WriteSafe(":DISP:WIND1:TRAC1:Y:RPOS 8");
                    break;
                case "VSWR":
                    WriteSafe(":DISP:WIND1:TRAC1:Y:PDIV 1");
                    WriteSafe(":DISP:WIND1:TRAC1:Y:RPOS 0");
                    break;
                case "Phase":
                    WriteSafe(":DISP:WIND1:TRAC1:Y:PDIV 50");
                    WriteSafe(":DISP:WIND1:TRAC1:Y:RPOS 5");
                    break;
            }
            // Sets up the binary transfer that Sparam parses: 4-byte floats with the byte order
            // swapped, which BitConverter then reads in host byte order. Triggering moves to the
            // bus, so sweeps start from the :TRIG:SING sent in Sparam, and :ABORT stops the
            // continuous sweeping switched on above.
            WriteSafe(":FORM:BORD SWAP");
            WriteSafe(":FORM:DATA REAL32");
            WriteSafe(":TRIG:SOUR BUS");
            WriteSafe(":ABORT");
        }
        /// <summary>
        /// Takes one sweep through Sparam and converts each complex point according to Format and
        /// Transform. It then pairs the results with the segments' frequencies in MHz and smooths
        /// each segment if smoothing is enabled. Null or empty segments return an empty array
        /// without triggering a sweep.
        /// </summary>
        public override FrequencyLogMagnitudeItem[] Start(List<FrequencySegment> segments)
        {
            // Unit attached to every reading. Only plain LOGMAG reports dBm; every other result,
            // such as phase, ohms or farads, is carried as dB.
            LogUnit unit = LogUnit.dB;
            if (segments == null || segments.Count == 0)
            {
                return new FrequencyLogMagnitudeItem[0];
            }
            Sparam(segments);

            // One reading per point read. A format with no branch below leaves its readings at 0.
            double[] readings = new double[SparamArray.Length];
            string format = Format.ValueAsString;
            string transform = Transform.ValueAsString;
            if (transform == TransformType.NONE)
            {
                if (format == FormType.LOGMAG)
                {
                    for (int i = 0; i < SparamArray.Length; i++)
                    {
                        // MagnitudeLog and the other conversions here are narrowed to float before
                        // being stored as double.
                        readings[i] = (float)(SparamArray[i].MagnitudeLog());
                    }
                    unit = LogUnit.dBm;

                }
                if (format == FormType.LINMAG)
                {
                    for (int i = 0; i < SparamArray.Length; i++)
                    {
                        readings[i] = (float)(SparamArray[i].Magnitude);
                    }
                }
                if (format == FormType.PHASE)
                {
                    for (int i = 0; i < SparamArray.Length; i++)
                    {
                        readings[i] = (float)(SparamArray[i].PhaseDegree());
                    }
                }
                // VSWR is (1 + |S|) / (1 − |S|). |S| = 0.2 gives 1.2 / 0.8 = 1.5, and |S| = 1
                // divides by zero.
                if (format == FormType.VSWR)
                {
                    float magnitude = 0.0F;
                    for (int i = 0; i < SparamArray.Length; i++)
                    {
                        magnitude = (float)(SparamArray[i].Magnitude);
                        readings[i] = (1 + magnitude) / (1 - magnitude);
                    }
                }
            }
            // Each transform builds an impedance Za from the S value, R50 and the factor 2, and
            // sets the admittance Ya to its reciprocal. The format then picks a part of Za or Ya,
            // or a value derived from the point's frequency in Hz.
            if (transform != TransformType.NONE)
            {
                Complex Za = new Complex();
                Complex Ya = new Complex();
                Complex A = new Complex();
                Complex B = new Complex();
                Complex one = new Complex();

                for (int i = 0; i < SparamArray.Length; i++)
                {
                    // The frequency comes from frequencies_Whole at the same index, so Init must
                    // have been called with these segments. A sweep with more points than that
                    // list throws.
                    double Frequency = System.Convert.ToDouble(frequencies_Whole[i]);
                    if (transform == TransformType.REFLECTION)
                    {
                        A = one + SparamArray[i];
                        B = one - SparamArray[i];
                        Za = R50 * (A / B);
                        Ya = one / Za;
                    }
                    if (transform == TransformType.SERIES_THRU)
                    {
                        A = SparamArray[i];
                        B = one - SparamArray[i];
                        Za = R50 * (new Complex(2, 0)) * (B / A);
                        Ya = one / Za;
                    }

                    if (transform == TransformType.SHUNT_THRU)
                    {
                        A = SparamArray[i];
                        B = one - SparamArray[i];
                        Za = R50 / (new Complex(2, 0)) * (A / B);
                        Ya = one / Za;
                    }
                    if (format == FormType.LINMAG)
                    {
                        readings[i] = Za.Magnitude;
                    }
                    if (format == FormType.PHASE)
                    {
                        readings[i] = Za.PhaseDegree();
                    }
                    if (format == FormType.X)
                    {
                        readings[i] = Za.Imaginary;
                    }
                    if (format == FormType.R || format == FormType.Rs)
                    {
                        readings[i] = Za.Real;
                    }
                    if (format == FormType.B)
                    {
                        readings[i] = Ya.Imaginary;
                    }
                    if (format == FormType.G)
                    {
                        readings[i] = Ya.Real;
                    }
                    if (format == FormType.Cs)
                    {
                        // Series capacitance is C = -1/(2πf·X), with f in Hz, as a capacitor's
                        // reactance is negative. A reactance of zero divides by zero.
                        readings[i] = -1 / (2 * pi * Frequency * Za.Imaginary);
                    }
                    // Cp is B/(2πf). A susceptance of 0.0628 S at 1 GHz gives 1e-11 F, which is 10
                    // pF.
                    if (format == FormType.Cp)
                    {
                        readings[i] = Ya.Imaginary / (2 * pi * Frequency);
                    }
                    if (format == FormType.Lp)
                    {
                        // Parallel inductance is L = -1/(2πf·B), as an inductor's susceptance is
                        // negative.
                        readings[i] = -1 / (2 * pi * Frequency * Ya.Imaginary);
                    }
                    // Ls is X/(2πf). A reactance of 62.83 Ω at 1 GHz gives 1e-8 H, which is 10 nH.
                    if (format == FormType.Ls)
                    {
                        readings[i] = Za.Imaginary / (2 * pi * Frequency);
                    }
                    // Rp is the reciprocal of the conductance, Q is |B/G| and D is 1/Q. G = 0 with
                    // nonzero B makes Rp and Q infinite and D zero.
                    if (format == FormType.Rp)
                    {
                        readings[i] = 1 / (Ya.Real);
                    }
                    if (format == FormType.Q)
                    {
                        readings[i] = Math.Abs(Ya.Imaginary / Ya.Real);
                    }
                    if (format == FormType.D)
                    {
                        readings[i] = 1 / Math.Abs(Ya.Imaginary / Ya.Real);
                    }

                }
            }
            // Readings are used in segment order through the running index j, so the segments'
            // point counts must add up to no more than the number of points read.
            FrequencyUnit gainUnit = FrequencyUnit.MHz;
            var result = new List<FrequencyLogMagnitudeItem>();
            int j = 0;
            foreach (var segment in segments)
            {
                List<decimal> frequencies = segment.GetFrequencies(gainUnit);
                foreach (decimal freq in frequencies)
                {
                    var gain = new LogMagnitude((decimal)readings[j++], unit);
                    var frequency = new FrequencyMagnitude(freq, gainUnit);
                    result.Add(new FrequencyLogMagnitudeItem(frequency, gain));
                }
                // Smooths only the items just added for this segment. After a 201-point segment, a
                // second segment of 101 points spans indexes 201 to 302.
                if (IsSmoothingEnabled)
                {
                    var startIndex = j - frequencies.Count;
                    Tools.SmoothData(result, startIndex, startIndex + frequencies.Count, segment, SmoothingParameter);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Triggers a single sweep, waiting up to sweeptimefromnwa, then fetches the complex trace
        /// as a definite-length binary block and stores it in SparamArray. It depends on Init
        /// having set the data format and bus triggering.
        /// </summary>
        public void Sparam(List<FrequencySegment> segments)
        {
            // The long timeout covers the sweep, and it drops back to 10 before the data query.
            SetSRQTimeout(sweeptimefromnwa);
            WriteSafe(":TRIG:SING");
            SetSRQTimeout(10);

            Write(":CALC1:DATA:SDAT?");
            // The first two bytes are the block's '#' and its digit count. The next six are read
            // as the byte length, so the header must have six length digits.
            byte[] data = Read(2);

            data = Read(6);
            string lengthString = new ASCIIEncoding().GetString(data);
            var length = int.Parse(lengthString, CultureInfo.InvariantCulture);

            // Each point is two 4-byte floats, real then imaginary, so 1608 bytes give 201 points.
            int pointCount = length / 2 / 4;
            data = Read(length);

            SparamArray = new Complex[pointCount];
            float[] real = new float[pointCount];
            float[] img = new float[pointCount];
            for (int i = 0; i < pointCount; i++)
            {
                real[i] = BitConverter.ToSingle(data, i * 8);
                img[i] = BitConverter.ToSingle(data, 4 + i * 8);
                SparamArray[i] = new Complex(real[i], img[i]);
            }
            // Reads the byte that follows the block, so it is not taken as the start of the next
            // reply.
            data = Read(1);

        }
    }

    /// <summary>
    /// Format names offered by the Format parameter. Init's display switch compares against the
    /// same literal text.
    /// </summary>
    internal static class FormType
    {
        public const string LOGMAG = "Log Mag";
        public const string LINMAG = "Lin Mag";
        public const string PHASE = "Phase";
        public const string VSWR = "VSWR";
        public const string X = "X";
        public const string R = "R";
        public const string G = "G";
        public const string B = "B";
        public const string Cp = "Cp";
        public const string Cs = "Cs";
        public const string Lp = "Lp";
        public const string Ls = "Ls";
        public const string Rp = "Rp";
        public const string Rs = "Rs";
        public const string D = "D";
        public const string Q = "Q";

    }
    /// <summary>
    /// Trace names sent unchanged in :CALC1:PAR1:DEF and compared in Init's checks.
    /// </summary>
    internal static class SparamType
    {
        public const string S11 = "S11";
        public const string S12 = "S12";
        public const string S21 = "S21";
        public const string S22 = "S22";
    }

    /// <summary>
    /// Transform names shown to the user. With NONE, Start handles only the LOGMAG, LINMAG, PHASE
    /// and VSWR formats.
    /// </summary>
    internal static class TransformType
    {
        public const string NONE = "None";
        public const string REFLECTION = "Reflection";
        public const string SHUNT_THRU = "Shunt through";
        public const string SERIES_THRU = "Series through";
    }
}
