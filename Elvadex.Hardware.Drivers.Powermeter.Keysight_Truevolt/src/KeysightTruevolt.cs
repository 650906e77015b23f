/*
 * Drives an AC voltmeter as a power meter. Init resets it and sets up AC voltage measurement with
 * immediate triggering. Each ReadSensor call takes one reading, converts the voltage to dBm across
 * a 50 ohm load and shows the result on the instrument's display. Init must run before ReadSensor
 * so the measurement setup is in place.
 */
using System;
using System.Threading;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;


namespace Elvadex.Hardware.Drivers.Powermeter.Keysight_Truevolt
{
    public class KeysightTruevolt : PowerMeterDriver
    {
        /// <summary>
        /// Only name list handed to the sensor parameter built in the constructor.
        /// </summary>
        private string[] senzorNames = new[] { "Dummy" };

        public KeysightTruevolt()
        {
            manufacturer = "Keysight Technologies";
            //add new model here if necessary
            models = new StringParameter(new[] { "34470A" });
            version = 1.0f;
            _interface = CreateInterfaceParameter(true, true, false);
            _address = new StringParameter("20",
                new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
            _deviceParameters.Add(new FrequencyRange(null, null, "5Hz", "100kHz")
            {
                IsReadonly = true
            });

            _deviceParameters.Add(CreateSensorAndPowerlevelParameters("Sensor1", "PowerLevel1", this.senzorNames));
            _deviceParameters.Get<StringParameter>("Sensor1").ValueAsString = "1/4 W BNC load";
        }

        protected override void PreInit1()
        {
        }

        /// <summary>
        /// Every sensor name gets the same fixed frequency and power limits, because sensorName is
        /// not read.
        /// </summary>
        protected override void SetRangesForSensorName(string sensorName, FrequencyRange fr,
            PowerRange powerRange)
        {
            fr.Min = new FrequencyMagnitude("5Hz");
            fr.Max = new FrequencyMagnitude("10kHz");
            powerRange.Min = new LogMagnitude("-100dBm");
            powerRange.Max = new LogMagnitude("24dBm");
        }

        public override void Init()
        {
            EnableSRQ();
            // The reset clears earlier settings, so the CONF and SENSE commands must follow it and
            // the pause.
            Write("*RST");
            
            //allow the instrument to reset
            Thread.Sleep(500);
            
                       
            WriteSafe("CONF:VOLT:AC"); //AC Volts, with default 10 V range and AUTO resolution 1uV
            WriteSafe("SENSE:VOLT:AC:BAND 3"); //3Hz - 300KHz, can be 20,200,3
            WriteSafe("TRIG:SOUR IMM"); //immediate trigger

            WriteSafe("DISP:TEXT 'ElvaDex'"); //see what is going on here
        }

        public override void Stop()
        {
        }

        public override void SetFrequency(FrequencyMagnitude frequency)
        {
        }


        public override LogMagnitude ReadSensor(int sensorNumber)
        {
            WriteSafe("INIT"); //takes single reading when data ready
            double volts = StringToDouble(QueryCommand("FETC?"));
            
            // A zero reading becomes 1 µV, which gives 2e-14 W, or about -107 dBm.
            if (volts == 0.0)
            {
                volts = 1e-6; //to avoid log(0)
            }
            
            // Treats the reading as RMS volts across 50 ohms: 1 V gives 0.02 W, 20 mW, so
            // 10·log10(20) ≈ 13.01 dBm.
            double powerInWatt = Math.Pow(volts, 2.0) / 50;
            decimal powerInDbm = (decimal) (10.0 * Math.Log10(powerInWatt / 0.001));

            // Two decimals in single quotes, the form DISP:TEXT takes.
            string str = "'" + powerInDbm.ToString("F2") + " dBm'";

            WriteSafe("DISP:TEXT " + @str); //see what is going on here

            return new LogMagnitude(powerInDbm, LogUnit.dBm);
        }

        
    }
}
