/*
 * Simulates a power meter for demonstrations. The constructor registers a read-only frequency
 * range, two sensor/power-level parameter pairs and three special parameters: Mean, Deviation and
 * Randomize. ReadSensor builds each dBm reading from Mean and Deviation, either randomly or
 * alternating, depending on Randomize. SetRangesForSensorName maps each sensor choice to fixed
 * frequency and power limits. Init and SetFrequency do nothing, so readings never depend on
 * frequency.
 */
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers.Parameter;
using System;
namespace Elvadex.Hardware.Drivers.Powermeter.DemoPowerMeter
{
    public class DemoPowerMeter : PowerMeterDriver
    {
        DoubleParameter _deviationParam;
        DoubleParameter _meanParam;
        Random _random;
        StringParameter _randomData;
        /// <summary>
        /// Holds the sign for non-random readings. ReadSensor flips it after each such read, so
        /// results alternate between Mean plus and Mean minus Deviation.
        /// </summary>
        double _alternate = 1.0;

        /// <summary>
        /// Choices offered by both sensor selectors. Each entry matches a case in
        /// SetRangesForSensorName.
        /// </summary>
        string[] senzorNames = { "None", "1", "2", "3" };

        public DemoPowerMeter() : base()
        {
            Demo = true;
            manufacturer = DeviceDriverPool.DemoDevicesManufacturer;
            models = new StringParameter(new[] { "Demo Power Meter" });
            version = 1.0f;
            _deviceParameters.Add(new FrequencyRange(null, (string)null, null, null) { IsReadonly = true });
            _deviceParameters.Add(CreateSensorAndPowerlevelParameters("Sensor1", "PowerLevel1", senzorNames));
            _deviceParameters.Add(CreateSensorAndPowerlevelParameters("Sensor2", "PowerLevel2", senzorNames));
            // Sensor1 starts with sensor "1" selected. Sensor2 keeps the value
            // CreateSensorAndPowerlevelParameters gives it.
            _deviceParameters.Get<StringParameter>("Sensor1").ValueAsString = "1";
            _random = new Random();
            _deviationParam = new DoubleParameter("Deviation", 5);
            _meanParam = new DoubleParameter("Mean", 0);
            _randomData = new StringParameter("Randomize", "True", new[] { "True", "False" });
            // Limits Randomize to exactly "True" or "False", the strings ReadSensor tests against.
            _randomData.CanHaveCustomValue = false;
            _specialParameters.Add(_meanParam);
            _specialParameters.Add(_deviationParam);
            _specialParameters.Add(_randomData);
        }

        /// <summary>
        /// Sets the limits on fr, and on powerRange only when it is not null. "None" collapses both
        /// ranges to zero, and an unknown name leaves both untouched.
        /// </summary>
        protected override void SetRangesForSensorName(string sensorName, FrequencyRange fr, PowerRange powerRange)
        {
            switch (sensorName)
            {
                case "None":
                    fr.Min = new Common.Data.FrequencyMagnitude("0MHz");
                    fr.Max = new Common.Data.FrequencyMagnitude("0MHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new Common.Data.LogMagnitude("0dBm");
                        powerRange.Max = new Common.Data.LogMagnitude("0dBm");
                    }
                    break;
                case "1":
                    fr.Min = new Common.Data.FrequencyMagnitude("1Hz");
                    fr.Max = new Common.Data.FrequencyMagnitude("40GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new Common.Data.LogMagnitude("-35dBm");
                        powerRange.Max = new Common.Data.LogMagnitude("+20dBm");
                    }
                    break;
                case "2":
                    fr.Min = new Common.Data.FrequencyMagnitude("100kHz");
                    fr.Max = new Common.Data.FrequencyMagnitude("4.2GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new Common.Data.LogMagnitude("-35dBm");
                        powerRange.Max = new Common.Data.LogMagnitude("+20dBm");
                    }
                    break;
                case "3":
                    fr.Min = new Common.Data.FrequencyMagnitude("100kHz");
                    fr.Max = new Common.Data.FrequencyMagnitude("2GHz");
                    if (powerRange != null)
                    {
                        powerRange.Min = new Common.Data.LogMagnitude("-30dBm");
                        powerRange.Max = new Common.Data.LogMagnitude("+20dBm");
                    }
                    break;

                default:
                    break;
            }
        }

        protected override void PreInit1()
        {
            // Replaces the lower power bound of the first sensor before initialisation.
            _deviceParameters.Get<PowerRange>("PowerLevel1").Min = new Common.Data.LogMagnitude("-11dB");
        }

        public override void Init()
        {

        }

        public override Common.Data.LogMagnitude ReadSensor(int sensorNumber)
        {
            decimal data;
            double tmp = 0;
            // Random branch: a first draw below 0.5 makes the offset negative, and a second draw
            // scales it. With Mean 0 and Deviation 5, draws 0.3 and 0.4 give -2.0 dBm. Results
            // therefore stay within Mean ± Deviation.
            if (_randomData.Magnitude.Value == "True")
            {
                double deviation = _deviationParam.Magnitude.Value;
                double v = _random.NextDouble();
                if (v < 0.5)
                    deviation = (-1) * deviation;
                v = _random.NextDouble();
                // Rounded to three decimals before conversion to decimal.
                tmp = Math.Round(_meanParam.Magnitude.Value + deviation * v, 3);
            }
            else
            {
                // With Mean 0 and Deviation 5, successive reads give 5, -5, 5 and so on, starting
                // positive because _alternate starts at 1.0.
                tmp = Math.Round(_meanParam.Magnitude.Value + _alternate * _deviationParam.Magnitude.Value, 3);
                _alternate *= -1;
            }
            data = (decimal)tmp;
                    
            // The reading is always tagged as dBm, whatever Mean and Deviation were meant to
            // express.
            return new Common.Data.LogMagnitude(data, Common.Data.LogUnit.dBm);
        }

        public override void SetFrequency(Common.Data.FrequencyMagnitude frequency)
        {

        }
    }
}
