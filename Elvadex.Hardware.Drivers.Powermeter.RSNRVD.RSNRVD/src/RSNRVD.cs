/*
 * Driver for a two-input power meter reached over a VISA connection. The constructor registers a
 * fixed 10 MHz–50 GHz frequency range and two sensor/power-level parameter pairs that start as
 * "None". PreInit1 replaces a name with "NRV-Z1" when that input reports such a sensor, and
 * SetRangesForSensorName maps each name to its limits. Readings arrive through service requests:
 * Init enables them, the nested handler stores each reply in the static retvalue, and ReadSensor
 * parses that field after triggering.
 */
using System;
using System.IO;
using System.Threading;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;
using Elvadex.Common.Data;

namespace Elvadex.Hardware.Drivers.Powermeter.RSNRVD
{
	public class RSNRVD : PowerMeterDriver
	{
		public RSNRVD()
		{
			manufacturer = "Rohde&Schwarz";
			models = new StringParameter(new[] { "NRVD" });
			_interface = CreateInterfaceParameter(false, false, false);
			_address = new StringParameter("20", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
			version = 1.0f;

			_deviceParameters.Add(new FrequencyRange(null, null, "10MHz", "50GHz") { IsReadonly = true });
			_deviceParameters.Add(CreateSensorAndPowerlevelParameters("Sensor1", "PowerLevel1", new[] { "None" }));
			_deviceParameters.Add(CreateSensorAndPowerlevelParameters("Sensor2", "PowerLevel2", new[] { "None" }));

			OutputQueueHandler = new OutputQueueHandlerImpl();

		}

		protected override void PreInit1()
		{
			try
			{
				// If either query throws IOException, the remaining check is skipped and the
				// sensor names keep their current values.
				if (QueryCommand("INP1:SENS:INFO?").Trim().Contains("NRV-Z1"))
				{
					_deviceParameters.Get<StringParameter>("Sensor1").ValueAsString = "NRV-Z1";
				}
				if (QueryCommand("INP2:SENS:INFO?").Trim().Contains("NRV-Z1"))
				{
					_deviceParameters.Get<StringParameter>("Sensor2").ValueAsString = "NRV-Z1";
				}
			}
			catch (IOException)
			{
			}
		}

		protected override void SetRangesForSensorName(string sensorName, FrequencyRange fr, PowerRange powerRange)
		{
			switch (sensorName)
			{
				case "None":
					fr.Min = new FrequencyMagnitude("0MHz");
					fr.Max = new FrequencyMagnitude("0MHz");
					if (powerRange != null)
					{
						powerRange.Min = new LogMagnitude("0dBm");
						powerRange.Max = new LogMagnitude("0dBm");
					}
					break;
				case "NRV-Z1":
					fr.Min = new FrequencyMagnitude("10MHz");
					fr.Max = new FrequencyMagnitude("18GHz");
					powerRange.Min = new LogMagnitude("-67dBm");
					powerRange.Max = new LogMagnitude("+13dBm");
					break;
			}
		}

		public override void Init()
		{
			EnableSRQ();
			Write("*RST;STAT:PRESET");
			Thread.Sleep(500);
			// Bit value 32 enables service requests from the IEEE 488.2 event status summary bit.
			Write("*SRE 32");
			Write("AMPL:UNIT DBM");
		}

		public override LogMagnitude ReadSensor(int sensorNumber)
		{
			Write("INP:NSEL " + sensorNumber);
			WriteSafe("*TRG");
			// The parsed value is whatever the service-request handler last stored, read as dBm
			// because Init selects that unit.
			return new LogMagnitude(Convert.ToDecimal(DeviceDriver.StringToDecimal(retvalue)), LogUnit.dBm);
		}

		public override void SetFrequency(FrequencyMagnitude frequency)
		{
			Write("SENS:CORR:FREF " + DeviceDriver.DoubleToString(frequency.GetValue(FrequencyUnit.MHz)));
		}


		/// <summary>
		/// Because this field is static, every instance of this driver shares it, and the last
		/// reply read by any handler overwrites the others.
		/// </summary>
		static String retvalue = "";

		private class OutputQueueHandlerImpl : IStbHandler
		{
			public void Process(int stb, DeviceConnection conn)
			{
				retvalue = conn.ReadString(false);
			}
		}

	}
}
