/*
 * Drives a three-axis electric-field probe over a serial link with fixed settings, sending short
 * text queries and reading each reply at fixed character offsets. The constructor registers the
 * user-facing parameters. PreInit1 then reads identity, temperature, laser current, converter
 * voltage and the voltage report, picks the matching probe specification and fills in its
 * parameters. ReadData polls "D3" ReadoutCount times and averages each axis before Probe combines
 * the three values. Test shows the expected call order: Connect, PreInit1, Init, ReadData,
 * Disconnect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Elvadex.Common.Data;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers.FieldProbe;
using Elvadex.Hardware.Drivers.FieldProbe.ETS_HI6113;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;

namespace Elvadex.Hardware.Drivers.FieldProbe.ETS_HI6113
{	
	/// <summary>
	/// ETS Lindgren field probe
	/// </summary>
	public class ETS_HI61XX : FieldProbeDriver
    {
		/// <summary>
		/// Starts as the whole 100kHz–6GHz band. PreInit1 narrows it to the range of the detected
		/// probe model.
		/// </summary>
		private readonly FrequencyRange _frequencyRange;
		/// <summary>
		/// Holds the selected probe specification. PreInit1 selects it by name and writes into that
		/// specification's own parameters.
		/// </summary>
		private readonly FieldProbeSpecsValueParameter _probeParameter;
		private readonly StringParameter _nrReadOut;
		private readonly StringParameter _softwareRevision;
		private readonly StringParameter _SerialNumber;
		private readonly StringParameter _LaserCurrent;
		private readonly StringParameter _ConverterVoltage;
		private readonly StringParameter _VoltageReport;
		private readonly StringParameter _Temperature;
		


		/// <summary>
		/// Number of "D3" samples per ReadData call. It starts at 5 to match the default "Nr.Reads"
		/// choice and is changed only by NrReadOutChanged.
		/// </summary>
		private ushort ReadoutCount = 5 ;

		public ETS_HI61XX ()
		{
			ProbeSensorType = ProbeSensorType.ExternalSenzor;
			this.manufacturer = "ETS LINDGREN";
			this.models = new StringParameter(new[] { "HI-6113" });
			this._interface = new EnumParameter<Interfaces>(Interfaces.ASRL, new string[] { Interfaces.ASRL.ToString() });
			// Selectable addresses are "1" to "9", with "8" preselected.
			this._address = new StringParameter("8", new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9" });
			this.version = 1.2f;
			// The listener keeps ReadoutCount in step with this choice.
			_nrReadOut = new StringParameter("Nr.Reads", "5", new[] { "5", "6", "7", "8", "9", "10", "15", "20", "25", "30", "35", "40", "45", "50", "MAX" });
			_deviceParameters.Add(_nrReadOut);
			_nrReadOut.AddValueChangedListener(NrReadOutChanged);

			this._frequencyRange  = new FrequencyRange(null, null, "100kHz", "6GHz") { IsReadonly = true };
			this._deviceParameters.Add(this._frequencyRange);

			this._probeParameter = new FieldProbeSpecsValueParameter(null, CreateSensorsList()) {IsReadonly = true};
			this._probeParameter.ParameterValueChanged += (parameter) =>
			{
			};
			this._deviceParameters.Add(this._probeParameter);

			this._softwareRevision = new StringParameter("Software Revision", "") { IsReadonly = true };
			this._deviceParameters.Add(_softwareRevision);

			this._SerialNumber = new StringParameter("Serial Number", "") { IsReadonly = true };
			this._deviceParameters.Add(_SerialNumber);

			this._LaserCurrent = new StringParameter("Laser Current", "") { IsReadonly = true };
			this._deviceParameters.Add(_LaserCurrent);

			this._ConverterVoltage = new StringParameter("Converter Voltage", "") { IsReadonly = true };
			this._deviceParameters.Add(_ConverterVoltage);

			this._VoltageReport = new StringParameter("Voltage Report", "") { IsReadonly = true };
			this._deviceParameters.Add(_VoltageReport);

			this._Temperature = new StringParameter("Temperature", "") { IsReadonly = true };
			this._deviceParameters.Add(_Temperature);

		}

		public override SensorsList GetSensorsList()
		{
			// Returns a newly built list on every call, not the one held by _probeParameter.
			return CreateSensorsList();
		}

		private SensorsList CreateSensorsList()
		{
			// These are the three supported models, and PreInit1 searches this same set when
			// matching the probe's reported type.
			List<FieldProbeSpecification> specificationses = new List<FieldProbeSpecification>()
			{
				new HI6105(), new HI6153(),  new HI6122()
			};
			var sensorsList = new SensorsList(specificationses);
			return sensorsList;
		}

		private void NrReadOutChanged(IDeviceParameter parameter)
		{
			// A non-numeric choice such as "MAX" keeps the last count.
			ushort count;
			if (ushort.TryParse(this._nrReadOut.ToString(), out count))
				ReadoutCount = count;
		}

		protected override void ConfigureConnection(DeviceConnection conn)
		{
			//Parameters are Fixed 115200, 8, NONE, 1
			conn.SetComPortBaudrate(115200);
			conn.SetComPortDataBits(8);
			conn.SetComPortParity(0);
			conn.SetComPortStopBits(10);
			conn.SetComPortFlowControl(0);
			// 13 is the carriage-return character, used as the term char.
			conn.SetComPortTermChar(13);
			conn.SetComPortEndOut(2);
			conn.SetComPortEndIn(2);
		}



		override protected void PreInit1()
		{
			//Get Software Revision, Serial Number
			String strQuiry = QueryCommand("i");
			// The "i" reply carries the revision in characters 6–15 and the serial number in
			// 16–23. A shorter reply makes Substring throw and stops initialisation.
			_softwareRevision.ValueAsString = strQuiry.Substring(6, 10);
			_SerialNumber.ValueAsString = strQuiry.Substring(16, 8);

			//Get Temperature
			strQuiry = QueryCommand("tc");
			// In the "tc" reply, the five characters from offset 3 hold the value shown in degrees
			// Celsius.
			_Temperature.ValueAsString = (strQuiry.Substring(3, 5)) + " C°";

			//Get Laser Current
			strQuiry = QueryCommand("n");
			// Checking if the laser is working and reset it if it is non
			if (DeviceDriver.StringToDouble(strQuiry.Substring(2, 5)) < 0.1)
			{
				// A current below 0.1 counts as the laser being off. "r" resets it, and the 5 s
				// pause lets it come up before the current is read again, which happens once only.
				QueryCommand("r");
				Thread.Sleep(5000);
				strQuiry = QueryCommand("n");
			}

			_LaserCurrent.ValueAsString = (strQuiry.Substring(2, 5)) + " A";
			
			//Get Converter Voltage
			strQuiry = "";
			double voltage = 0;
			int i = 0;
			// Retries "B" up to 10 times, 500 ms apart, until a non-zero value parses. If all 10
			// reads give zero, the last reply is still shown.
			while (i < 10 && voltage == 0)
			{
				strQuiry = QueryCommand("B");
				voltage = DeviceDriver.StringToDouble(strQuiry.Substring(2, 5));
				i++;
				Thread.Sleep(500);
			}
			_ConverterVoltage.ValueAsString = (strQuiry.Substring(2, 5)) + " V";

			//Get Voltage Report
			strQuiry = QueryCommand("BP");
			// Two hex digits at offsets 2–3 give the percentage, for example "4B" becomes 75.
			Int32 value = int.Parse(strQuiry.Substring(2, 2), NumberStyles.HexNumber);
			char c = strQuiry[4];

			_VoltageReport.ValueAsString = value.ToString() + " %";
			// The percentage is stored before this check, so it stays visible even when
			// initialisation fails here.
			if (c.Equals('F'))
			{
				throw new IOException("Not sufficient voltage of the probe");
			}

			//get Probe type
			try
			{
				strQuiry = QueryCommand("I");
				// The four characters from offset 2 form the model code, so "6105" gives
				// "HI-6105", which is matched against the end of each sensor name.
				String sensorType = "HI-" + strQuiry.Substring(2, 4);

				// If no name matches, the probe parameter and frequency range keep their earlier
				// values and no error is raised.
				foreach (var item in CreateSensorsList().GetNames())
				{
					if (item.EndsWith(sensorType))
					{
						_probeParameter.ValueAsString = item;
						FrequencyRange range = _probeParameter.Magnitude.Value.FrequencyRange;
						_frequencyRange.Min = range.Min;
						_frequencyRange.Max = range.Max;
						//set Device Parameters
						_probeParameter.Magnitude.Value.DeviceParameters.Get("Software Revision").ValueAsString = strQuiry.Substring(6, 10);
						_probeParameter.Magnitude.Value.DeviceParameters.Get("Serial Number").ValueAsString = strQuiry.Substring(16, 8);
						// Characters 24–31, read as AABBCCCC, are reordered to "BB.AA.CCCC".
						String tmp = (strQuiry.Substring(26, 2) + '.' + strQuiry.Substring(24, 2) + '.' + strQuiry.Substring(28, 4));
						_probeParameter.Magnitude.Value.DeviceParameters.Get("Calibration Date").ValueAsString = tmp;

						// "TC" in upper case is a separate query from "tc", and its value starts
						// at offset 2.
						strQuiry = QueryCommand("TC");
						_probeParameter.Magnitude.Value.DeviceParameters.Get("Temperature").ValueAsString = (strQuiry.Substring(2, 5)) + " C°";
						break;
					}
				}
			}
			catch (Exception e)
			{
				// Any failure in this block, including a reply that is too short, surfaces as this
				// one IOException with the cause attached.
				throw new IOException("Unable to get sensor name.", e);
			}
		}


	    public override void Init()
		{
		}

		public override void SetFrequency(FrequencyMagnitude magnitude)
		{
			
		}

		public override FieldProbeOutput ReadData()
		{
			// The arrays are sized from ReadoutCount at call time, so a change of "Nr.Reads"
			// applies from the next read.
			Double[] x = new Double[ReadoutCount];
			Double[] y = new Double[ReadoutCount];
			Double[] z = new Double[ReadoutCount];

			String temp = "";
			for (int i = 0; i < ReadoutCount; i++)
			{
				try
				{
					temp = QueryCommand("D3");
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
					Console.WriteLine(e.Message);
					// A failed read is passed to the caller, so no substitute values are averaged
					// in with the real ones.
					throw new IOException("Unable to read field data.", e);
				}

				// Each "D3" reply holds three five-character fields at offsets 2, 7 and 12, one
				// each for the x, y and z axes.
				x[i] = StringToDouble(temp.Substring(2, 5));
				y[i] = StringToDouble(temp.Substring(7, 5));
				z[i] = StringToDouble(temp.Substring(12, 5));
			}
			
			// Each axis is reduced to one value before the axes are combined, so the result is
			// built from averaged components, not from averaged combined magnitudes.
			Double fx= Tools.WeightedAverage(x, 10);
			Double fy= Tools.WeightedAverage(y, 10);
			Double fz= Tools.WeightedAverage(z, 10);

			// The values are passed in V/m together with the probe's field type.
			return Probe.CalculateProbeFieldOutput(fx, fy, fz, FieldStrengthUnit.Vperm, Probe.FieldType, null);

		}

		public override void Stop()
		{
			
		}

		public override AngleMagnitude GetAxisAngle(FieldAxis axis)
		{
			// Every axis reports an angle of zero.
			return new AngleMagnitude(0M);
		}

		public override void Test()
		{
			// Any exception is written to the console and not rethrown.
			try
            {
				this.Connect();
				this.PreInit1();
				this.Init();
				Console.WriteLine("Read: " + this.ReadData());
                this.Disconnect();
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
		}
	}
}
