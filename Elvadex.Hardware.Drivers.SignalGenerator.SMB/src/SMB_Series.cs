/*
 * Drives a signal generator over a VISA connection by sending SCPI text commands. The constructor
 * sets default parameter limits and connection choices. PreInit1 then reads the installed options
 * with *OPT? and narrows the frequency and power limits to match the hardware. Init enables
 * service requests, resets the instrument and applies the reference oscillator choice. The setters
 * and Start/Stop then send frequency, power and output-state commands through WriteSafe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;
using Elvadex.Common.Data;
using static Elvadex.Hardware.Drivers.Parameter.Base.DeviceParameters;


namespace Elvadex.Hardware.Drivers.SignalGenerator.SMB
{

	public class SMB_Series : SignalGeneratorDriver
	{

		public SMB_Series()
		{
			manufacturer = "Rohde&Schwarz";

			models = new StringParameter(new[] { "SMB100A", "SMC100A", "SMB100B" });

			_interface = CreateInterfaceParameter(true, true, false);
			// The default address is 28, which is not among the suggested choices 1 through 10.
			_address = new StringParameter("28", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });

			version = 3.2F;

			// Starts as 9kHz to 40GHz and is marked read-only. PreInit1 narrows it once the
			// installed options are known.
			_deviceParameters.Add(new FrequencyRange(null, null, "9kHz", "40GHz") { IsReadonly = true });
			// Defaults to -30dBm within limits of -145dBm to 30dBm. The listed presets run from
			// 10dBm down to -30dBm, followed by the Param special value.
			_deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", "-30dBm","-145dBm", "30dBm", "10dBm", "0dBm", "-10dBm", "-20dBm", "-30dBm", SpecialValuesEnum.Param.ToString()));
			_deviceParameters.Add(new TimeParameter("Delay", "0s", "0s", "100s", SpecialValuesEnum.Param.ToString()));
		}

		protected override void ConfigureConnection(DeviceConnection conn)
		{
			// Service requests are delivered as events. Init enables them with EnableSRQ.
			conn.SrqMode = DeviceConnection.SRQMode.Event;
		}

		protected override void PreInit1()
		{
			// List.Contains matches whole entries only, so "SMB-B112" does not match "SMB-B112L"
			// and each option gets its own block.
			List<string> options = DeviceDetector.ParseOPTString(QueryCommand("*OPT?"));

			FrequencyRange freqParam = DeviceParameters.Get<FrequencyRange>("FrequencyRange");
			LogMagnitudeParameter powerParams = DeviceParameters.Get<LogMagnitudeParameter>("PowerLevel");

			#region Frequency and Power Parameters

			// The option blocks are independent ifs checked in order, so when several match, the
			// last one wins. For example, with SMB-B106 and SMB-B112 both present, the range ends
			// at 100kHz to 12.75GHz. If none match, the constructor defaults stay in place.
			if (options.Contains("SMB-B101") || options.Contains("SMC-B101"))
			{
				freqParam.Min = new FrequencyMagnitude("9kHz");
				freqParam.Max = new FrequencyMagnitude("1.1GHz");
				powerParams.Min = new LogMagnitude("-120dBm");
				// The SMB variant of the option gets a 30dBm maximum and the SMC variant gets
				// 19dBm. If both are listed, the SMB value is used.
				powerParams.Max = options.Contains("SMB-B101") ? powerParams.Max = new LogMagnitude("30dBm") : new LogMagnitude("19dBm");
			}

			if (options.Contains("SMB-B102"))
			{
				freqParam.Min = new FrequencyMagnitude("9kHz");
				freqParam.Max = new FrequencyMagnitude("2.2GHz");
				powerParams.Min = new LogMagnitude("-120dBm");
				powerParams.Max = new LogMagnitude("30dBm");
			}

			if (options.Contains("SMB-B103") || options.Contains("SMC-B103"))
			{
				freqParam.Min = new FrequencyMagnitude("9kHz");
				freqParam.Max = new FrequencyMagnitude("3.2GHz");
				powerParams.Min = new LogMagnitude("-120dBm");
				powerParams.Max = options.Contains("SMB-B103") ? powerParams.Max = new LogMagnitude("30dBm") : new LogMagnitude("19dBm");
			}

			if (options.Contains("SMB-B106"))
			{
				freqParam.Min = new FrequencyMagnitude("9kHz");
				freqParam.Max = new FrequencyMagnitude("6GHz");
				powerParams.Min = new LogMagnitude("-120dBm");
				powerParams.Max = new LogMagnitude("30dBm");
			}

			if (options.Contains("SMB-B112"))
			{
				freqParam.Min = new FrequencyMagnitude("100kHz");
				freqParam.Max = new FrequencyMagnitude("12.75GHz");
				powerParams.Min = new LogMagnitude("-145dBm");
				powerParams.Max = new LogMagnitude("30dBm");
			}

			if (options.Contains("SMB-B112L"))
			{
				freqParam.Min = new FrequencyMagnitude("100kHz");
				freqParam.Max = new FrequencyMagnitude("12.75GHz");
				// This option keeps the full frequency span of SMB-B112 but raises the power floor
				// to -20dBm.
				powerParams.Min = new LogMagnitude("-20dBm");
				powerParams.Max = new LogMagnitude("30dBm");
			}

			if (options.Contains("SMB-B120"))
			{
				freqParam.Min = new FrequencyMagnitude("100kHz");
				freqParam.Max = new FrequencyMagnitude("20GHz");
				powerParams.Min = new LogMagnitude("-145dBm");
				// With SMB-B31 or SMB-B32 installed, the maximum is 30dBm; without either, it is
				// 12dBm.
				powerParams.Max = options.Contains("SMB-B31") || options.Contains("SMB-B32") ? new LogMagnitude("30dBm") : new LogMagnitude("12dBm");
			}

			if (options.Contains("SMB-B120L"))
			{
				freqParam.Min = new FrequencyMagnitude("100kHz");
				freqParam.Max = new FrequencyMagnitude("20GHz");
				powerParams.Min = new LogMagnitude("-20dBm");
				powerParams.Max = options.Contains("SMB-B31") || options.Contains("SMB-B32") ? new LogMagnitude("30dBm") : new LogMagnitude("12dBm");
			}

			if (options.Contains("SMB-B131"))
			{
				freqParam.Min = new FrequencyMagnitude("100kHz");
				freqParam.Max = new FrequencyMagnitude("31.8GHz");
				powerParams.Min = new LogMagnitude("-145dBm");
				powerParams.Max = options.Contains("SMB-B31") || options.Contains("SMB-B32") ? new LogMagnitude("30dBm") : new LogMagnitude("12dBm");
			}

			if (options.Contains("SMB-B140L"))
			{
				freqParam.Min = new FrequencyMagnitude("100kHz");
				freqParam.Max = new FrequencyMagnitude("40GHz");
				powerParams.Min = new LogMagnitude("-20dBm");
				powerParams.Max = options.Contains("SMB-B31") || options.Contains("SMB-B32") ? new LogMagnitude("30dBm") : new LogMagnitude("12dBm");
			}

			if (options.Contains("SMB-B140"))
			{
				freqParam.Min = new FrequencyMagnitude("100kHz");
				freqParam.Max = new FrequencyMagnitude("40GHz");
				powerParams.Min = new LogMagnitude("-145dBm");
				powerParams.Max = options.Contains("SMB-B31") || options.Contains("SMB-B32") ? new LogMagnitude("30dBm") : new LogMagnitude("12dBm");
			}

			if (options.Contains("SMB-B140N"))
			{
				freqParam.Min = new FrequencyMagnitude("100kHz");
				freqParam.Max = new FrequencyMagnitude("40GHz");
				powerParams.Min = new LogMagnitude("-145dBm");
				powerParams.Max = options.Contains("SMB-B31") || options.Contains("SMB-B32") ? new LogMagnitude("30dBm") : new LogMagnitude("12dBm");
			}

			// These blocks use an 8kHz floor. Their power maximum is 36dBm with both SMBB-K31 and
			// SMBB-B32, 30dBm with SMBB-K31 alone, and 18dBm without SMBB-K31.
			if (options.Contains("SMBB-B101"))
			{
				freqParam.Min = new FrequencyMagnitude("8kHz");
				freqParam.Max = new FrequencyMagnitude("1GHz");
				powerParams.Min = new LogMagnitude("-145dBm");
				if (options.Contains("SMBB-K31"))
					powerParams.Max = options.Contains("SMBB-B32") ? new LogMagnitude("36dBm") : new LogMagnitude("30dBm");
				else
					powerParams.Max = new LogMagnitude("18dBm");
			}

			if (options.Contains("SMBB-B103"))
			{
				freqParam.Min = new FrequencyMagnitude("8kHz");
				freqParam.Max = new FrequencyMagnitude("3GHz");
				powerParams.Min = new LogMagnitude("-145dBm");
				if (options.Contains("SMBB-K31"))
					powerParams.Max = options.Contains("SMBB-B32") ? new LogMagnitude("36dBm") : new LogMagnitude("30dBm");
				else
					powerParams.Max = new LogMagnitude("18dBm");
			}

			if (options.Contains("SMBB-B106"))
			{
				freqParam.Min = new FrequencyMagnitude("8kHz");
				freqParam.Max = new FrequencyMagnitude("6GHz");
				powerParams.Min = new LogMagnitude("-145dBm");
				if (options.Contains("SMBB-K31"))
					powerParams.Max = options.Contains("SMBB-B32") ? new LogMagnitude("36dBm") : new LogMagnitude("30dBm");
				else
					powerParams.Max = new LogMagnitude("18dBm");
			}
			#endregion
		}

		public override void Init()
		{
			EnableSRQ();

			// The reset comes before the status clear, so *CLS clears whatever status the reset
			// left behind.
			WriteSafe("*RST");
			WriteSafe("*CLS");

			// Internal turns automatic source selection off and External turns it on. Any other
			// value sends no command.
			switch (DeviceParameters.GetParameterValueString("ReferenceOscillator"))
			{
				case "Internal":
					WriteSafe("ROSC:SOUR:AUTO OFF");
					break;
				case "External":
					WriteSafe("ROSC:SOUR:AUTO ON");
					break;
			}
		}

		public override void SetFrequency(FrequencyMagnitude magnitude)
		{
			// A null frequency sends nothing. Otherwise the value is converted to MHz, so 2.4GHz
			// is sent as 2400 followed by the MHz suffix.
			if (magnitude != null)
				WriteSafe("FREQUENCY " + DoubleToString(magnitude.GetValue(FrequencyUnit.MHz)) + "MHz");
		}

		public override void SetPowerLevel(IDeviceParameter power)
		{
			if (power != null)
			{
				// The cast throws if the parameter is not a LogMagnitudeParameter. The level is
				// always sent in dBm.
				LogMagnitudeParameter log = (LogMagnitudeParameter)power;
				WriteSafe("POWER " + DoubleToString(log.Magnitude.GetValue(LogUnit.dBm)) + "dBm");
			}
		}

		public override void Start()
		{
			// Turns the RF output on. Frequency and power set earlier stay in effect.
			WriteSafe("OUTP:STAT ON");
		}

		public override void Stop()
		{
			// Turns the RF output off without changing the frequency or power settings.
			WriteSafe("OUTP:STAT OFF");
		}
	}
}
