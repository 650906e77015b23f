/*
 * Exposes a power sensor as a PowerMeterDriver by sending text commands and parsing replies. The
 * constructor sets the model list, the interface choice, a default address and the device
 * parameters with default limits. PreInit1 queries the instrument's info text and replaces the
 * model and the frequency and power limits with the reported values. Init stops measuring, resets
 * the device and sets dBm as the power unit, which ReadSensor relies on. Each Set method turns one
 * parameter value into commands.
 */
using System;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;

namespace Elvadex.Hardware.Drivers.Powermeter.RSNRPxxS
{
	public class RSNRP6A : PowerMeterDriver
	{
		public RSNRP6A()
		{
			manufacturer = "Rohde&Schwarz";
			models = new StringParameter( new string[] { "NRP6A", "NRP6AN", "NRP18A", "NRP18AN" } );
			_interface = new EnumParameter<Interfaces>( Interfaces.TCPIP, new string[] { Interfaces.TCPIP.ToString(), Interfaces.USB.ToString() } );
			_address = new StringParameter( "0x0AAD::0x0137::101479" );
			version = 1.0f;
			// These limits are read-only defaults that PreInit1 overwrites with values reported by
			// the instrument.
			_deviceParameters.Add( new FrequencyRange( min: "10MHz" , max: "50GHz"   ) { IsReadonly = true } );
			_deviceParameters.Add( new PowerRange    ( "PowerLevel", min: "-20dBm", max: "0dBm"  ) { IsReadonly = true } );
			_deviceParameters.Add( new StringParameter( "PowerMeterRange", "Auto",  new string[] { "Auto", "0", "1", "2" } ) );
			_deviceParameters.Add( new TimeParameter("IntegrationTime", "0.02s",  min: "8.0E-6s", max: "2s", predefinedValues: new string[] { "0.001s", "0.02s", "0.1s", "1s", "Param" } ) );
			_deviceParameters.Add( new StringParameter( "PowermeterAverage", "Auto",  new string[] { "Auto", "1", "3", "10", "20" } ) );
		}

		protected override void PreInit1()
		{
			string str = QueryCommand("SYST:INFO?").Trim();

			// Returns the text after the first colon, so "Type:NRP18A" gives "NRP18A". With no
			// colon, IndexOf gives -1 and the whole line is returned.
			Func<string, string> parseValue = (string line) => line.Substring(line.IndexOf(":") + 1);

			PowerRange powerLevelParam = _deviceParameters.Get<PowerRange>("PowerLevel");

			// Lines that start with none of the prefixes below are ignored.
			foreach( string line in str.Split( '\n' ) ) 
			{
				if (line.StartsWith("Type:"))
				{
					string type = parseValue(line);
					models.ValueAsString = type;
				}
				else if (line.StartsWith("MinFreq:"))
				{
					string minFreqStr = parseValue(line);
					// Frequencies are reported in Hz and divided by 1e6, so 50000000000 becomes
					// 50000 MHz.
					FrequencyRange.Min = new FrequencyMagnitude(StringToDecimal(minFreqStr) / (decimal) 1e6, FrequencyUnit.MHz);
				}
				else if (line.StartsWith("MaxFreq:"))
				{
					string maxFreqStr = parseValue(line);
					FrequencyRange.Max = new FrequencyMagnitude(StringToDecimal(maxFreqStr) / (decimal) 1e6, FrequencyUnit.MHz);
				}
				else if (line.StartsWith("MinPower:"))
				{
					string minPowerStr = parseValue(line);
					// Power is reported in watts and converted to dBm. The int cast drops the
					// fraction toward zero, so -20.7 dBm becomes -20.
					powerLevelParam.Min = new LogMagnitude(Convert.ToDecimal((int) Common.Data.UnitConversions.WattTodBm(StringToDouble(minPowerStr))), LogUnit.dBm);
				}
				else if (line.StartsWith("MaxPower:"))
				{
					string maxPowerStr = parseValue(line);
					powerLevelParam.Max = new LogMagnitude(Convert.ToDecimal((int) Common.Data.UnitConversions.WattTodBm(StringToDouble(maxPowerStr))), LogUnit.dBm);
				}
			}
		}

		public override void Init()
		{
			EnableSRQ();
			// Continuous triggering is turned off and any running measurement is aborted before
			// the reset.
			Write( "INIT:CONT OFF" );
			Write( "ABORT" );
			Write( "*RST" );
			WriteSafe( "UNIT:POWER DBM" );
		}

		public virtual void SetPowerMeterRange( IDeviceParameter param )
		{
			// Set to Auto Range or specified Max Range
			string powermeterRange = param.ValueAsString;
			if (powermeterRange == SpecialValuesEnum.Auto.ToString())
			{
				WriteSafe( "RANGE:AUTO ON" );
			}
			else
			{
				WriteSafe( "RANGE:AUTO OFF" );
				// Any value other than Auto is sent unchanged as the range.
				WriteSafe( "RANGE " + powermeterRange );
			}
		}

		public virtual void SetIntegrationTime( IDeviceParameter param )
		{
			string integrationTime = ((TimeParameter)param).ValueInDefaultUnitsAsString;
			WriteSafe( "APERTURE " + integrationTime );
		}

		public virtual void SetPowermeterAverage( IDeviceParameter param )
		{
			// Set to Auto Average
			// or set to specified number of Averages
			string powermeterAverage = param.ValueAsString;
			if ( powermeterAverage == SpecialValuesEnum.Auto.ToString())
			{
				WriteSafe( "AVER:COUNT:AUTO ON" );
				WriteSafe( "AVER ON" );
			}
			else
			{
				WriteSafe( "SENS:AVER:COUN:AUTO OFF" );
				WriteSafe( "AVER:COUNT " + powermeterAverage );
				WriteSafe( "AVER ON" );
			}
		}

		public override LogMagnitude ReadSensor( int sensorNumber )
		{
			// Only sensor 1 is accepted.
			if (sensorNumber != 1) throw new ArgumentOutOfRangeException( "Invalid sensor number " + sensorNumber );
			// INIT starts a single measurement, and FETCH? returns its result, which ReadString
			// then reads.
			WriteSafe( "INIT" );
			Write( "FETCH?" );
			return new LogMagnitude(Convert.ToDecimal(StringToDouble(ReadString())), LogUnit.dBm);	// the NRP6 returns the power in dBm
		}

		public override void SetFrequency( FrequencyMagnitude frequency )
		{
			// The frequency is always sent in Hz.
			WriteSafe( "SENS:FREQ " + DoubleToString( frequency.GetValue( FrequencyUnit.Hz ) ) );
		}
	}
}
