/*
 * Drives an ESW spectrum analyzer with SCPI commands. The constructor registers the configurable
 * parameters. PreInit1 resets the instrument, reads its options, drops parameters for hardware it
 * lacks, and reads frequency and reference level limits from the device. Init arms service
 * requests and single-sweep mode, PreStart checks the reference level against the stored limits,
 * and Start runs one sweep and returns the peak marker level in dBm. The option flags and the
 * min/max limits are shared with the setters in the other part of the class.
 */
using System;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;

namespace Elvadex.Hardware.Drivers.SpectrumAnalyzer.ESW
{
    public partial class ESW : SpectrumAnalyzerSFDriver
    {
        private readonly FrequencyRange _frequencyRange;

        // quelques constances pour les ESW
        private bool preamp = false;
        /// <summary>
        /// Set to true in PreInit1 when an option string contains "B10"; it decides whether the
        /// tracking generator parameters are kept and whether SetTrackingGenerator sends an
        /// explicit off.
        /// </summary>
        private bool preserveTg = false;
        /// <summary>
        /// Scratch string that several setters overwrite with the parameter value they are
        /// handling.
        /// </summary>
        private string val;
        /// <summary>
        /// Reference level limits in dBm; only ReadReferenceLevelRange assigns these, so PreStart
        /// depends on PreInit1 having run first.
        /// </summary>
        private LogMagnitude min;
        private LogMagnitude max;

        public ESW()
        {
            manufacturer = "Rohde&Schwarz";
            models = new StringParameter(new string[] { "ESW-8", "ESW-26", "ESW-44" });

            _interface = CreateInterfaceParameter(true, false, false);

            // The address choices are the strings "1" to "10", with "1" as the default.
            _address = new StringParameter("1", new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
            // ESWVersion is the constant declared in the other part of this partial class.
            version = ESWVersion;

            // These limits are replaced in PreInit1 by the values the instrument reports.
            _frequencyRange = new FrequencyRange(null, null, "20kHz", "8GHz");
            base._deviceParameters.Add(_frequencyRange);
            // Parameters are registered by name, and the setters, PreInit1 and PreStart look them
            // up by these strings, so renaming one breaks those lookups.
            base._deviceParameters.Add(new FrequencyParameter("Rbw", "10kHz", "1Hz", "10MHz", "10MHz", "2MHz", "1MHz", "120kHz", "100kHz", 
                "10kHz", "9kHz", "1kHz", "100Hz", "30Hz", "10Hz", "Param"));
            base._deviceParameters.Add(new FrequencyParameter("Vbw", "1kHz", "1Hz", "10MHz", "1MHz", "100kHz", "10kHz", "1kHz", "100Hz", 
                "30Hz", "10Hz", "ParameterFile"));
            base._deviceParameters.Add(new FrequencyParameter("Span", "50kHz", (string)null, (string)null,  "1MHz", "200kHz",
                "100kHz", "50kHz", "10kHz", "1kHz", "500Hz", "100Hz", "10Hz", "0Hz", "Param"));
            base._deviceParameters.Add(new TimeParameter("SweepTime", "Auto", "0s", "2s", "1s", "100ms", "50ms", "10ms", "Auto", "Param"));
            base._deviceParameters.Add(new LogMagnitudeParameter("ReferenceLevel", "0dBm", "-130dBm", "30dBm", "20dBm", "10dBm", "0dBm", "-10dBm", "-20dBm", "Param"));
            base._deviceParameters.Add(new LogMagnitudeParameter("InputAttenuator", "10dB", "10dB", "75dB", "10dB", "20dB", "30dB", "Auto", "Param"));
            base._deviceParameters.Add(new StringParameter("Input", "1", new[] { "1", "2" }));
            base._deviceParameters.Add(new StringParameter("Coupling", "AC", new[] { "AC", "DC" }));
            base._deviceParameters.Add(new StringParameter("Preamplifier", "Off", new[] { "On", "Off" }));
            base._deviceParameters.Add(new StringParameter("Detector", "Auto", new[] { "Positive", "Negative", "Sample", "Auto" }));
            base._deviceParameters.Add(new StringParameter("ReferenceOscillator", "Internal", new[] { "Internal", "External", "E10", "E100", 
                "EAUTo", "SYNC" }));
            // This parameter and TrackingGeneratorLevel, like Preamplifier, are removed in
            // PreInit1 when the matching option is not reported.
            base._deviceParameters.Add(new StringParameter("TrackingGenerator", "OFF", new[] { "ON", "OFF" }));
            base._deviceParameters.Add(new LogMagnitudeParameter("TrackingGeneratorLevel", "0dBm", "-90dBm", "0dBm", "0dBm", "-10dBm", "-20dBm"));
        }

        protected override void ConfigureConnection(DeviceConnection conn)
        {
            // Event mode goes with EnableSRQ in Init and the SRQ timeouts set around each sweep in
            // Start.
            conn.SrqMode = DeviceConnection.SRQMode.Event;
        }

        // fonction appellée pendant la détection du périphérique
        protected override void PreInit1()
        {
 
            // rst device et envoiyer des commandes basiques
            WriteSafe("*RST;*CLS");  
            // Selects the spectrum analyzer application before the unit and data format are set,
            // so those settings apply to it.
            WriteSafe("INST:SEL SAN");
            WriteSafe(":UNIT:POW DBM");
            WriteSafe(":FORM:DATA REAL");

            // vérifier les options
            System.Collections.Generic.List<string> opt = DeviceDetector.ParseOPTString(QueryCommand("*OPT?"));
            string model = Models.ValueAsString;


            // The preamp needs an exact "B24" entry, but the tracking generator matches any entry
            // that contains "B10". The flags start false and are only ever set to true here.
            foreach (string s in opt)
            {
                // check si périphérique possède un préamp built in
                if(s == "B24")
                    preamp = true;

                // check pour le tracking generator integré
                if (s.Contains("B10"))
                {
                    Console.Out.WriteLine("Tracking generator built in.");
                    preserveTg = true;
                }
            }       

            //tout retirer si appareil ne possèdent pas d'option
            if (!preserveTg)
            {
                _deviceParameters.Remove("TrackingGenerator");
                _deviceParameters.Remove("TrackingGeneratorLevel");
            }

            if (!preamp)
            {
                _deviceParameters.Remove("Preamplifier");
            }

            // avoir les extrem de la gamme de fréquence
            string minFreq = QueryCommand("FREQ:START? MIN");
            // The parsed minimum is clamped so it is at least 2; for example, a reply of "0"
            // becomes 2.
            minFreq = Utils.DoubleToString(Math.Max(StringToDouble(minFreq), 2));  // != 0 because gamme 3 doesn't give zero for some reason
            string maxFreq = QueryCommand("FREQ:STOP? MAX");
            FrequencyRange frangeParam = (FrequencyRange)DeviceParameters.Get<FrequencyRange>("FrequencyRange");
       
            // setter les extremes de la gamme de fréquences
            frangeParam.Min = new FrequencyMagnitude(UnitConversions.Convert(minFreq, "Hz", "kHz") + "kHz");
            // The start limit is converted from Hz to kHz and the stop limit from Hz to GHz, and
            // each gets the matching unit suffix before it is stored in the FrequencyRange
            // parameter.
            frangeParam.Max = new FrequencyMagnitude(UnitConversions.Convert(maxFreq, "Hz", "GHz") + "GHz");

            // avoir les extremes des valeurs possibles pour le reference level
            ReadReferenceLevelRange();
        }

        // initialize device
        public override void Init()
        {
            // Service requests are enabled before the status byte filter and the status clear, so
            // later sweeps can signal completion.
            EnableSRQ();
            SetSTBFilter(0xAC);
            WriteSafe("*CLS");   // clear
            // With continuous sweep off, each INIT in Start triggers exactly one sweep.
            WriteSafe(":INIT:CONT OFF");  // pas de sweep continu
        }

        // Res BW
        public override void SetRbw(IDeviceParameter param)
        {
            WriteSafe("SENSE:BAND:RESOLUTION " + ((FrequencyParameter)param).ValueInDefaultUnitsAsString);
        }
        
        // set span
        public override void SetSpan(IDeviceParameter param)
        {
            WriteSafe("SENSE:FREQUENCY:SPAN " + ((FrequencyParameter)param).ValueInDefaultUnitsAsString);
        }
    
       
        // set frequency
        public override void SetFrequency(FrequencyMagnitude param)
        {
            WriteSafe("SENSE:FREQUENCY:CENTER " + param.ValueInDefaultUnitsAsString);
        }

        // set span to zero 
        public override void SetToZeroSpan()
        {
            // Builds a throwaway Span parameter at 0Hz and sends it through the normal SetSpan
            // path.
            SetSpan(new FrequencyParameter("Span", "0Hz"));
        }

        // pre-start tasks 
        public override void PreStart()
        {
            // vérifier que le reference level est dans la plage
            LogMagnitudeParameter refLevelParameter = (LogMagnitudeParameter)DeviceParameters.Get<LogMagnitudeParameter> ("ReferenceLevel");

            // The comparison uses default-unit values, so a reference level given in another log
            // unit is still checked on the same scale as the dBm limits.
            if (refLevelParameter.Magnitude.ValueInDefaultUnit < min.ValueInDefaultUnit ||
                refLevelParameter.Magnitude.ValueInDefaultUnit > max.ValueInDefaultUnit)
                    throw new System.Exception("Reference Level out of Range <" +
                                                min.ValueAsString + "; " +
                                                max.ValueAsString + ">");
        }

        // take a measurement
        public override LogMagnitude Start()
        {
            // gérer le timeout basé sur la durée du sweep
            double timeout = Utils.StringToDouble(QueryCommand("SWE:TIME?").Trim());
            // The sweep time reply is truncated and padded by 10; for example, 2.7 gives a timeout
            // of 12, in the same units as the default of 10 restored below.
            int to = 10 + (int)timeout;
            SetSRQTimeout(to);

            WriteSafe("INIT");
            // The marker is moved to the trace maximum only after the sweep is started, so the Y
            // query reads the peak of the new sweep.
            WriteSafe("CALC:MARK:MAX");
            Write("CALC:MARK:Y?");

            // timeout default
            SetSRQTimeout(10);

            //lire mesure
            return new LogMagnitude((decimal)Utils.StringToDouble(ReadString()), LogUnit.dBm);
        }

        /// <summary>
        /// True only while SetSweepTime is running; the finally block there resets it.
        /// </summary>
        public bool CheckDeviceUncalibrated { get; set; }

        //Helper pour gérer le ref level
        private void ReadReferenceLevelRange()
        {
            // Queried again after every attenuator or preamp change, because both shift the
            // allowed reference level range.
            string minimum;
            string maximum;

            minimum = QueryCommand("DISP:WIND:TRAC:Y:RLEV? MIN");
            maximum = QueryCommand("DISP:WIND:TRAC:Y:RLEV? MAX");

            // The device replies are plain numbers, so "dBm" is appended before they are parsed.
            min = new LogMagnitude(minimum + "dBm");
            max = new LogMagnitude(maximum + "dBm");
        }
    }
}
