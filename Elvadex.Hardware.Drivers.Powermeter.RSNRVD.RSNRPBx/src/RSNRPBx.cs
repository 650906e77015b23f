/*
 * Drives a two-channel power meter and fits its parameter set to the sensors the device reports.
 * The constructor registers a read-only frequency range plus sensor and power-level parameters for
 * two channels. PreInit1 reads the installed options, drops the second channel for single-channel
 * options, and fills each sensor's type, frequency range and power limits from its info reply. The
 * _sensorsCount value set there decides how many channels Init switches to dBm and which channels
 * ReadSensor accepts, so PreInit1 has to run before both.
 */
using System;
using System.Threading;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.Powermeter.RSNRVD
{
    // ReSharper disable once InconsistentNaming
    public class RSNRPBx : PowerMeterDriver
    {
        /// <summary>
        /// Stays 0 until PreInit1 sets it to 1 or 2.
        /// </summary>
        private int _sensorsCount;

        public RSNRPBx()
        {
            manufacturer = "Rohde&Schwarz";
            models = new StringParameter(new[] { "NRP2" });
            _interface = DeviceDriver.CreateInterfaceParameter(true, false, false);
            _address = new StringParameter("20", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
            version = 1.0f;

            _deviceParameters.Add(new FrequencyRange(null, null, "10MHz", "50GHz") {IsReadonly = true});
            // Both channels start with the sensor type "None"; PreInit1 removes the second pair
            // when a single-channel option is found.
            _deviceParameters.Add(CreateSensorAndPowerlevelParameters("Sensor1", "PowerLevel1", new[] { "None" }));// It has 2 sensors so add maximum number of sensors
            _deviceParameters.Add(CreateSensorAndPowerlevelParameters("Sensor2", "PowerLevel2", new[] { "None" }));        
            
        }

        protected override void PreInit1()
        {
            var options = QueryCommand("*OPT?");
            options = options.Trim();
            FrequencyRange sensor1Range = null, sensor2Range = null;

            _sensorsCount = 0;
            // Entries are matched by substring, so an entry counts if it contains the option code
            // anywhere.
            var opti = options.Split(',');
            foreach (var option in opti)
            {
                if (option.Contains("NRP-B1") || option.Contains("NRP-B6") || option.Contains("NRP-B7")) // Single Channel.
                {
                    _deviceParameters.Remove("Sensor2"); // Remove Sensor2 parameter
                    _deviceParameters.Remove("PowerLevel2");
                    sensor1Range = SetSensorData(1);
                    _sensorsCount = 1;
                }
            }

            // sensor1Range also stays null when SetSensorData(1) hit the no-sensor error, so in
            // that case the dual-channel options are checked as well.
            if (sensor1Range == null) // The analyzer has 2 sensors
            {
                foreach (var option in opti)
                {
                    if (option.Contains("NRP-B2") || option.Contains("NRP-B5")) 
                    {
                        sensor1Range = SetSensorData(1);
                        sensor2Range = SetSensorData(2);
                        _sensorsCount = 2;
                    }
                }
            }

            // _sensorsCount is set whenever an option matches, even if no sensor answered, so this
            // only fires when no known option is listed.
            if (_sensorsCount ==  0)
                throw new Exception("No sensor connected to Power Meter");

            // sensor2Range stays null on single-channel devices.
            DetermineFrequencyRange(sensor1Range, sensor2Range);
        }

        /// <summary>
        /// Parses the sensor's info reply into the sensor type and power limits held in the
        /// parameters, and returns the frequency range. On the one recognised error it resets those
        /// parameters to "None" and null and returns null.
        /// </summary>
        private FrequencyRange SetSensorData(int sensorNumber)
        {
            var sensor = _deviceParameters.Get<StringParameter>(sensorNumber == 2 ? "Sensor2" : "Sensor1");
            var powerlevel = _deviceParameters.Get<PowerRange>(sensorNumber == 2 ? "PowerLevel2" : "PowerLevel1");

            try
            {
                var sensorData = QueryCommand("SYST:SENSOR" + sensorNumber + ":INFO?");
                sensorData = sensorData.Trim();
                // For example "\"MinFreq:10000000\"" loses its quotes, then everything up to the
                // first colon, leaving "10000000"; a line with no colon is kept whole.
                Func<string, string> modifyLine = line =>
                {
                    line = line.Trim('"'); // Remove double qoutes
                    return line.Substring(line.IndexOf(":") + 1); // The command return with this structure Power:-50. So the code remove the label and take the value
                };
                // Starts from the device-wide limits, so a bound missing from the reply keeps its
                // default.
                var range = new FrequencyRange(null, null, "10MHz", "50GHz");
                var lines = sensorData.Split(',');
                foreach (var line in lines)
                {
                    if (line.StartsWith("\"Type:"))
                    {
                        var rangeText = modifyLine(line);
                        sensor.ValueAsString = rangeText;
                    }
                    else if (line.StartsWith("\"MinFreq:"))
                    {
                        // For example 10000000 Hz divided by 1000000 gives 10 MHz.
                        var rangeText = modifyLine(line);
                        // Convert string to value and value to MHz
                        range.Min = new FrequencyMagnitude(StringToDecimal(rangeText) / 1000000, FrequencyUnit.MHz);
                    }
                    else if (line.StartsWith("\"MaxFreq:"))
                    {
                        var rangeText = modifyLine(line);
                        // Convert string to value and value to MHz
                        range.Max = new FrequencyMagnitude(StringToDecimal(rangeText) / 1000000, FrequencyUnit.MHz);
                    }
                    else if (line.StartsWith("\"MinPower:"))
                    {
                        // The int cast truncates toward zero, so a dBm result of -67.8 becomes
                        // -67.
                        var rangeText = modifyLine(line);
                        // We can round it to nearest int
                        powerlevel.Min =
                            new LogMagnitude(Convert.ToDecimal(
                                (int) UnitConversions.WattTodBm(StringToDouble(rangeText))), LogUnit.dBm);
                    }
                    else if (line.StartsWith("\"MaxPower:"))
                    {
                        var rangeText = modifyLine(line);
                        powerlevel.Max =
                            new LogMagnitude(Convert.ToDecimal(
                                (int) UnitConversions.WattTodBm(StringToDouble(rangeText))), LogUnit.dBm);
                    }
                }
                return range;
            }
            catch (System.IO.IOException e)
            {
                // Only this error code is taken to mean no sensor on the channel; any other
                // IOException propagates.
                if (!e.Message.StartsWith("Operation finished with error -1073807339"))
                {
                    throw e;
                }

                sensor.ValueAsString = "None";
                powerlevel.Magnitude = null;
                powerlevel.Min = null;
                powerlevel.Max = null;
            }

            // The null return tells PreInit1 that no range was read for this sensor.
            return null;
        }

        public override void Init()
        {
            EnableSRQ();

            Write("*RST"); // Reset
            // Gives the reset 500 ms before *CLS is sent.
            Thread.Sleep(500);
            Write("*CLS");

            for (int i = 1; i <= _sensorsCount; i++)
                WriteSafe("UNIT" + i + ":POWer DBM");
        }

        public override LogMagnitude ReadSensor(int sensorNumber)
        {
            // Sensor 1 is always accepted; sensor 2 only when two sensors were detected.
            if (sensorNumber != 1 && (sensorNumber != 2 || _sensorsCount < 2))
                throw new ArgumentOutOfRangeException("Invalid sensor number " + sensorNumber);

            // Sensor 1 uses plain READ?, and sensor 2 uses READ2?.
            Write(sensorNumber == 1 ? "READ?" : "READ" + sensorNumber + "?");
            // The reply is taken as dBm because Init set every detected channel's unit to DBM.
            return new LogMagnitude(Convert.ToDecimal(StringToDouble(ReadString())), LogUnit.dBm);
        }

        public override void SetFrequency(FrequencyMagnitude frequency)
        {
            // The frequency is sent in Hz, so 1 GHz goes out as 1000000000 in the form
            // DoubleToString produces.
            WriteSafe("SENS:FREQ " + DoubleToString(frequency.GetValue(FrequencyUnit.Hz)));
        }
    }
}
