/*
 * Drives a handheld spectrum analyzer over SCPI through the inherited WriteSafe, QueryCommand,
 * Write and ReadString helpers. The constructor declares the supported models, the connection
 * choices and the tunable parameters with their defaults, limits and preset lists. PreInit1 reads
 * the installed options and the selected model, drops parameters for hardware that is absent and
 * narrows the frequency range. Init resets the instrument into single-sweep spectrum mode. The Set
 * methods push one parameter each, and PreStart then Start run a sweep and return the peak marker
 * level in dBm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Comunication;
using Elvadex.Common.Data;
using Elvadex.Hardware.Visa;
using Elvadex.Common.IO;
using System.Threading;


namespace Elvadex.Hardware.Drivers.SpectrumAnalyzer.Fieldfox
{
    /// <summary>
    /// Parameter setters here are public virtual and named Set plus a parameter name, matching the
    /// names given to the _deviceParameters entries in the constructor.
    /// </summary>
    public class Fieldfox : SpectrumAnalyzerSFDriver
    {
        public Fieldfox()
        {
            manufacturer = "Keysight Technologies";
            // Each model string chosen from this list is matched by prefix in PreInit1 to pick
            // that model's frequency limits.
            models = new StringParameter(new[]{"N9913A","N9914A","N9915A","N9916A","N9917A","N9918A","N9950A","N9951A","N9952A",
            "N9913B","N9914B","N9915B","N9916B","N9917B","N9918B","N9950B","N9951B","N9952B","N9953B","N9961B"});
            _interface = new EnumParameter<Interfaces>(Interfaces.USB,new[]{Interfaces.TCPIP.ToString(),Interfaces.USB.ToString()});
            // The address is chosen only from the strings "1" to "10", with "1" as the default.
            _address = new StringParameter("1", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
            
            
            version = 1.1f;
            // Starts as a read-only 5kHz to 26GHz range, and PreInit1 overwrites Min and Max once
            // the model is known; a model matching no prefix there keeps these defaults.
            _frequencyRange = new FrequencyRange(null, null, "5kHz", "26GHz") { IsReadonly = true };
            _deviceParameters.Add(_frequencyRange);
            // In each FrequencyParameter and LogMagnitudeParameter the arguments read as name,
            // default, minimum, maximum and then the list of preset values.
            _deviceParameters.Add(new FrequencyParameter("Rbw","10kHz","1Hz","5MHz",new[]{"1MHz","200kHz","100kHz","10kHz","1kHz","500Hz","100Hz","30Hz","10Hz","Param"}));
            _deviceParameters.Add(new FrequencyParameter("Vbw", "1kHz", "1Hz", "5MHz", new[] { "1MHz", "100kHz", "10kHz", "1kHz", "100Hz", "30Hz", "10Hz", "Param" }));
            // Span passes null for both limits, so this constructor sets no minimum or maximum for
            // it, unlike Rbw and Vbw.
            _deviceParameters.Add(new FrequencyParameter("Span", "50kHz", null, null, new[] { "1MHz", "200kHz", "100kHz", "50kHz", "10kHz", "1kHz", "500Hz", "100Hz", "10Hz", "0Hz", "Param" }));
            _deviceParameters.Add(new LogMagnitudeParameter("ReferenceLevel", "0dBm", "-50dBm", "30dBm",new[]{"20dBm","10dBm","0dBm","-10dBm","-20dBm","Param"}));
            // The "Auto" preset is what SetInputAttenuator compares against SpecialValuesEnum.Auto
            // to switch the attenuator to automatic.
            _deviceParameters.Add(new LogMagnitudeParameter("InputAttenuator", "10dB", "0dB", "40dB", new[] { "10dB", "20dB", "30dB","Auto","Param" }));
            // PreInit1 removes this entry when no preamplifier option is reported, so
            // SetPreamplifier is only reached on units that have one.
            _deviceParameters.Add(new StringParameter("Preamplifier", "Off", new[] { "On", "Off" }));
            _deviceParameters.Add(new StringParameter("Detector","Auto", new[] { "Average","Positive","Negative","Sample","Normal","Auto" }));
            _deviceParameters.Add(new StringParameter("ReferenceOscillator", "Internal", new[] { "Internal", "External" }));
            // This entry and TrackingGeneratorLevel are removed together by PreInit1 when the
            // tracking generator option is missing, and SetTrackingGenerator reads both by name.
            _deviceParameters.Add(new StringParameter("TrackingGenerator", "OFF", new[] { "ON","OFF"}));
            _deviceParameters.Add(new LogMagnitudeParameter("TrackingGeneratorLevel", "0dBm", "-45dBm", "0dBm",new[]{"0dBm","-10dBm","-20dBm"}));
            // The point count is kept as a string, and SetPoints sends it to the instrument
            // unchanged.
            _deviceParameters.Add(new StringParameter("Points", "201", new[] { "2", "101", "201", "401", "601", "801", "1001", "1601", "4001", "10001" }));
        }

        /// <summary>
        /// The same object was added to _deviceParameters, so the limits PreInit1 writes here are
        /// the ones that collection holds.
        /// </summary>
        readonly FrequencyRange _frequencyRange;
        /// <summary>
        /// Both flags start false and are set only to true, in PreInit1, from the option list; they
        /// decide which optional parameters stay in _deviceParameters.
        /// </summary>
        bool preservePreamp;
        bool preserveTrackingGen;
       

        /// <summary>
        /// Polling is selected for both the USB and the TCPIP interface.
        /// </summary>
        protected override void ConfigureConnection(DeviceConnection conn)
        {
            if (_interface.Magnitude.Value.ToString() == "USB")
                conn.SrqMode = DeviceConnection.SRQMode.Polling;
            else
                conn.SrqMode = DeviceConnection.SRQMode.Polling;
        }

        /// <summary>
        /// Runs before Init and needs a live connection, because it queries the instrument's option
        /// list.
        /// </summary>
        protected override void PreInit1()
        {
            // Read once here and compared below with StartsWith against each known model prefix in
            // turn.
            string model = Models.ValueAsString;

            // Each parsed entry is searched with Contains, so an option code is found whether or
            // not it is wrapped in quotes.
            var opt = DeviceDetector.ParseOPTString(QueryCommand("*OPT?"));
            /*Installed instrument options 
			        "233"   Spectrum Analysis
			        "220"   Tracking Generator
			        "235"   Preamplifier
			        "DST"   Spectrum Analyzer + DTF (includes spectrum analysis and preamplifier)*/

            Console.WriteLine("FieldFox options:");
            // Stays false unless entry 233 or DST appears, and then the check below rejects the
            // instrument.
            bool spectrumAnalyzer = false;
            foreach (string s in opt)
            {
                if (s.Contains("\"235\"") || s.Contains("235"))
                    preservePreamp = true;
                if (s.Contains("\"233\"") || s.Contains("233"))
                    spectrumAnalyzer = true;
                if (s.Contains("\"220\"") || s.Contains("220"))
                    preserveTrackingGen = true;
                else
                if (s.Contains("\"DST\"") || s.Contains("DST"))
                {
                    preservePreamp = true;
                    spectrumAnalyzer = true;
                }
            }

            // Throwing here stops setup before any parameter is removed or any range is changed.
            if (!spectrumAnalyzer)
                throw new Exception("Spectrum Analyzer mode not supported.");

            // Removing the entries keeps the tool from offering settings the hardware cannot take,
            // and the matching Set methods are then not used for them.
            if (!preservePreamp)
                _deviceParameters.Remove("Preamplifier");
            if (!preserveTrackingGen)
            {
                _deviceParameters.Remove("TrackingGenerator");
                _deviceParameters.Remove("TrackingGeneratorLevel");
            }
            // The first matching prefix wins and no later branch is tested. For example, an
            // A-suffixed model in the lowest tier gets a 100kHz to 4GHz range, while the
            // B-suffixed model of the same tier starts lower at 9kHz.
            if (model.StartsWith("N9913A"))
            {
                _frequencyRange.Min = new FrequencyMagnitude("100kHz");
                _frequencyRange.Max = new FrequencyMagnitude("4GHz");
            }
            else
                if (model.StartsWith("N9914A"))
                {
                    _frequencyRange.Min = new FrequencyMagnitude("100kHz");
                    _frequencyRange.Max = new FrequencyMagnitude("6.5GHz");
                }
                else
                    if (model.StartsWith("N9915A"))
                    {
                        _frequencyRange.Min = new FrequencyMagnitude("100kHz");
                        _frequencyRange.Max = new FrequencyMagnitude("9GHz");
                    }
                    else
                        if (model.StartsWith("N9916A"))
                        {
                            _frequencyRange.Min = new FrequencyMagnitude("100kHz");
                            _frequencyRange.Max = new FrequencyMagnitude("14GHz");
                        }
                        else
                            if (model.StartsWith("N9917A"))
                            {
                                _frequencyRange.Min = new FrequencyMagnitude("100kHz");
                                _frequencyRange.Max = new FrequencyMagnitude("18GHz");
                            }
                            else
                                if (model.StartsWith("N9918A"))
                                {
                                    _frequencyRange.Min = new FrequencyMagnitude("100kHz");
                                    _frequencyRange.Max = new FrequencyMagnitude("26.5GHz");
                                }
                                else
                                    if (model.StartsWith("N9950A"))
                                    {
                                        _frequencyRange.Min = new FrequencyMagnitude("9kHz");
                                        _frequencyRange.Max = new FrequencyMagnitude("32GHz");
                                    }
                                    else
                                        if (model.StartsWith("N9951A"))
                                        {
                                            _frequencyRange.Min = new FrequencyMagnitude("9kHz");
                                            _frequencyRange.Max = new FrequencyMagnitude("44GHz");
                                        }
                                        else
                                            if (model.StartsWith("N9952A"))
                                            {
                                                _frequencyRange.Min = new FrequencyMagnitude("9kHz");
                                                _frequencyRange.Max = new FrequencyMagnitude("50GHz");
                                            }
                                            else
                                                if (model.StartsWith("N9913B"))
                                                {
                                                    _frequencyRange.Min = new FrequencyMagnitude("9kHz");
                                                    _frequencyRange.Max = new FrequencyMagnitude("4GHz");
                                                }
                                                else
                                                    if (model.StartsWith("N9914B"))
                                                    {
                                                        _frequencyRange.Min = new FrequencyMagnitude("9kHz");
                                                        _frequencyRange.Max = new FrequencyMagnitude("6.5GHz");
                                                    }
                                                    else
                                                        if (model.StartsWith("N9915B"))
                                                        {
                                                            _frequencyRange.Min = new FrequencyMagnitude("9kHz");
                                                            _frequencyRange.Max = new FrequencyMagnitude("9GHz");
                                                        }
                                                        else
                                                            if (model.StartsWith("N9916B"))
                                                            {
                                                                _frequencyRange.Min = new FrequencyMagnitude("9kHz");
                                                                _frequencyRange.Max = new FrequencyMagnitude("14GHz");
                                                            }
                                                            else
                                                                if (model.StartsWith("N9917B"))
                                                                {
                                                                    _frequencyRange.Min = new FrequencyMagnitude("9kHz");
                                                                    _frequencyRange.Max = new FrequencyMagnitude("18GHz");
                                                                }
                                                                else
                                                                    if (model.StartsWith("N9918B"))
                                                                    {
                                                                        _frequencyRange.Min = new FrequencyMagnitude("9kHz");
                                                                        _frequencyRange.Max = new FrequencyMagnitude("26.5GHz");
                                                                    }
                                                                    else
                                                                        if (model.StartsWith("N9950B"))
                                                                        {
                                                                            _frequencyRange.Min = new FrequencyMagnitude("9kHz");
                                                                            _frequencyRange.Max = new FrequencyMagnitude("32GHz");
                                                                        }
                                                                        else
                                                                            if (model.StartsWith("N9951B"))
                                                                            {
                                                                                _frequencyRange.Min = new FrequencyMagnitude("9kHz");
                                                                                _frequencyRange.Max = new FrequencyMagnitude("44GHz");
                                                                            }
                                                                            else
                                                                                if (model.StartsWith("N9952B"))
                                                                                {
                                                                                    _frequencyRange.Min = new FrequencyMagnitude("9kHz");
                                                                                    _frequencyRange.Max = new FrequencyMagnitude("50GHz");
                                                                                }
                                                                                else
                                                                                    if (model.StartsWith("N9953B"))
                                                                                    {
                                                                                        _frequencyRange.Min = new FrequencyMagnitude("9kHz");
                                                                                        _frequencyRange.Max = new FrequencyMagnitude("54GHz");

                                                                                    }
                                                                                    else
                                                                                        if (model.StartsWith("N9961B"))
                                                                                        {
                                                                                            // This model is the only one given a 0Hz lower
                                                                                            // limit.
                                                                                            _frequencyRange.Min = new FrequencyMagnitude("0Hz");
                                                                                            _frequencyRange.Max = new FrequencyMagnitude("44GHz");

                                                                                        }
        }

        /// <summary>
        /// Assumes PreInit1 has already checked that spectrum analysis is installed, since it
        /// switches the instrument into "SA" mode.
        /// </summary>
        public override void Init()
        {
            EnableSRQ();
            // The reset returns the instrument to its own defaults, so every parameter has to be
            // sent again by the Set methods after Init.
            WriteSafe("*RST;*CLS");
            // Switching modes can take longer than a normal command, so the wait is raised to 15
            // only for that write and then returned to 10.
            if (QueryCommand("INST:SEL?") != "SA")
            {
                SetSRQTimeout(15);
                WriteSafe("INST:SEL \"SA\"");
                SetSRQTimeout(10);
            }
            // With continuous sweep off, each INIT in Start runs exactly one sweep, and WriteSafe
            // waits for it to finish.
            WriteSafe(":INIT:CONT OFF");
            // Marker 1 is made a normal marker here because Start moves it to the trace peak and
            // reads its level.
            WriteSafe("CALC:MARK1 NORM");
        }



        public override void SetRbw(IDeviceParameter param)
        {
            // The value is sent in the parameter's default units as a string, so a preset like
            // "10kHz" goes out already converted.
            WriteSafe("SENSE:BAND:RES " + ((FrequencyParameter)param).ValueInDefaultUnitsAsString); 
        }

        public override void SetSpan(IDeviceParameter param)
        {
            WriteSafe("SENSE:FREQ:SPAN " + ((FrequencyParameter)param).ValueInDefaultUnitsAsString);
        }

        public override void SetFrequency(Common.Data.FrequencyMagnitude param)
        {
            WriteSafe("SENSE:FREQUENCY:CENTER " + param.ValueInDefaultUnitsAsString);
        }

        /// <summary>
        /// A zero span makes the instrument stay on the center frequency that SetFrequency set,
        /// instead of sweeping a band.
        /// </summary>
        public override void SetToZeroSpan()
        {
            WriteSafe("SENSE:FREQ:SPAN 0");
        }

        /// <summary>
        /// Runs before each Start, so the reference oscillator choice is applied again and, for an
        /// external source, checked for lock before every sweep.
        /// </summary>
        public override void PreStart()
        {
            checkRefOsc();
        }

        /// <summary>
        /// Takes one reading: it triggers a single sweep, places marker 1 on the highest point and
        /// returns that marker's level.
        /// </summary>
        public override LogMagnitude Start()
        {
            
            // The sweep time is queried after all parameters are set, because span, bandwidths and
            // points all change it. The cast truncates, so a reply of 2.7 gives 2.
            int sweeptime=(int)Utils.StringToDouble(QueryCommand("SWE:TIME?").Trim());
            // The wait grows with the sweep, so a sweep time of 2 gives a timeout of 12 for the
            // INIT write, in the same units as the default of 10.
            SetSRQTimeout(10 + sweeptime);
            WriteSafe("INIT");
            // The timeout is set back to the default before the short marker commands that follow.
            SetSRQTimeout(10);
            WriteSafe("CALC:MARK1:FUNC:MAX");
            // Uses a plain Write followed by ReadString, not WriteSafe, because the reply has to
            // be read and turned into the marker level.
            Write("CALC:MARK:Y?");
            // The reply is parsed as a number and always given dBm units, whatever unit the
            // instrument shows.
            return new LogMagnitude((decimal)Utils.StringToDouble(ReadString()), LogUnit.dBm);
        }

        public bool CheckDeviceUncalibrated { get; set; }

        #region Parameter Methods

        public virtual void SetVbw(IDeviceParameter param)
        {
            WriteSafe("SENSE:BAND:VID " + ((FrequencyParameter)param).ValueInDefaultUnitsAsString);
        }

        public virtual void SetDetector(IDeviceParameter param)
        {
            // The chosen string goes out unchanged, so each detector preset name has to be a word
            // the instrument accepts.
            string val = param.ValueAsString;
            WriteSafe("DET:FUNC " + val);
        }

        public virtual void SetPreamplifier(IDeviceParameter param)
        {
            string val = param.ValueAsString;

            // Only "On" and "Off" send a command; any other value leaves the preamplifier as it
            // was.
            if (val == "On")
            {
                WriteSafe("POW:GAIN ON");
            }
            else
                if (val == "Off")
                {
                    WriteSafe("POW:GAIN OFF");
                }
        }


        public virtual void SetTrackingGenerator(IDeviceParameter param)
        {
            
            // The ON or OFF state and the level are read from the parameter collection by name,
            // not from param, so both are applied together whichever of the two triggered the
            // call.
            if (DeviceParameters.GetParameterValueString("TrackingGenerator") == "ON")
            {
                var p = DeviceParameters.Get<LogMagnitudeParameter>("TrackingGeneratorLevel");
                WriteSafe("SOUR:ENAB 1");
                // The level is sent as the bare magnitude, with its dBm unit dropped.
                WriteSafe("SOUR:POW " + DoubleToString(p.Magnitude.Value));
                // Switches the source to tracking mode so that its output follows the analyzer's
                // sweep.
                WriteSafe(":SOURce:TRAC TSWP");
            }
            else
            {
                WriteSafe("SOUR:ENAB 0");
            }
        }

        public virtual void SetReferenceOscillator(IDeviceParameter param)
        {
            // Calls the same routine PreStart uses, so a change in the setting takes effect at
            // once as well as before each sweep.
            checkRefOsc();
        }

        public virtual void SetPoints(IDeviceParameter param)
        {
            // Reads the value from _deviceParameters by name instead of using param.
            string val = _deviceParameters.GetParameterValueString("Points");
            WriteSafe("SENSE:SWEEP:POIN " + val);
        }

        public virtual void SetSweepTime(IDeviceParameter param)
        {
        }

        public virtual void SetReferenceLevel(IDeviceParameter param)
        {
            // Sends only the bare magnitude, with no unit, as the reference level.
            WriteSafe(":DISP:WIND:TRAC:Y:RLEV " + ((LogMagnitudeParameter)param).Magnitude.Value.ToString());
        }

        public virtual void SetInputAttenuator(IDeviceParameter param)
        {
            string val = ((LogMagnitudeParameter)param).ValueInDefaultUnitsAsString;
            // The value string is compared with the name of SpecialValuesEnum.Auto; any other
            // string is sent as an explicit attenuation.
            if (val == SpecialValuesEnum.Auto.ToString())
                WriteSafe("POW:ATT:AUTO ON");
            else
                WriteSafe("POW:ATT " + val);
        }
        #endregion


        /// <summary>
        /// Shared by PreStart and SetReferenceOscillator; the setting must be either "Internal" or
        /// "External", and anything other than "Internal" takes the external branch.
        /// </summary>
        public void checkRefOsc()
        {
            if (DeviceParameters.GetParameterValueString("ReferenceOscillator") == "Internal")
            {
                WriteSafe("ROSC:SOUR INT");
            }
            else//External
            {
                WriteSafe("ROSC:SOUR EXT");
                // A status containing "-1" is taken to mean the external reference is not yet
                // locked.
                if (QueryCommand("ROSC:STAT?").Contains("-1"))
                {
                    // The routine allows one wait of 6000 ms and one second check; if the status
                    // still contains "-1", the exception stops the sweep before it starts.
                    Thread.Sleep(6000); //waiting for external reference
                    if (QueryCommand("ROSC:STAT?").Contains("-1"))
                        throw new Exception("External reference signal not detected!");
                }
            }
        }
    }

}
