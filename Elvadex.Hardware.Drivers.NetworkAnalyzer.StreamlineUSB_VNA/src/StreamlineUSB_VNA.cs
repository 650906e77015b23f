/*
 * Drives a network analyzer over SCPI: the constructor registers the user parameters, PreInit1
 * presets the instrument and sets the frequency limits for the detected model, Init checks the
 * format and transform choices and loads a segmented sweep, and Start triggers one sweep and turns
 * the returned complex S-parameter data into frequency and value pairs. Init must run before
 * Start, because it stores the sweep-time timeout, switches the data transfer to binary and puts
 * the trigger in manual mode, all of which Sparam depends on. SparamArray is the state shared
 * between Sparam, which fills it, and Start, which reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elvadex.Common.Data;
using Elvadex.Common.Algo;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Visa;
using System.Globalization;


#pragma warning disable 1591
namespace Elvadex.Hardware.Drivers.NetworkAnalyzer.StreamlineUSB_VNA
{
    /// <summary>
    /// Display strings for the Format parameter; Init and Start compare Format.ValueAsString
    /// against these exact texts, so they must match the choices given to the parameter.
    /// </summary>
    internal static class FormType
    {
        public const string LOGMAG = "Log Mag";
        public const string LINMAG = "Lin Mag";
        public const string PHASE = "Phase";
        public const string VSWR = "VSWR";
        public const string X = "X";
        public const string R = "R";
    }

    /// <summary>
    /// S-parameter names as returned by GetParameterValue for "S-Parameter"; Init uses them to
    /// reject combinations and passes the chosen one into the measurement definition.
    /// </summary>
    internal static class SparamType
    {
        public const string S11 = "S11";
        public const string S12 = "S12";
        public const string S21 = "S21";
        public const string S22 = "S22";
    }

    /// <summary>
    /// Display strings for the Transform parameter, compared verbatim in Init and Start to pick the
    /// validation rule and the impedance formula.
    /// </summary>
    internal static class TransformType
    {
        public const string NONE = "None";
        public const string REFLECTION = "Reflection";
        public const string SHUNT_THRU = "Shunt through";
        public const string SERIES_THRU = "Series through";
    }


    public class StreamlineUSB_VNA : NetworkAnalyzerDriver
    {
       #region Fields

        /// <summary>
        /// Segments from the last Init call, stored even when the list is empty.
        /// </summary>
        private List<FrequencySegment> _segments;
        /// <summary>
        /// Complex trace data from the last sweep, one entry per measured point across all segments
        /// in order; written by Sparam and read by Start.
        /// </summary>
        private Complex[] SparamArray;
        /// <summary>
        /// 50 + 0j, the reference impedance used by the reflection, shunt and series impedance
        /// formulas in Start.
        /// </summary>
        private Complex R50 = new Complex(50, 0);
        private StringParameter Format;
        private StringParameter Transform;
        /// <summary>
        /// Init throws when the summed point count of all segments reaches this value, so 100002
        /// points pass and 100003 do not.
        /// </summary>
        private readonly int maxPoints = 100003;
        private int sumSweepPoints;
        /// <summary>
        /// Timeout passed to SetSRQTimeout while a sweep runs; Init replaces this starting value
        /// with one derived from the instrument's reported sweep time.
        /// </summary>
        private int sweeptimefromnwa = 60;
        #endregion



        #region base implementation
        /// <summary>
        /// Registers the parameters in the order they appear to the user; Format and Transform are
        /// also kept as fields so Init and Start can read their current values directly.
        /// </summary>
        public StreamlineUSB_VNA() : base()
        {
            
            manufacturer = "Keysight Technologies";
            models = new StringParameter(new[] { "P5000A", "P5001A", "P5002A", "P5003A", "P5004A", "P5005A", "P5006A", "P5007A", "P5008A", "P9370A", "P9371A", "P9372A", "P9373A", "P9374A", "P9375A", "P9370B", "P9371B", "P9372B", "P9373B", "P9374B", "P9375B", "P9377B" });
            this._interface = new EnumParameter<Interfaces>(Interfaces.TCPIP, (Interfaces.TCPIP).ToString());
            _address = new StringParameter("localhost", new[] { "localhost" });
            version = 1.10f;
            //Fix. Min und Max von der FrequencyRange holen, im PreInit initialisiert
            this._deviceParameters.Add(new FrequencyRange(null, null, "5Hz", "18GHz") { IsReadonly = true });
            this._deviceParameters.Add(new CalibrateParameter());
            this._deviceParameters.Add(new SParameter("S21", "S11", "S21", "S12", "S22"));
            Format = new StringParameter("Format:", "Log Mag", new[] { FormType.LOGMAG, FormType.LINMAG, FormType.PHASE, FormType.VSWR });
            this._deviceParameters.Add(Format);
            Transform = new StringParameter("Transform:", "None", new[] { TransformType.NONE, TransformType.REFLECTION, TransformType.SERIES_THRU, TransformType.SHUNT_THRU });
            this._deviceParameters.Add(Transform);
            this._deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", "0dBm", "-55dBm", "10dBm", "10dBm", "5dBm", "0dBm", "-5dBm", "-10dBm", "-20dBm", "-30dBm", "-40dBm", "-50dBm", SpecialValuesEnum.Auto.ToString()));
            this._deviceParameters.Add(new FrequencyParameter("IFBW", "100Hz", null, null, "1Hz", "10Hz", "50Hz", "100Hz", "1kHz", "10kHz", "100kHz", SpecialValuesEnum.Auto.ToString()));
        }

        
        /// <summary>
        /// Presets the instrument and narrows the frequency range to the limits of the detected
        /// model.
        /// </summary>
        protected override void PreInit1()
        {
            EnableSRQ();

            // Preset puts the instrument into a known state before any setting is loaded.
            WriteSafe(":SYST:PRES");
       
            DeviceDetector.ParseOPTString(this.QueryCommand("*OPT?"));
            var model = Models.ValueAsString;
            // Drops everything from the first dash on, so a model such as "P5004A-200" matches the
            // "P5004A" case below; the dash is only searched for in the first eight characters.
            if (model.Contains("-"))
            {
                model = model.Substring(0, model.IndexOf("-", 0, 8));
            }
                
            // Each model sets its own minimum and maximum; a model with no case leaves the range
            // unchanged.
            switch (model)
            {
                case "P5000A":
                    base.FrequencyRange.Min = new FrequencyMagnitude("9kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("4.5GHz");
                    break;
                case "P5001A":
                    base.FrequencyRange.Min = new FrequencyMagnitude("9kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("6.5GHz");
                    break;
                case "P5002A":
                    base.FrequencyRange.Min = new FrequencyMagnitude("9kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("9GHz");
                    break;
                case "P5003A":
                    base.FrequencyRange.Min = new FrequencyMagnitude("9kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("14GHz");
                    break;
                case "P5004A":
                    base.FrequencyRange.Min = new FrequencyMagnitude("9kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("20GHz");
                    break;
                case "P5005A":
                    base.FrequencyRange.Min = new FrequencyMagnitude("100kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("26.5GHz");
                    break;
                case "P5006A":
                    base.FrequencyRange.Min = new FrequencyMagnitude("100kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("32GHz");
                    break;
                case "P5007A":
                    base.FrequencyRange.Min = new FrequencyMagnitude("100kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("44GHz");
                    break;
                case "P5008A":
                    base.FrequencyRange.Min = new FrequencyMagnitude("100kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("53GHz");
                    break;
                case "P9370A":
                    base.FrequencyRange.Min = new FrequencyMagnitude("300kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("4.5GHz");
                    break;
                case "P9371A":
                    base.FrequencyRange.Min = new FrequencyMagnitude("300kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("6.5GHz");
                    break;
                case "P9372A":
                    base.FrequencyRange.Min = new FrequencyMagnitude("300kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("9GHz");
                    break;
                case "P9373A":
                    base.FrequencyRange.Min = new FrequencyMagnitude("300kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("14GHz");
                    break;
                case "P9374A":
                    base.FrequencyRange.Min = new FrequencyMagnitude("300kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("20GHz");
                    break;
                case "P9375A":
                    base.FrequencyRange.Min = new FrequencyMagnitude("300kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("26.5GHz");
                    break;
                case "P9370B":
                    base.FrequencyRange.Min = new FrequencyMagnitude("9kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("4.5GHz");
                    break;
                case "P9371B":
                    base.FrequencyRange.Min = new FrequencyMagnitude("9kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("6.5GHz");
                    break;
                case "P9372B":
                    base.FrequencyRange.Min = new FrequencyMagnitude("9kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("9GHz");
                    break;
                case "P9373B":
                    base.FrequencyRange.Min = new FrequencyMagnitude("9kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("14GHz");
                    break;
                case "P9374B":
                    base.FrequencyRange.Min = new FrequencyMagnitude("9kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("20GHz");
                    break;
                case "P9375B":
                    base.FrequencyRange.Min = new FrequencyMagnitude("100kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("26.5GHz");
                    break;
                case "P9377B":
                    base.FrequencyRange.Min = new FrequencyMagnitude("100kHz");
                    base.FrequencyRange.Max = new FrequencyMagnitude("44GHz");
                    break;
                default:
                    break;
            }
            return;
        }
        /// <summary>
        /// Validates the format/transform/S-parameter combination, then builds and sends the
        /// segment table, reads back the total sweep time and leaves the instrument waiting for a
        /// manual trigger.
        /// </summary>
        public override void Init(List<FrequencySegment> segments)
        {

            // check if init is allowed (user configuration)
            var p = segments.Count > 0 ? GetParameterValue(segments[0], "S-Parameter") : null;
            var f = Format.ValueAsString;
            var t = Transform.ValueAsString;
            // Validation runs before the empty-segment return, with p null when there are no
            // segments, so only format and transform then decide whether it throws.
            if (t == TransformType.NONE && f == FormType.VSWR)
            {
                if (p == SparamType.S12 || p == SparamType.S21)
                {
                    throw new Exception("Invalid Parameter configuration -> VSWR is not possible with S12 or with S21");
                }
            }
            if (t == TransformType.REFLECTION)
            {
                if (p == SparamType.S12 || p == SparamType.S21|| f == FormType.LOGMAG || f == FormType.VSWR)
                {
                    throw new Exception("Invalid Parameter configuration -> Reflection is not possible with S12 or S21 or with LOGMAG or VSWR format");
                }
            }
            if (t == TransformType.SHUNT_THRU || t == TransformType.SERIES_THRU)
            {
                if (p == SparamType.S11 || p == SparamType.S22 || f == FormType.LOGMAG || f == FormType.VSWR)
                {
                    throw new Exception("Invalid Parameter configuration -> Shunt thru/Series through is not possible with S11 or S22 or with LOGMAG or VSWR format");
                }
            }




            _segments = segments;
            // With no segments nothing is sent, and Start then returns an empty result.
            if (segments.Count == 0) return;
            new ASCIIEncoding();
            EnableSRQ();

            WriteSafe("*CLS");

            WriteSafe(":DISP:SPL 1");
            WriteSafe(":INIT1:CONT ON");
            

            // Instrument format keyword; the switch below replaces it for each of the four formats
            // the Format parameter offers.
            string Mform = "MLOGarithmtic";

            switch (f)
            {
                case FormType.LOGMAG:
                    Mform = "MLOGarithmic";
                    break;
                case FormType.LINMAG:
                    Mform = "MLINear";
                    break;
                case FormType.PHASE:
                    Mform = "PHASe";
                    break;
                            case FormType.VSWR:
                    Mform = "SWR";
                    break;
                default:
                    break;
            }   
            
            // The measurement name 'CH1_S11' is fixed; the S-parameter actually measured is the
            // one in p, taken from the first segment.
            WriteSafe(":CALCulate1:PARameter:DEFine 'CH1_S11'," + p + ",1");
            WriteSafe(":CALCulate1:PARameter:SELect 'CH1_S11'");
            WriteSafe(":CALCulate1:FORMat " + Mform);
            WriteSafe(":DISPlay:WINDow1:STATe ON");
            WriteSafe(":DISPlay:WINDow1:TRACe1:FEED 'CH1_S11'");


            var sgmtListBuilder = new System.Text.StringBuilder();
            sgmtListBuilder.Remove(0, sgmtListBuilder.Length);
            var numberFormatInfo = CultureInfo.InvariantCulture.NumberFormat;
            sumSweepPoints = 0;
            // Each segment adds ",1,<points>,<start Hz>,<stop Hz>,<IFBW Hz>,0,<power dBm>"; for
            // example 10 points from 1 MHz to 10 MHz at 100 Hz IFBW and 0 dBm gives
            // ",1,10,1.000000E+006,1.000000E+007,1.000000E+002,0,0".
            foreach (FrequencySegment s in segments)
            {

                // The point count comes from the frequency list, so it matches the number of
                // values Start later assigns to this segment.
                var freqs = s.GetFrequencies(FrequencyUnit.MHz);
                var start = s.Start.Magnitude.GetValue(FrequencyUnit.Hz);
                var stop = s.Stop.Magnitude.GetValue(FrequencyUnit.Hz);
                var step = s.Step.Magnitude.GetValue(FrequencyUnit.Hz);
                // Power and IFBW are read per segment, which is why the per-segment bandwidth and
                // power controls are switched on below.
                var powerLvl = new LogMagnitude(GetParameterValue(s, "PowerLevel")).GetValue(LogUnit.dBm);
                var ifBand = new FrequencyMagnitude(GetParameterValue(s, "IFBW")).GetValue(FrequencyUnit.Hz);
                int swpDelay = 0;
                // Invariant culture keeps the decimal point a dot whatever the machine locale is.
                sgmtListBuilder.Append(",1," + freqs.Count.ToString() + "," + string.Format(numberFormatInfo, "{0:E}", start) + "," + string.Format(numberFormatInfo, "{0:E}", stop) + ",");
                sgmtListBuilder.Append(string.Format(numberFormatInfo, "{0:E}", ifBand) + ",");
                sgmtListBuilder.Append(swpDelay.ToString() + ",");
                sgmtListBuilder.Append(string.Format(numberFormatInfo, "{0}", powerLvl));
                sumSweepPoints += freqs.Count;
            }
            if (maxPoints <= sumSweepPoints) throw (new Exception(String.Format("Device only allows maximal {0} measure points for one sweep (all segments together). The acutal measure generated by the user settings would be {1}. Unable to continue. Please decrease measure points by modifying the segments.", maxPoints, sumSweepPoints)));
            // These two controls make the instrument take IFBW and power from each segment row
            // instead of using one global value.
            WriteSafe(":SENS1:SEGMent:BWIDth:CONTrol ON");
            WriteSafe(":SENS1:SEGMent:POWer:CONTrol ON");
            WriteSafe(":SENS1:SWE:TYPE SEGM");

            // format the output
            WriteSafe(":FORM:DATA ASCII");
            //setup for frequecy segments
            WriteSafe(":SENS1:SEGM:LIST SSTOP ," + segments.Count.ToString() + sgmtListBuilder.ToString());
            // The data format is still ASCII at this point, so the reply is text that
            // StringToDouble can parse; binary transfer is switched on only afterwards.
            var sweeptimefromnwatostring = base.QueryCommand(":SENS:SEGM:SWE:TIME:TOT? ALL");
            var sweeptimefromnwatodecimal = DeviceDriver.StringToDouble(sweeptimefromnwatostring);  
            // Doubles the reported sweep time and adds 5, for example 3.2 becomes 11, and
            // truncates to int.
            sweeptimefromnwa = (int)(sweeptimefromnwatodecimal * 2 + 5);


            // Swapped byte order delivers each float least significant byte first, the layout
            // BitConverter.ToSingle reads on a little-endian machine in Sparam.
            WriteSafe(":FORM:BORD SWAP");
            // Each point then arrives as two 32-bit floats, real then imaginary, which is what the
            // 8-byte stride in Sparam relies on.
            WriteSafe(":FORM:DATA REAL, 32");



            // Manual trigger plus abort leaves the instrument idle until Sparam sends :INIT.
            WriteSafe(":TRIG:SOUR MAN");
            WriteSafe(":ABORT");

        }

        /// <summary>
        /// Runs one sweep through Sparam, converts each complex point according to format and
        /// transform, and pairs the results with the segment frequencies in order.
        /// </summary>
        public override FrequencyLogMagnitudeItem[] Start(List<FrequencySegment> segments)
        {
            // Stays at its default unit unless the format is LOGMAG with no transform.
            LogUnit lu = default(LogUnit); 
            if (segments == null || segments.Count == 0)
            {
                return (new FrequencyLogMagnitudeItem[0]);
            }



            Sparam(segments);

            float[] values = new float[SparamArray.Length];


            var f = Format.ValueAsString;
            var t = Transform.ValueAsString;
            
            // The if blocks are not exclusive in code, but the format/transform pairs make at most
            // one of them apply; points no block handles stay 0.
            if (t == TransformType.NONE && f == FormType.LOGMAG)
            {
                for (int j = 0; j < SparamArray.Length; j++)
                {
                    values[j] =(float) (SparamArray[j].MagnitudeLog());
                    
                }
                lu = LogUnit.dB;
            }

            if (t == TransformType.NONE && f == FormType.LINMAG)
            {
                for (int j = 0; j < SparamArray.Length; j++)
                {
                    values[j] = (float)(SparamArray[j].Magnitude);
                }
            }

            if (t == TransformType.NONE && f == FormType.PHASE)
            {
                for (int j = 0; j < SparamArray.Length; j++)
                {
                    values[j] = (float)(SparamArray[j].PhaseDegree());
                }
            }

            // VSWR from the reflection magnitude |S| as (1 + |S|) / (1 - |S|); for example |S| =
            // 0.5 gives 3.
            if (t == TransformType.NONE && f == FormType.VSWR)
            {
                float Linmag = 0;
                for (int j = 0; j < SparamArray.Length; j++)
                {
                    Linmag = (float)SparamArray[j].Magnitude;
                    values[j] = ((1 + Linmag)/(1 - Linmag)); 
                }
            }

            // Impedance as R50 * (one + S) / (one - S); Init rejects LOGMAG and VSWR for this
            // transform, so only LINMAG and PHASE write a value.
            if (t == TransformType.REFLECTION)
            {
                Complex Z0 = new Complex();
                Complex Z01 = new Complex();
                Complex Z02 = new Complex();
                for (int j = 0; j < SparamArray.Length; j++)
                {
                    Complex one = new Complex();
                    Z01 = one + SparamArray[j];
                    Z02 = one - SparamArray[j];
                    Z0 = R50 * (Z01 / Z02);
                    if (f == FormType.LINMAG) values[j] = (float)(Z0.Magnitude);
                    if (f == FormType.PHASE) values[j] = (float)(Z0.PhaseDegree());

                }
            }

            // Impedance as (R50 / 2) * S / (one - S); like the other transforms, only the LINMAG
            // and PHASE formats set a value.
            if (t == TransformType.SHUNT_THRU)
            {
                Complex Z0 = new Complex();
                Complex Z01 = new Complex();
                Complex Z02 = new Complex();
                for (int j = 0; j < SparamArray.Length; j++)
                {
                    Complex one = new Complex();
                    Z01 = SparamArray[j];
                    Z02 = one - SparamArray[j];
                    Z0 = (R50 / new Complex(2, 0)) * (Z01 / Z02);
                    if (f == FormType.LINMAG) values[j] = (float)(Z0.Magnitude);
                    if (f == FormType.PHASE) values[j] = (float)(Z0.PhaseDegree());

                }
            }
            // Impedance as 2 * R50 * (one - S) / S, the reciprocal shape of the shunt formula.
            if (t == TransformType.SERIES_THRU)
            {
                Complex Z0 = new Complex();
                Complex Z01 = new Complex();
                Complex Z02 = new Complex();
                for (int j = 0; j < SparamArray.Length; j++)
                {
                    Complex one = new Complex();
                    Z01 = SparamArray[j];
                    Z02 = one - SparamArray[j];
                    Z0 = R50 * new Complex(2, 0) * (Z02 / Z01);
                    if (f == FormType.LINMAG) values[j] = (float)(Z0.Magnitude);
                    if (f == FormType.PHASE) values[j] = (float)(Z0.PhaseDegree());

                }
            }

            var result = new List<FrequencyLogMagnitudeItem>();
            // Running index into values across all segments; it relies on Sparam returning points
            // in the same segment and frequency order as GetFrequencies.
            var smoothedCounter = 0;


            foreach (FrequencySegment s in segments)
            {
                var freqs = s.GetFrequencies(FrequencyUnit.MHz );
 
                foreach (var item in freqs)
                {
                    var _amp = new LogMagnitude((decimal)values[smoothedCounter++], lu);
                    var _freq = new FrequencyMagnitude(item, FrequencyUnit.MHz);
                    result.Add(new FrequencyLogMagnitudeItem(_freq, _amp));
                }
                var cnt = freqs.Count;
               
                
               
                // Smoothing
                if (IsSmoothingEnabled)
                {
                    // Smooths only the items just added for this segment; for segments of 10 and
                    // 20 points the second call covers 10 to 30.
                    int start =  smoothedCounter - cnt;
                    int stop = start + cnt;
                    Tools.SmoothData(result, start, stop, s, SmoothingParameter);
                }

            }
            return (result.ToArray());
        }
        #endregion

        /// <summary>
        /// Triggers one sweep, waits for the service request and reads the S-parameter trace as an
        /// IEEE 488.2 definite-length binary block into SparamArray.
        /// </summary>
        public void Sparam(List<FrequencySegment> segments)
        {


            // The longer timeout covers the whole sweep, so a sweep shorter than the timeout set
            // in Init completes before the wait ends.
            SetSRQTimeout(sweeptimefromnwa);

            WriteSafe(":INIT");

            // Restore previous timeout multiplier.
            SetSRQTimeout(10);

            Write(":CALCulate1:MEASure:DATA:SDATA?");      // datenübertragung von der nwa zur Software
            // The first two bytes are '#' and one digit giving how many length digits follow.
            var pre = Read(2);
            char c2 = Convert.ToChar(pre[1]);
            // The digit character is turned back into a string and parsed, so '4' makes the next
            // read take four bytes.
            pre = Read(int.Parse(char.ConvertFromUtf32((int)c2)));

            var encoding = new ASCIIEncoding();

            encoding.GetString(pre);
            // Byte count of the data block; for example header "#41608" gives 1608 bytes.
            var i = int.Parse(encoding.GetString(pre), CultureInfo.InvariantCulture);     // Anzahl der Byte

            // Eight bytes per point, four for the real part and four for the imaginary part, so
            // 1608 bytes give 201 points.
            var numElements = i / 2 / 4;   //Teilt die Byte in Real- und imaginärteil





            pre = Read(i);
            encoding.GetString(pre);
            // Convert buffer data to complex numbers.
            SparamArray = new Complex[numElements];

            var real = new float[numElements];
            var imaginär = new float[numElements];

            for (i = 0; i < numElements; i++)
            {
                // Point i occupies bytes i*8 to i*8+7, real part first.
                real[i] = BitConverter.ToSingle(pre, i * 8);
                imaginär[i] = BitConverter.ToSingle(pre, 4 + (i * 8));

                SparamArray[i] = new Complex(real[i], imaginär[i]);
            }

            // Consumes the single byte that follows the data block so it is not left in the input
            // for the next read.
            pre = Read(1);
        }







    }

   


}
