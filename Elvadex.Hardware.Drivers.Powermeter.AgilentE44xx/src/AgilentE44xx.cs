/*
 * Drives a two-channel power meter of the listed models through the vendor base class's write and
 * query calls. The constructor declares the device's identity, address choices, a read-only
 * frequency range, two sensor and power-level parameter groups, and an averaging setting. Init
 * resets the instrument to single-shot immediate triggering and then applies the current averaging
 * choice. After that, a listener pushes averaging changes to the instrument at once, but only
 * while connected.
 */
using System;
using System.Threading;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers.Powermeter.Vendors;

namespace Elvadex.Hardware.Drivers.Powermeter.AgilentE44xx
{
    public class AgilentE44xx : PowerMeterDriverAgilent
    {
        private readonly StringParameter _average;
        private string SetAverage = "";

        public AgilentE44xx()
        {
            manufacturer = "Agilent Technologies";
            models = new StringParameter(new[] { "E4418B", "E4419A", "E4419B" });
            _interface = CreateInterfaceParameter();
            _address = new StringParameter("20", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
            version = (float) 1.1;

            _deviceParameters = new DeviceParameters(typeof (PowerMeterDriver));
            _average = new StringParameter("Average", "Auto", new[] { "Auto", "4", "8", "16", "32", "64", "128", "256" });
            // Any later change to Average is pushed to the instrument through this listener; a
            // change made while disconnected is applied by Init.
            _average.AddValueChangedListener(AverageChanged);
            _specialParameters.Add(_average);

            _deviceParameters.Add(new FrequencyRange(null, null, "10MHz", "1GHz") {IsReadonly = true});
            _deviceParameters.Add(CreateSensorAndPowerlevelParameters("Sensor1", "PowerLevel1", senzorNames));
            _deviceParameters.Add(CreateSensorAndPowerlevelParameters("Sensor2", "PowerLevel2", senzorNames));
            _deviceParameters.Get<StringParameter>("Sensor1").ValueAsString = "8481A";
        }

        private void AverageChanged(IDeviceParameter parameter)
        {
            UpdateAverage();
        }

        private void UpdateAverage()
        {
            if (!IsConnected())
                return;

            SetAverage = _average.ToString();
            // "Auto" turns automatic counting on; any other choice, such as "16", turns it off and
            // sends "AVER:COUN 16".
            if (SetAverage == "Auto")
            {
                Write("AVER:COUN:AUTO ON");
            }
            else
            {
                Write("AVER:COUN:AUTO OFF");
                Write("AVER:COUN " + SetAverage);
            }
        }

        public override void Init()
        {
            EnableSRQ();
            SetSRQTimeout(15);
            Write("*RST");
            Thread.Sleep(500);
            Write("*CLS");
            // With continuous triggering off and an immediate trigger source, each INIT takes a
            // single measurement, which ReadSensor relies on.
            Write("INIT:CONT OFF");
            Write("TRIG:SOURCE IMM");
            UpdateAverage();
        }

        public override LogMagnitude ReadSensor(int sensorNumber)
        {
            string senzorNumber;
            // Only sensors 1 and 2 are accepted; the number becomes the channel suffix, so 2 gives
            // "ABORT2", "INIT2:IMM" and "FETCH2?".
            if(sensorNumber == 1) {
                senzorNumber = "1";
            } else if (sensorNumber == 2)
                {
                    senzorNumber = "2";
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Invalid senzor number " + sensorNumber);
                }

            Write("ABORT" + senzorNumber);
            WriteSafe("INIT" + senzorNumber + ":IMM");
            // The fetched reply is parsed as a decimal and returned as dBm.
            return new LogMagnitude(StringToDecimal(QueryCommand("FETCH" + senzorNumber + "?")), LogUnit.dBm);
        }

        public override void SetFrequency(FrequencyMagnitude frequency)
        {
            Write("SENSE:FREQ " + frequency.ValueInDefaultUnitsAsString);
        }
    }
}
