/*
 * Drives a spectrum analyzer with SCPI-style commands and returns the peak marker level of a
 * single sweep as a dBm magnitude. The constructor declares the configurable parameters. PreInit1
 * then trims them to the detected tracking-generator option and sets the frequency range for the
 * model. Init puts the instrument into single-sweep spectrum mode before any measurement. The
 * setters push parameter values to the device, but two invalid zero-span combinations are only
 * recorded in zeroSpanError and are reported as exceptions by Start. The cached sweepTime
 * lengthens the service-request timeout that Start uses while a sweep runs.
 */
using System;
using System.Collections.Generic;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;

namespace Elvadex.Hardware.Drivers.SpectrumAnalyzer.FPL
{
    public class FPL : SpectrumAnalyzerSFDriver
    {
        #region Fields

        /// <summary>
        /// Read-only to callers; PreInit1 replaces its Min and Max to match the detected model.
        /// </summary>
        private readonly FrequencyRange _frequencyRange;
        /// <summary>
        /// Sweep time last read back from the instrument, truncated to whole units; Start adds it
        /// to the base timeout of 10.
        /// </summary>
        private int sweepTime;
        /// <summary>
        /// Set to true only by PreInit1 when an installed option contains "B9", and never cleared
        /// afterwards; it gates every tracking-generator command.
        /// </summary>
        private bool TrackingeneratorAvailable;

        #endregion

        #region Constructor

        /// <summary>
        /// Frequency range starts at the widest model's limits (5 kHz to 26.5 GHz), so a model not
        /// matched in PreInit1 keeps these bounds.
        /// </summary>
        public FPL()
        {
            this.manufacturer = "Rohde&Schwarz";
            this.models = new StringParameter( new string[] {"FPL1003", "FPL1007", "FPL1014", "FPL1026"} );
            this._interface = CreateInterfaceParameter( true, true, false );
            this._address = new StringParameter( "18", new[] {"1", "2", "3", "4", "5", "6", "7", "8", "9", "10"} );
            this.version = 1.3f;

            // Configuration
            this._frequencyRange = new FrequencyRange( null, null, "5kHz", "26.5GHz" );
            this._frequencyRange.IsReadonly = true;
            this._deviceParameters.Add( this._frequencyRange );
            this._deviceParameters.Add( new FrequencyParameter( "Rbw", "10kHz", "10Hz", "10MHz",
                new string[] {"10MHz", "2MHz", "1MHz", "200kHz", "100kHz", "10kHz", "1kHz", "500Hz", "100Hz", "30Hz", "10Hz", "Param"} ) );
            this._deviceParameters.Add( new FrequencyParameter( "Vbw", "1kHz", "1Hz", "10MHz",
                new string[] {"1MHz", "100kHz", "10kHz", "1kHz", "100Hz", "30Hz", "10Hz", "Param"} ) );
            this._deviceParameters.Add( new FrequencyParameter( "Span", "50kHz", null, null,
                new string[] {"1MHz", "200kHz", "100kHz", "50kHz", "10kHz", "1kHz", "500Hz", "100Hz", "10Hz", "0Hz", "Param"} ) );
            this._deviceParameters.Add( new StringParameter( "SweepTime", "Auto",
                new string[] {"1s", "100ms", "50ms", "10ms", "Auto", "Param"} ) );
            this._deviceParameters.Add( new LogMagnitudeParameter( "ReferenceLevel", "-3dBm", "-130dBm", "-3dBm", new string[] {"-3dBm", "-10dBm", "-20dBm", "Param"} ) );
            this._deviceParameters.Add( new LogMagnitudeParameter( "InputAttenuator", "10dB", "0dB", "70dB", new string[] {"10dB", "20dB", "30dB", "Auto", "Param"} ) );
            this._deviceParameters.Add( new StringParameter( "Detector", "Auto Peak",
                new string[] {"Auto Peak", "Positive Peak", "Negative Peak", "Sample", "RMS", "Average", "Quasi Peak", "CISPR AV", "CRMS"} ) );
            this._deviceParameters.Add( new StringParameter( "ReferenceOscillator", "Internal", new[] {"Internal", "External"} ) );
            this._deviceParameters.Add( new StringParameter( "TrackingGenerator", "Off", new string[] {"Off", "Tracking Generator", "CW Source"} ) );
            this._deviceParameters.Add( new LogMagnitudeParameter( "TrackingGeneratorLevel", "0dBm", "-60dBm", "10dBm", new string[] {"0dBm", "-10dBm", "-20dBm"} ) );
            this._deviceParameters.Add( new StringParameter( "Preamplifier", "Off", new[] {"On", "Off"} ) );
        }

        #endregion

        #region Overrides of DeviceDriver

        /// <summary>
        /// Any option string containing "B9" counts as the tracking generator. Without one, both
        /// tracking-generator parameters are removed so they cannot be configured.
        /// </summary>
        protected override void PreInit1()
        {
            var optionsSplitted = DeviceDetector.ParseOPTString( this.QueryCommand( "*OPT?" ) );
            bool foundB9 = false;
            foreach (var opt in optionsSplitted)
            {
                if (opt.Contains( "B9" ))
                {
                    Console.Out.WriteLine( "Tracking generator built in." );
                    foundB9 = true;
                    this.TrackingeneratorAvailable = true;
                }
            }

            if (!foundB9)
            {
                this._deviceParameters.Remove( "TrackingGeneratorLevel" );
                this._deviceParameters.Remove( "TrackingGenerator" );
            }

            // Only the upper limit differs between models; an unmatched model string leaves the
            // range unchanged.
            switch (this.Models.ValueAsString)
            {
                case "FPL1003":
                    {
                        this._frequencyRange.Min = new FrequencyMagnitude( "5kHz" );
                        this._frequencyRange.Max = new FrequencyMagnitude( "3GHz" );
                        break;
                    }
                case "FPL1007":
                    {
                        this._frequencyRange.Min = new FrequencyMagnitude( "5kHz" );
                        this._frequencyRange.Max = new FrequencyMagnitude( "7.5GHz" );
                        break;
                    }
                case "FPL1014":
                    {
                        this._frequencyRange.Min = new FrequencyMagnitude( "5kHz" );
                        this._frequencyRange.Max = new FrequencyMagnitude( "14GHz" );
                        break;
                    }
                case "FPL1026":
                    {
                        this._frequencyRange.Min = new FrequencyMagnitude( "5kHz" );
                        this._frequencyRange.Max = new FrequencyMagnitude( "26.5GHz" );
                        break;
                    }
            }
        }

        /// <summary>
        /// Enables service requests before the reset so the timeouts set later in Start apply.
        /// Continuous sweep is switched off last, so the INIT in Start triggers exactly one sweep.
        /// </summary>
        public override void Init()
        {
            this.EnableSRQ();
            this.WriteSafe( "*RST;*CLS" );
            this.WriteSafe( ":UNIT:POW DBM" );
            this.WriteSafe( "INSTRUMENT SANALYZER" );
            this.WriteSafe( ":INIT:CONT OFF" );
        }

        #region Parameters

        /// <summary>
        /// Shared scratch value overwritten by every setter; it holds no state between calls.
        /// </summary>
        private string val;

        public override void SetRbw( IDeviceParameter param )
        {
            this.val = param.ValueInDefaultUnitsAsString;

            this.WriteSafe( "SENSE:BAND:RESOLUTION " + this.val );
        }

        #region Overrides of SpectrumAnalyzerBaseDriver

        public override void SetPowerLevel( IDeviceParameter power )
        {
            // A null parameter or a missing tracking generator makes this a no-op. Any non-null
            // value must be a LogMagnitudeParameter, because the cast is unconditional.
            if (power != null && this.TrackingeneratorAvailable)
            {
                var powerLevelParam = (LogMagnitudeParameter)power;
                this.WriteSafe( "SOUR:POW " + DoubleToString( powerLevelParam.Magnitude.GetValue( LogUnit.dBm ) ) + "dBm" );
            }
        }

        public override void SetSpan( IDeviceParameter param )
        {
            this.val = param.ValueInDefaultUnitsAsString;

            this.WriteSafe( "SENSE:FREQUENCY:SPAN " + this.val );
            // The comparison is against the formatted text "0 Hz", with a space; the flag is set
            // here and in SetToZeroSpan, and cleared here for any other span.
            this.isZeroSpan = this.val == "0 Hz";
        }

        /// <summary>
        /// In CW Source mode the source is retuned to the same center frequency, so it follows
        /// every center-frequency change.
        /// </summary>
        public override void SetFrequency( FrequencyMagnitude param )
        {
            this.WriteSafe( "SENSE:FREQUENCY:CENTER " + param.ValueInDefaultUnitsAsString );
            if (this.DeviceParameters.GetParameterValueString( "TrackingGenerator" ) == "CW Source")
            {
                this.SetCWSourceFrequency( param );
            }
        }

        /// <summary>
        /// The flag is forced true after SetSpan because SetSpan's own comparison may not match the
        /// text produced for "0Hz".
        /// </summary>
        public override void SetToZeroSpan()
        {
            this.SetSpan( new StringParameter( "0Hz" ) );
            this.isZeroSpan = true;
        }

        public override void PreStart()
        {
        }

        /// <summary>
        /// Errors deferred by SetSweepTime and SetTrackingGenerator are raised here, before any
        /// output is switched on. The span is checked again because it may have changed to zero
        /// after the tracking generator was set.
        /// </summary>
        public override LogMagnitude Start()
        {
            if (this.zeroSpanError == t_zeroSpanError.zSE_SweepTime)
            {
                throw new ArgumentException( "Sweep Time Auto is is not possible with Zero Span. Set Sweep Time manually" );
            }
            if (this.zeroSpanError == t_zeroSpanError.zSE_TrackingGenerator)
            {
                throw new ArgumentException( "Tracking generator with Span = 0 is not possible. Use CW source instead" );
            }
            var tgState = this.DeviceParameters.GetParameterValueString( "TrackingGenerator" );
            if (tgState == "Tracking Generator" && this.DeviceParameters.GetParameterValueString( "Span" ) == "0 Hz")
            {
                throw new ArgumentException( "Tracking generator with Span = 0 is not possible. Use CW source instead" );
            }
            if (tgState == "Tracking Generator" || tgState == "CW Source")
            {
                this.WriteSafe( "OUTP ON" );
            }

            // The timeout is widened by the sweep time only for this measurement. For example, a
            // read-back of 1 gives 11, while 0.1 truncates to 0 and gives 10.
            this.SetSRQTimeout( 10 + this.sweepTime );

            this.WriteSafe( "INIT" );
            // Puts the marker on the trace maximum, so the value queried next is the peak level of
            // the sweep just taken.
            this.WriteSafe( "CALC:MARK:MAX" );

            this.Write( "CALC:MARK:Y?" );

            // The query is written before the timeout is reset to 10, and its reply is read
            // afterwards and parsed as dBm.
            this.SetSRQTimeout( 10 );

            return new LogMagnitude( (decimal)this.ReadString().StringToDouble(), LogUnit.dBm );
        }

        /// <summary>
        /// Switches the source output off only when the option exists, matching the gating in Start
        /// and SetTrackingGenerator.
        /// </summary>
        public override void Stop()
        {
            if (this.TrackingeneratorAvailable)
            {
                this.WriteSafe( "OUTP OFF" );
            }
        }

        #endregion

        public virtual void SetVbw( IDeviceParameter param )
        {
            this.val = param.ValueInDefaultUnitsAsString;

            this.WriteSafe( "SENSE:BAND:VIDEO " + this.val );
        }

        /// <summary>
        /// True after a zero span has been set through SetSpan or SetToZeroSpan; read by
        /// SetSweepTime and by the CW Source branch of SetTrackingGenerator.
        /// </summary>
        private bool isZeroSpan;
        /// <summary>
        /// Holds at most one pending zero-span problem. Each setter clears only its own kind before
        /// re-evaluating, so setting a valid value lifts that setter's error.
        /// </summary>
        private t_zeroSpanError zeroSpanError;

        /// <summary>
        /// Auto sweep time combined with zero span sends nothing and records zSE_SweepTime for
        /// Start to throw. Every path ends by reading the sweep time back from the instrument, so
        /// sweepTime reflects the device and not the requested text.
        /// </summary>
        public virtual void SetSweepTime( IDeviceParameter param )
        {
            if (this.zeroSpanError == t_zeroSpanError.zSE_SweepTime)
            {
                this.zeroSpanError = t_zeroSpanError.zSE_none;
            }

            this.val = param.ValueInDefaultUnitsAsString;

            if (this.val == SpecialValuesEnum.Auto.ToString())
            {
                if ((this.DeviceParameters.GetParameterValueString( "Span" ) == "0 Hz") || this.isZeroSpan)
                {
                    this.zeroSpanError = t_zeroSpanError.zSE_SweepTime;
                }
                else
                {
                    this.WriteSafe( "SENSE:SWEEP:TIME:AUTO ON" );
                }
            }
            else
            {
                this.WriteSafe( "SENSE:SWEEP:TIME " + this.val );
            }

            this.ReadSweepTime();
        }

        /// <summary>
        /// zSE_none means no pending error; each other member names the setter whose value made
        /// zero span unusable.
        /// </summary>
        private enum t_zeroSpanError
        {
            zSE_none,
            zSE_TrackingGenerator,
            zSE_SweepTime
        }

        /// <summary>
        /// Sends the value as formatted by ValueAsString, not in default units as the other setters
        /// do.
        /// </summary>
        public virtual void SetReferenceLevel( IDeviceParameter param )
        {
            this.val = param.ValueAsString;

            this.WriteSafe( ":DISP:WIND:TRAC:Y:RLEV " + this.val );
        }

        public virtual void SetInputAttenuator( IDeviceParameter param )
        {
            this.val = param.ValueInDefaultUnitsAsString;
            // "Auto" switches to automatic attenuation; any other text is sent as a fixed
            // attenuation value.
            if (this.val == SpecialValuesEnum.Auto.ToString())
            {
                this.WriteSafe( "INPUT:ATTENUATION:AUTO ON" );
            }
            else
            {
                this.WriteSafe( "INPUT:ATTENUATION " + this.val );
            }
        }

        /// <summary>
        /// Maps each display name offered in the constructor to its instrument mnemonic; an
        /// unlisted value writes nothing.
        /// </summary>
        public virtual void SetDetector( IDeviceParameter param )
        {
            this.val = param.ValueInDefaultUnitsAsString;
            switch (this.val)
            {
                case "Auto Peak":
                    this.WriteSafe( "DET APEak" );
                    break;
                case "Positive Peak":
                    this.WriteSafe( "DET POSitive" );
                    break;
                case "Negative Peak":
                    this.WriteSafe( "DET NEGative" );
                    break;
                case "Sample":
                    this.WriteSafe( "DET SAMPle" );
                    break;
                case "RMS":
                    this.WriteSafe( "DET RMS" );
                    break;
                case "Average":
                    this.WriteSafe( "DET AVERage" );
                    break;
                case "Quasi Peak":
                    this.WriteSafe( "DET QPEak" );
                    break;
                case "CISPR AV":
                    this.WriteSafe( "DET CAVerage" );
                    break;
                case "CRMS":
                    this.WriteSafe( "DET CRMS" );
                    break;
            }
        }

        /// <summary>
        /// Values other than "Internal" or "External" send no command.
        /// </summary>
        public virtual void SetReferenceOscillator( IDeviceParameter param )
        {
            this.val = param.ValueInDefaultUnitsAsString;
            if (this.val == "Internal")
            {
                this.WriteSafe( "ROSC:SOUR INT" );
            }
            else if (this.val == "External")
            {
                this.WriteSafe( "ROSC:SOUR EXT" );
            }
        }

        /// <summary>
        /// Does nothing without the option. "Off" disables the output. "Tracking Generator" couples
        /// the source frequency to the sweep unless the span is "0 Hz", in which case it records
        /// zSE_TrackingGenerator instead. "CW Source" decouples the source only when the span is
        /// not zero; the output itself is switched on later in Start.
        /// </summary>
        public virtual void SetTrackingGenerator( IDeviceParameter param )
        {
            if (this.TrackingeneratorAvailable)
            {
                if (this.zeroSpanError == t_zeroSpanError.zSE_TrackingGenerator)
                {
                    this.zeroSpanError = t_zeroSpanError.zSE_none;
                }

                this.val = param.ValueInDefaultUnitsAsString;
                var span = this.DeviceParameters.GetParameterValueString( "Span" );
                if (this.val == "Off")
                {
                    this.WriteSafe( "OUTP OFF" );
                }
                else if (this.val == "Tracking Generator")
                {
                    if (span == "0 Hz")
                    {
                        this.zeroSpanError = t_zeroSpanError.zSE_TrackingGenerator;
                    }
                    else
                    {
                        this.WriteSafe( "SOUR:FREQ:COUP:STAT ON" );
                    }
                }
                else if (this.val == "CW Source")
                {
                    if ((span != "0 Hz") && !this.isZeroSpan)
                    {
                        this.WriteSafe( "SOUR:FREQ:COUP:STAT OFF" );
                    }
                }
            }
        }

        public virtual void SetTrackingGeneratorLevel( IDeviceParameter param )
        {
            this.val = param.ValueInDefaultUnitsAsString;

            if (this.TrackingeneratorAvailable)
            {
                this.val = this.DeviceParameters.GetParameterValueString( "TrackingGeneratorLevel" );
                this.WriteSafe( "SOUR:POW " + this.val );
            }
        }

        /// <summary>
        /// Sends the stored "Preamplifier" value, either "On" or "Off", as the gain state.
        /// </summary>
        public virtual void SetPreamplifier( IDeviceParameter param )
        {
            this.val = param.ValueInDefaultUnitsAsString;

            this.val = this.DeviceParameters.GetParameterValueString( "Preamplifier" );
            this.WriteSafe( "INP:GAIN:STAT " + this.val );
        }

        /// <summary>
        /// Sets the source's fixed frequency; called only from SetFrequency while CW Source is
        /// selected.
        /// </summary>
        private void SetCWSourceFrequency( FrequencyMagnitude param )
        {
            this.WriteSafe( "SOUR:INT:FREQ " + param.ValueInDefaultUnitsAsString );
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Trims the reply and truncates it to an int. For example, a reply of 2.5 stores 2.
        /// </summary>
        private void ReadSweepTime()
        {
            string st = this.QueryCommand( "SWE:TIME?" ).Trim();
            this.sweepTime = (int)st.StringToDouble();
        }

        #endregion
    }

    #endregion
}
