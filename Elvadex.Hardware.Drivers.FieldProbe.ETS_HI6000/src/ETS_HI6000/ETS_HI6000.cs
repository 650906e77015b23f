/*
 * Driver for a field probe. The constructor registers the readout count, a frequency range, the
 * probe specifications, the channel, and read-only battery, temperature and revision parameters.
 * After connecting, PreInit1 checks that the probe answers the identification query, fills the
 * read-only parameters from query replies and copies the selected probe's frequency range.
 * ReadData sends RPRB for the chosen channel ReadoutCount times, parses three axis values from
 * each reply, averages each axis and converts the result through Probe. ReadoutCount is the state
 * shared between the Nr.Reads change handler and ReadData.
 */
using Elvadex.Common.Data;

using System;
using System.Collections.Generic;
using System.Threading;

using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers.FieldProbe.ETS_HI60xx;
using Elvadex.Hardware.Drivers.FieldProbe.ETS_HI6113;

using Elvadex.Hardware.Visa;

namespace Elvadex.Hardware.Drivers.FieldProbe.ETS_HI6000
{
    public class ETS_HI6000 : FieldProbeDriver
    {
        #region Definitions
        #endregion

        #region Private Properties

        #endregion

        #region Internal   Properties
        private readonly FrequencyRange _frequencyRange;
        private readonly FieldProbeSpecsValueParameter _probeParameter;
        private readonly StringParameter _nrReadOut;
        private readonly StringParameter _channel;
        private readonly StringParameter _SW_Revision;
        private readonly StringParameter _BatteryCapacity;
        private readonly StringParameter _Temperature;
        /// <summary>
        /// Sets how many RPRB queries each ReadData call makes and the length of each axis array.
        /// It starts at 5 to match the initial Nr.Reads choice.
        /// </summary>
        private UInt16 ReadoutCount = 5;
        #endregion
        #region Abstract   Properties
        #endregion

        #region Private Methods

        #endregion

        #region Public     Properties

        #endregion

        #region Abstract   Methods

        #endregion

        #region Internal   Methods

        /// <summary>
        /// Subscribed to _nrReadOut in the constructor. It reads the parameter's current text
        /// rather than using the passed argument, so choosing "15" sets ReadoutCount to 15.
        /// </summary>
        private void NrReadOutChanged(IDeviceParameter parameter)
        {
            // A non-numeric choice in Nr.Reads, such as "No", leaves ReadoutCount unchanged.
            ushort count;
            if (ushort.TryParse(_nrReadOut.ToString(), out count))
                ReadoutCount = count;
        }

        #endregion

        #region Public     Methods

        public ETS_HI6000() 
		{
			manufacturer = "ETS LINDGREN";
			models = new StringParameter(new[] { "HI-6100" });

			ProbeSensorType = ProbeSensorType.ExternalSenzor;

			_interface = CreateInterfaceParameter(false, false, false);
			
			_address = new StringParameter("8", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9" });
			version = 1.2f;

			// The choices run from 5 to 50, plus "No", which NrReadOutChanged ignores.
			_nrReadOut = new StringParameter("Nr.Reads", "5", new[] { "5","6","7","8","9","10","15","20", "25", "30", "35", "40", "45", "50", "No" });
			_deviceParameters.Add(_nrReadOut);
			_nrReadOut.ParameterValueChanged += NrReadOutChanged;

			// This span is only a starting value: PreInit1 overwrites Min and Max with those of
			// the selected probe specification.
			_frequencyRange = new FrequencyRange(min: "100kHz", max: "6GHz") { IsReadonly = true };
			_deviceParameters.Add(_frequencyRange);

			_probeParameter = new FieldProbeSpecsValueParameter( null, CreateSensorsList()) { IsReadonly = true };
			_probeParameter.ParameterValueChanged += p => { };
			_deviceParameters.Add(_probeParameter);

			// Kept in _specialParameters rather than _deviceParameters and limited to "1" to "4".
			// ReadData inserts its text into the RPRB query.
			_channel = new StringParameter("Channel", "1", new[] { "1", "2", "3", "4" }) { CanHaveCustomValue = false };
			_specialParameters.Add(_channel);

			_BatteryCapacity = new StringParameter("Battery Capacity", "")
			{
				IsReadonly = true
			};
			_deviceParameters.Add(_BatteryCapacity);

			_Temperature = new StringParameter("Temperature", "")
			{
				IsReadonly = true
			};
			_deviceParameters.Add(_Temperature);
			_SW_Revision = new StringParameter("Software Revision", "");
			_SW_Revision.IsReadonly = true;
			_deviceParameters.Add(_SW_Revision);


		}

	    public override SensorsList GetSensorsList() => CreateSensorsList();

		/// <summary>
		/// Builds a new list of the six specifications on every call, so GetSensorsList and
		/// PreInit1 each get their own instance.
		/// </summary>
		private SensorsList CreateSensorsList() => new SensorsList(new List<FieldProbeSpecification>
            {
                new HI6105(),
                new HI6153(),
                new HI6122(),
                new HI6053(),
                new HI6022(),
                new HI6005()
            });

        protected override void ConfigureConnection(
	        DeviceConnection conn)
        {
	        // Reads end at 0xA, the line-feed character. If it is left in a reply, ReadData's Trim
	        // removes it.
	        conn.TerminationCharacterEnabled = true;
	        conn.TerminationCharacter = 0xA;
	        conn.SendEndOnWrites = true;
	        conn.SuppressEndOnReads = false;
        }

        protected override void PreInit1()
		{
			//Throw an exception if device doesn't respond on the port
			try
			{
				// Only an IOException is caught here. The connection is closed before the
				// replacement exception is thrown, and the identification reply itself is not
				// used.
				QueryCommand(Commands.GetIdentification);
			}
			catch (System.IO.IOException)
			{
				this.Disconnect();
				throw new System.IO.IOException("Probe doesn't respond on the given port.");
			}
			//Battery Capacity
			string BatteryCapcity = QueryCommand(Commands.GetBatteryVoltage);
			var indexOfPercent = BatteryCapcity.IndexOf('%');
			// Keeps the text up to and including the first '%', so a reply such as "85%,3.9V"
			// becomes "85%". With no '%', IndexOf returns -1 and the value becomes empty.
			_BatteryCapacity.ValueAsString = BatteryCapcity.Substring(0, indexOfPercent+1);
			//temperature
			string temperature = QueryCommand(Commands.GetTemperature);
			// Takes the first three characters of the reply and appends the unit. A reply shorter
			// than three characters makes Substring throw.
			_Temperature.ValueAsString = (temperature.Substring(0, 3) + " °C");
			//get SW Revision
			string swRevData = QueryCommand(Commands.GetSoftwareRevision);
			_SW_Revision.ValueAsString = swRevData.Substring(0, 8);
			var sensorList = CreateSensorsList();
			var names = sensorList.GetNames();
			// Copies the selected specification's frequency limits into the driver's read-only
			// range parameter.
			var freqRange = _probeParameter.Magnitude.Value.FrequencyRange;
			_frequencyRange.Min = freqRange.Min;
			_frequencyRange.Max = freqRange.Max;
		}

		
		public override void Init()
		{ }

		public override void SetFrequency(FrequencyMagnitude magnitude)
		{
		}

		public override FieldProbeOutput ReadData()
		{
			// Each array holds one sample per query for its axis and is sized by ReadoutCount on
			// entry.
			double[] Ex = new double[ReadoutCount];
			double[] Ey = new double[ReadoutCount];
			double[] Ez = new double[ReadoutCount];
			
			string response = "";
			//read the peak channels in the requested amount of readouts 
			for (int ReadCount = 0; ReadCount < ReadoutCount; ReadCount++)
			{
				// A failed query is reported and rethrown, so no sample is taken from a stale or
				// empty response.
				try
				{
					// With channel "2", the text sent is "RPRB,2".
					response = QueryCommand(string.Format(Commands.SetProbeFieldValues, _channel.ValueAsString));

				}
				catch (Exception e)
				{
					Console.WriteLine(e);
					Console.WriteLine(e.Message);
					throw;

				}

				response = response.Trim();
				//sample reply: 00382,00005,00015,00003
				string[] responseArray = response.Split(',');
				//take the first (5) digits of the string, discard the last one
				Ex[ReadCount] = StringToDouble(responseArray[1].Substring(0, 5));
				Ey[ReadCount] = StringToDouble(responseArray[2].Substring(0, 5));
				Ez[ReadCount] = StringToDouble(responseArray[3].Substring(0, 5));
				// The pause follows every query, including the last, so with the default of 5
				// reads a call sleeps for at least one second.
				Thread.Sleep(200);
			}

			// Each axis is reduced to a single value by Tools.WeightedAverage over its collected
			// samples.
			double XPeak = Tools.WeightedAverage(Ex, 10);
			double YPeak = Tools.WeightedAverage(Ey, 10);
			double ZPeak = Tools.WeightedAverage(Ez, 10);
			// The three averages are passed in dBuV/m, together with the probe's field type.
			return Probe.CalculateProbeFieldOutput(XPeak, YPeak, ZPeak, FieldStrengthUnit.dBuVperm, Probe.FieldType);
		}

		public override void Stop()
		{
		}

		//not supported by device
		public override AngleMagnitude GetAxisAngle(FieldAxis axis) => new AngleMagnitude(0);

        #region Test  Methods

		/// <summary>
		/// Runs the whole sequence once and prints any exception instead of rethrowing it. After an
		/// exception, the Disconnect call in this method is skipped.
		/// </summary>
		public override void Test()
		{
			try
			{
				Connect();
				PreInit1();
				Init();
				Console.WriteLine("Read: " + ReadData());
				Disconnect();
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
		}

        #endregion
        #endregion
    }
}
