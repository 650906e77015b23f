/*
 * Drives an N1914A power meter through inherited write and query helpers over a device connection.
 * The constructor sets up the device's identity, its interface and address choices, and its
 * parameters: a read-only frequency range, an averaging count and two sensor/power-level pairs.
 * ConfigureConnection picks how service requests are handled, and Init resets the meter and turns
 * off automatic averaging. ReadSensor starts a measurement on one channel and fetches the result
 * in dBm, while the Keysight subclass changes only the manufacturer name and the reported device
 * type.
 */
using System;
using System.Threading;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers.Powermeter.Vendors;
using Elvadex.Hardware.Visa;

namespace Elvadex.Hardware.Drivers.Powermeter.AgilentN19xx
{
    public class AgilentN19xx : PowerMeterDriverAgilent
    {
        public AgilentN19xx()
        {
            manufacturer = "Agilent Technologies";
            models = new StringParameter( new string[] { "N1914A", });
            _interface = CreateInterfaceParameter(false, true, false);
            _address = new StringParameter(@"20", 
                new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
            version = 1.0f;
            _deviceParameters = new DeviceParameters(typeof(PowerMeterDriver));
            _deviceParameters.Add(new FrequencyRange(min: "10MHz", max: "18GHz") { IsReadonly = true});
            // The averaging count defaults to 10 and is bounded from 1 to 1024.
            _deviceParameters.Add(new IntegerParameter("PowermeterAverage", 10, 1, 1024, new[] { 1, 1024 }));
            _deviceParameters.Add(CreateSensorAndPowerlevelParameters("Sensor1", "PowerLevel1", senzorNames));
            _deviceParameters.Add(CreateSensorAndPowerlevelParameters("Sensor2", "PowerLevel2", senzorNames));
            // Sensor 1 starts out set to 8481A.
            _deviceParameters.Get<StringParameter>("Sensor1").ValueAsString = "8481A";
        }

        protected override void ConfigureConnection(DeviceConnection conn)
        {
            // GPIB gets event-driven service requests; any other interface polls, reading the
            // status byte in a custom way.
            if (_interface.Magnitude.Value.ToString() == "GPIB")
            {
                conn.SrqMode = DeviceConnection.SRQMode.Event;
            }
            else
            {
                conn.SrqMode = DeviceConnection.SRQMode.Polling;
                conn.ReadSTBCustom = true;
            }
        }

        public override void Init()
        {
            EnableSRQ();
            Write("*RST");
            Thread.Sleep(500);
            Write("*CLS");
            // With automatic averaging off, the count written by SetPowermeterAverage stays in
            // force.
            Write("AVER:COUN:AUTO OFF");
        }

        public virtual void SetPowermeterAverage(IDeviceParameter param)
        {
            // A parameter that is not an IntegerParameter makes this null, so the next line
            // throws.
            var integerParam = param as IntegerParameter;
            string average = integerParam.ValueAsString;
            Write("AVER:COUN " + average);
            SetSRQTimeout(6000);
        }

        public override LogMagnitude ReadSensor(int sensorNumber)
        {
            string sensorNumberStr;
            // Only sensors 1 and 2 are accepted; for example, 3 throws
            // ArgumentOutOfRangeException.
            switch (sensorNumber)
            {
                case 1:
                    sensorNumberStr = "1";
                    break;
                case 2:
                    sensorNumberStr = "2";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Invalid sensor number " + sensorNumber);
            }

            // For sensor 2 this sends INIT2, then queries FETCH2? and parses the reply as a dBm
            // value.
            WriteSafe("INIT" + sensorNumberStr);
            var querry = "FETCH" + sensorNumberStr + "?";
            return new LogMagnitude(StringToDecimal(QueryCommand(querry)), LogUnit.dBm);
        }

        public override void SetFrequency(FrequencyMagnitude frequency)
        {
            Write("FREQ " + frequency.ValueInDefaultUnitsAsString);
        }

    }

    public class KeysightN19xx : AgilentN19xx
    {
        public KeysightN19xx()
        {
            manufacturer = "Keysight Technologies";
        }

        public override Type DeviceType
        {
            // Reports the base PowerMeterDriver type rather than this class.
            get { return typeof(PowerMeterDriver); }
        }
    }
}
