/*
 * Drives a two-channel power meter through text commands on an instrument interface. The
 * constructor registers the model, the address choices, a fixed read-only frequency range, and a
 * sensor type and power-level parameter pair for each of two slots. PreInit1 counts the attached
 * sensors from the catalog reply and calls SetSensorData for each one. SetSensorData fills that
 * slot's parameters and returns its frequency range, and the two ranges are then passed to
 * DetermineFrequencyRange. Init relies on the count that PreInit1 stored, so PreInit1 must run
 * first. ReadSensor and SetFrequency then send the measurement and frequency commands.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Threading;

namespace Elvadex.Hardware.Drivers.Powermeter.RSNRX {
    public class RSNRX : PowerMeterDriver {
        /// <summary>
        /// Number of comma-separated entries in the catalog reply. PreInit1 sets it and Init loops
        /// over it; if PreInit1 has not run it stays 0 and Init sends no unit commands.
        /// </summary>
        int _sensorsCount;

        public RSNRX() {
            manufacturer = "Rohde&Schwarz";
            models = new StringParameter(new string[] {
                "NRX"
            });
            _interface = CreateInterfaceParameter(true, true, false);
            _address = new StringParameter("20", new string[] {
                "1",
                "2",
                "3",
                "4",
                "5",
                "6",
                "7",
                "8",
                "9",
                "10"
            });
            version = 1.1f;
            // The device-wide range is fixed at 10 MHz to 50 GHz and cannot be edited.
            _deviceParameters.Add(new FrequencyRange(null, null, "10MHz", "50GHz") { IsReadonly = true });
            // SetSensorData looks these parameters up by the names Sensor1/PowerLevel1 and
            // Sensor2/PowerLevel2, so the names here must match.
            _deviceParameters.Add(CreateSensorAndPowerlevelParameters("Sensor1", "PowerLevel1", new string[] { "None", "NRP-Z81", "NRP18A" }));
            _deviceParameters.Add(CreateSensorAndPowerlevelParameters("Sensor2", "PowerLevel2", new string[] { "None", "NRP-Z81", "NRP18A" }));
        }


        protected override void PreInit1() {
            // Split always yields at least one element, so even an empty reply counts as one
            // sensor. A reply "A,B" gives a count of 2.
            string[] sensors = QueryCommand("CAT?").Trim().Split(',');
            _sensorsCount = sensors.Length;

            // sensor 1
            FrequencyRange fr1 = null;
            FrequencyRange fr2 = null;
            // For any count other than 1 or 2, no sensor data is read and both ranges stay null.
            switch (_sensorsCount) {
                case 1:
                fr1 = SetSensorData(1);
                break;
                case 2:
                fr1 = SetSensorData(1);
                fr2 = SetSensorData(2);
                _sensorsCount = 2;
                break;
            }

            string[] options=QueryCommand("*OPT?").Trim().Split(',');
            foreach (string option in options) {
                // Each option is expected to have one leading character before its code and a
                // colon after it; an entry without a colon is skipped.
                if (option.IndexOf(":") < 1) {
                    continue;
                }
                // For "ANRX-B1:x" the colon is at index 7, so Substring(1, 6) gives "NRX-B1".
                string code = option.Substring(1, option.IndexOf(":")-1);
                switch (code) {
                    case "NRX-B1":
                        break;
                    case "NRX-K2":
                        break;
                }
            }
            // Either range may be null here, for example when a sensor slot reported the no-sensor
            // error.
            DetermineFrequencyRange(fr1, fr2);
        }

        /// <summary>
        /// Sets the given frequency range based on the given sensor name. The standard values are used because
        /// the available sensors do not return any range.
        /// </summary>
        /// <param name="sensorName">The received sensor name</param>
        /// <param name="fr"></param>
        /// <param name="powerRange">Optional for setting power range values</param>
        protected override void SetRangesForSensorName(string sensorName, FrequencyRange fr, PowerRange powerRange) {
            // A name not listed below leaves both ranges unchanged. fr must be non-null, while a
            // null powerRange only skips the power limits.
            switch (sensorName) {
                case "None":
                fr.Min = new FrequencyMagnitude("0MHz");
                fr.Max = new FrequencyMagnitude("0MHz");
                if (powerRange != null) {
                    powerRange.Min = new LogMagnitude("0dBm");
                    powerRange.Max = new LogMagnitude("0dBm");
                }
                break;
                case "NRP-Z81":
                fr.Min = new FrequencyMagnitude("50MHz");
                fr.Max = new FrequencyMagnitude("18GHz");
                if (powerRange != null) {
                    powerRange.Min = new LogMagnitude("-60dBm");
                    powerRange.Max = new LogMagnitude("20dBm");
                }
                break;
                case "NRP18A":
                fr.Min = new FrequencyMagnitude("8kHz");
                fr.Max = new FrequencyMagnitude("18GHz");
                if (powerRange != null) {
                    powerRange.Min = new LogMagnitude("-70dBm");
                    powerRange.Max = new LogMagnitude("23dBm");
                }
                break;
            }
        }

        /// <summary>
        /// Queries one sensor's info reply, which is made of comma-separated quoted "Key:value"
        /// fields. The returned range starts at the 10 MHz to 50 GHz defaults and is overridden by
        /// MinFreq/MaxFreq. Null is returned only after the recognised no-sensor error.
        /// </summary>
        FrequencyRange SetSensorData(int sensorNumber) {
            StringParameter sensorParameter = _deviceParameters.Get<StringParameter>(sensorNumber == 2 ? "Sensor2" : "Sensor1");
            PowerRange powerRangeParameter = _deviceParameters.Get<PowerRange>(sensorNumber == 2 ? "PowerLevel2" : "PowerLevel1");
            try {
                string data = QueryCommand("SYST:SENSOR" + sensorNumber + ":INFO?").Trim();
                // parse line
                Func<string, string> GetString = (line) => {
                    line = line.Trim('\"');
                    int index = line.IndexOf(":");
                    return line.Substring(index + 1);
                };

                FrequencyRange fr = new FrequencyRange(null, null, "10MHz", "50GHz");
                foreach (string line in data.Split(',')) {

                    if (line.StartsWith("\"Type:")) {
                        string sensorString = GetString(line);
                        sensorParameter.ValueAsString = sensorString;
                    }else if (line.StartsWith("\"MinFreq:")) {
                        string f = GetString(line);
                        // The value is taken as Hz and divided by 1,000,000, so 18000000000
                        // becomes 18000 MHz.
                        fr.Min = new FrequencyMagnitude(StringToDecimal(f) / 1000000, FrequencyUnit.MHz);
                    }else if (line.StartsWith("\"MaxFreq:")) {
                        string f = GetString(line);
                        fr.Max = new FrequencyMagnitude(StringToDecimal(f) / 1000000, FrequencyUnit.MHz);
                    }else if (line.StartsWith("\"MinPower:")) {
                        string p = GetString(line);
                        // The int cast drops the fraction toward zero, so a converted -39.6 dBm is
                        // stored as -39 dBm.
                        powerRangeParameter.Min = new LogMagnitude(Convert.ToDecimal((int)UnitConversions.WattTodBm(StringToDouble(p))), LogUnit.dBm);
                    }else if (line.StartsWith("\"MaxPower:")) {
                        string p = GetString(line);
                        powerRangeParameter.Max = new LogMagnitude(Convert.ToDecimal((int)UnitConversions.WattTodBm(StringToDouble(p))), LogUnit.dBm);
                    }
                }
                return fr;
            }
            catch (System.IO.IOException ex) {
                // Only an IO error whose message starts with this code is treated as an empty
                // slot; any other IO error propagates.
                if (!ex.Message.StartsWith("Operation finished with error -1073807339")) {
                    throw ex;
                }
                // The slot is marked empty and its power levels are cleared, and execution then
                // falls through to return null.
                sensorParameter.ValueAsString = "None";
                powerRangeParameter.Magnitude = null;
                powerRangeParameter.Min = null;
                powerRangeParameter.Max = null;
            }
            return null;
        }

        public override void Init() {
            EnableSRQ();
            Write("*RST");
            // Waits 500 ms after the reset before clearing the status.
            Thread.Sleep(500);
            Write("*CLS");
            for (int i=1;i<= _sensorsCount; i++) {
                // Sends one unit command per counted sensor, numbered from 1, so that readings
                // come back in dBm.
                WriteSafe("UNIT"+i+":POWer DBM");
            }
        }

        public override LogMagnitude ReadSensor(int sensorNumber) {
            // Only sensor 1 can be read, even when two sensors are counted.
            if (sensorNumber != 1) {
                throw new ArgumentOutOfRangeException("Invalid sensor number " + sensorNumber);
            }
            WriteSafe("INIT");
            // INIT starts a measurement and FETCH? returns it; the number is taken as dBm because
            // Init set that unit.
            Write("FETCH?");
            double power = StringToDouble(ReadString());
            return new LogMagnitude(Convert.ToDecimal(power), LogUnit.dBm);
        }

        public override void SetFrequency(FrequencyMagnitude frequency) {
            // The frequency is sent in Hz.
            string f = DoubleToString(frequency.GetValue(FrequencyUnit.Hz));
            WriteSafe("SENS:FREQ " + f);
        }
    }
}
