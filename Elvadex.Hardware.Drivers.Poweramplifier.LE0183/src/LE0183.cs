/*
 * Drives a two-band power amplifier setup. Each band's amplifier is reached over its own TCP/IP
 * VISA connection, and the RF relays are switched through the inherited Write method. Init opens
 * both amplifier connections, checks that each identifies itself, sets the relays to the output 1
 * pattern and marks band 1 as active. Start, Stop and SetBand use _myband to choose which
 * amplifier's RF output to switch, so Init must run before them. The gain and power series are
 * constants laid over the ranges returned by GetDeviceBands.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Elvadex.Hardware.Drivers.Poweramplifier.LE0183
{
    /// <summary>
    /// Simple power driver for amplifier LE0183
    /// </summary>
    public class LE0183 : PowerAmplifierDriver
    {
        #region Private fields

        /// <summary>
        /// Band 1 IP address
        /// </summary>
        private const string band1address = "amp-band1.example:5025";

        /// <summary>
        /// Band 2 IP address
        /// </summary>
        private const string band2address = "amp-band2.example:5025";

        /// <summary>
        /// Address of National Instruments VISA server
        /// </summary>
        private const string NIserveraddress = "visa://visa-server.example";

        /// <summary>
        /// Amplifier connection 1
        /// </summary>
        private DeviceConnection _amp1;

        /// <summary>
        /// Amplifier connection 2
        /// </summary>
        private DeviceConnection _amp2;

        /// <summary>
        /// My band - 1 or two
        /// </summary>
        private int _myband = 1;

        #endregion Private fields

        #region Methods

        /// <summary>
        /// ctor
        /// </summary>
        public LE0183()
        {
            // The constructor only fills the description and parameter lists the base class
            // exposes; no connection is opened until Init.
            manufacturer = "Agilent Technologies";
            models = new StringParameter(new[] { "11713C" });
            version = 1;
            DriverForInternalUse = true;
            _interface = CreateInterfaceParameter(true, false, false);
            // The address parameter defaults to "29" and offers the listed choices; Init ignores
            // it and uses the fixed band addresses above.
            _address = new StringParameter(
                "29",
                new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "192.168.10.10" }
            );
            // add device-specific parameters
            _deviceParameters.Add(new IntegerParameter("Band", 1, new[] { "1", "2", "Param", "Auto" }));
            // The two band ranges overlap between 80 MHz and 250 MHz, so a frequency in that span
            // fits either band.
            _deviceParameters.Add(new FrequencyRange("Band 1", null, "9kHz", "250MHz") { IsReadonly = true });
            _deviceParameters.Add(new FrequencyRange("Band 2", null, "80MHz", "1GHz") { IsReadonly = true });
            _deviceParameters.Add(new StringParameter("Output", "1", new[] { "1", "2", "3", "4" }));
            // This unnamed range spans both bands together, from the lowest band 1 frequency to
            // the highest band 2 frequency.
            _deviceParameters.Add(new FrequencyRange(null, null, "9kHz", "1GHz") { IsReadonly = true });
            // Default, minimum and maximum are all 40 dB, so the gain parameter holds a single
            // fixed value.
            _deviceParameters.Add(new LogMagnitudeParameter("PowerGain", "40dB", "40dB", "40dB") { IsReadonly = true });
            _deviceParameters.Add(new PowerRange("PowerLevel", null, "-60dBm", "43dBm") { IsReadonly = true });
            _deviceParameters.Add(new PowerRange("Max Input", "10dBm", "-90dBm", "10dBm") { IsReadonly = true });
            _deviceParameters.Add(new PowerRange("Noise Power", "-170dBm", "-170dBm", "-170dBm") { IsReadonly = true });
        }

        /// <summary>
        /// Conigure specific connection that should be set by hand
        /// </summary>
        /// <param name="conn">connection to be configured</param>
        protected override void ConfigureConnection(DeviceConnection conn)
		{
			// No settings are applied here; the override only pauses 100 ms.
			Thread.Sleep(100);
		}

        /// <summary>
        /// Release device
        /// </summary>
        public override void Deinit()
        {
            // The null-conditional calls keep Deinit from throwing when Init never ran or failed
            // before creating the second connection.
            base.Deinit();
            _amp1?.Deinit();
            _amp2?.Deinit();
        }

        /// <summary>
        /// Init device
        /// </summary>
        public override void Init()
        {
            // The band address is resolved through the VISA server address rather than opened
            // locally.
            _amp1 =
                new DeviceConnection(
                    Interfaces.TCPIP,
                    band1address,
                    NIserveraddress
                );
            _amp1.Open();

            // Line feed (0xA) is set as the termination character, with its flag enabled, before
            // the first query.
            _amp1.TerminationCharacterEnabledAndAdded = true;
            _amp1.TerminationCharacter = 0xA;

            // "*IDN?" is the standard SCPI identification query. If the reply lacks the expected
            // substring, an IOException is thrown, and the second connection is then never
            // created.
            if (!_amp1.Query("*IDN?").Contains("BBA150"))
            {
                throw new IOException("Amplifier LE0181 does not respond.");
            }

            // The second amplifier is opened and checked exactly like the first.
            _amp2 =
                new DeviceConnection(
                    Interfaces.TCPIP,
                    band2address,
                    NIserveraddress
                );

            _amp2.Open();

            _amp2.TerminationCharacterEnabledAndAdded = true;
            _amp2.TerminationCharacter = 0xA;

            if (!_amp2.Query("*IDN?").Contains("BBA150"))
            {
                throw new IOException("Amplifier LE0182 does not respond.");
            }

            // postavi stanje RF relejah
            Write("OPEN (@103)");
            // These three relay writes match SetOutput case "1": 103 open, 102 closed, 109 open.
            Write("CLOSE (@102)");
            Write("OPEN (@109)");
            Thread.Sleep(100);
            // Band 1 is marked active, but its RF output is not switched on here; Start does that.
            _myband = 1;
        }

        /// <summary>
        /// Get gain series
        /// </summary>
        /// <returns>Series</returns>
        public override List<Common.Data.FrequencyLogMagnitudeSeries> GetGainSeries()
        {
            // Indexes 0 and 1 are read, so GetDeviceBands must return at least two bands, in band
            // 1 then band 2 order.
            var b = GetDeviceBands();
	        // Both bands report a flat 40 dB gain across their whole range. This is a fixed value
	        // and is not read from the amplifiers.
	        return new List<FrequencyLogMagnitudeSeries>
	        {
		        new FrequencyLogMagnitudeSeries(
			        "Band 1",
			        b[0].StartFrequency.GetValue(FrequencyUnit.MHz).Value,
			        b[0].StopFrequency.GetValue(FrequencyUnit.MHz).Value, new LogMagnitude("40dB")),
		        new FrequencyLogMagnitudeSeries(
			        "Band 2",
			        b[1].StartFrequency.GetValue(FrequencyUnit.MHz).Value,
			        b[1].StopFrequency.GetValue(FrequencyUnit.MHz).Value, new LogMagnitude("40dB"))
	        };
        }

        /// <summary>
        /// Get power series
        /// </summary>
        /// <returns>Series</returns>
        public override List<FrequencyLogMagnitudeSeries> GetPowerSeries()
        {
            // The 45 dBm level is a constant placed on each band's range; nothing is queried from
            // the amplifiers.
            var b = GetDeviceBands();
	        return new List<FrequencyLogMagnitudeSeries>
	        {
		        new FrequencyLogMagnitudeSeries(
			        "Band 1",
			        b[0].StartFrequency.GetValue(FrequencyUnit.MHz).Value,
			        b[0].StopFrequency.GetValue(FrequencyUnit.MHz).Value, new LogMagnitude("45dBm")),
		        new FrequencyLogMagnitudeSeries(
			        "Band 2",
			        b[1].StartFrequency.GetValue(FrequencyUnit.MHz).Value,
			        b[1].StopFrequency.GetValue(FrequencyUnit.MHz).Value, new LogMagnitude("45dBm"))
	        };
        }

        /// <summary>
        /// Set frequency
        /// </summary>
        /// <param name="frequency">Frequency</param>
        public override void SetFrequency(Elvadex.Common.Data.FrequencyMagnitude frequency)
        {
            // odredi band
            base.PerformBandSelection(frequency);
        }

		/// <summary>
		/// Maps an output value to states of relays 103, 102 and 109. "1" gives open/closed/open,
		/// "2" all open, "3" closed/closed/open and "4" all closed. Any other value writes nothing,
		/// and neither _myband nor the amplifier RF state changes.
		/// </summary>
		public virtual void SetOutput(IDeviceParameter param)
		{
			switch (param.ValueAsString)
			{
				//BBA-250-26F
				case "1":
					// SWP13-19k-6-F
					Write("OPEN (@103)");
					// HSW2-188-2-F
					Write("CLOSE (@102)");
					// HSW2-188-1-F 
					Write("OPEN (@109)");
					break;

				//SWP13-19k-5-F
				case "2":
					Write("OPEN (@103)");
					Write("OPEN (@102)");
					Write("OPEN (@109)");
					break;

				//SD-1000-20-F
				case "3":
					// SWP13-19k-6-F
					Write("CLOSE (@103)");
					// HSW2-188-2-F
					Write("CLOSE (@102)");
					// HSW2-188-1-F 
					Write("OPEN (@109)");
					break;
				case "4":
					// SWP13-19k-6-F
					Write("CLOSE (@103)");
					// HSW2-188-2-F
					Write("CLOSE (@102)");
					// HSW2-188-1-F 
					Write("CLOSE (@109)");
					break;
			}
		}

        /// <summary>
        /// Start measurement
        /// </summary>
        /// <param name="frequencyRange">frequency</param>
        /// <param name="frequencyBands">Band frequencyBands</param>
        public override void Start(FrequencyRange frequencyRange, List<FrequencyBand> frequencyBands)
        {
            // The base start runs first. Then only the active band's amplifier output is switched
            // on.
            base.Start(frequencyRange, frequencyBands);
            // turn on the amplifier
            if (_myband == 1)
            {
                _amp1.Write("RF:OUTPUT:STATE ON", true);
            }
            else
            {
                _amp2.Write("RF:OUTPUT:STATE ON", true);
            }
            // This blocks the calling thread for 20 seconds, the same warm-up wait SetBand uses
            // after a switch.
            Thread.Sleep(20000);
        }

        /// <summary>
        /// Set amplifier band
        /// </summary>
        /// <param name="parameter"></param>
		protected override void SetBand(IDeviceParameter parameter)
		{
			// The parameter text is converted to decimal and compared with the integer _myband. A
			// value equal to the active band does nothing.
			decimal band = StringToDecimal(parameter.ValueAsString);

			if (_myband != band)
			{
				// turn off amplifier
				if (_myband == 1)
				{
					_amp1.Write("RF:OUTPUT:STATE OFF", true);
				}
				else
				{
					_amp2.Write("RF:OUTPUT:STATE OFF", true);
				}
				// The old amplifier's output is switched off 500 ms before any relay moves.
				// Example: "2" with band 1 active turns amp 1 off, opens 101 and 102, turns amp 2
				// on, sets _myband to 2 and then waits 20 s.
				Thread.Sleep(500);

				if (band == 1)
				{
					// Relay 102 is also set by SetOutput, so a band change also changes that part
					// of the output routing.
					Write("CLOSE (@101)");
					Write("CLOSE (@102)");
					Thread.Sleep(100);
					// turn on the amplifier
					_amp1.Write("RF:OUTPUT:STATE ON", true);
					_myband = 1;
				}
				else
				{
					// Any value other than 1 takes this branch and selects band 2.
					Write("OPEN (@101)");
					Write("OPEN (@102)");
					Thread.Sleep(100);
					// turn on the amplifier
					_amp2.Write("RF:OUTPUT:STATE ON", true);
					_myband = 2;
				}
				// wait for warmup
				Thread.Sleep(20000);
			}
		}

		/// <summary>
		/// Stop measurements
		/// </summary>
		public override void Stop()
		{
			// turn off amplifier
			if (_myband == 1)
			{

				// Only the active band's amplifier is switched off, and only when its connection
				// reports itself connected.
				if (_amp1.IsConnected)
				{
					_amp1.Write("RF:OUTPUT:STATE OFF", true);
				}
			}
			else
			{

				if (_amp2.IsConnected)
				{
					_amp2.Write("RF:OUTPUT:STATE OFF", true);
				}
			}
		}

        #endregion Methods
    }
}
