/*
 * Uses an HP 3458A multimeter as a power meter: it measures AC voltage across a 50 ohm load and
 * converts that voltage to dBm. The constructor sets up the identity, the GPIB address choices,
 * the ACV mode and one sensor entry. ConfigureConnection sets line-feed termination and a 10 s
 * timeout. Init resets the meter into AC voltage mode before ReadSensor triggers and converts
 * single readings. QueryIDN sends ID? and then CALSTR? to fill in the serial number.
 */
using System;
using System.Threading;

using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;

namespace Elvadex.Hardware.Drivers.Powermeter.Agilent
{
    public class Agilent3458A : PowerMeterDriver
    {
        /// <summary>
        /// This one-element array means only one sensor and power-level pair is created. Its name
        /// is then replaced by the load description.
        /// </summary>
        private string[] senzorNames = new[] { "Dummy" };

        public Agilent3458A()
        {
            manufacturer = "Hewlett Packard";
            models = new StringParameter(new[] { "3458A" });
            version = 1.0F;

            _interface = CreateInterfaceParameter(false, false, false);
            _address = new StringParameter("22",
                new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });

            _deviceParameters.Add(new FrequencyRange(null, null, "5Hz", "100kHz")
            {
                IsReadonly = true
            });
            // The first argument is the parameter name and the second is its default. The Param
            // entry leaves the mode for SetACV to skip.
            _deviceParameters.Add(new StringParameter("ACV", "ANA", new[] { "ANA", "RNDM", "SYNC", SpecialValuesEnum.Param.ToString() }));

            _deviceParameters.Add(CreateSensorAndPowerlevelParameters("Sensor1", "PowerLevel1", senzorNames));

            _deviceParameters.Get<StringParameter>("Sensor1").ValueAsString = "1/4 W BNC load";
        }

        protected override DeviceInfo QueryIDN()
        {
            const string IdCommand = "ID?";
            Write(IdCommand);
            var idn = _connection.ReadString(true);

            var di = DeviceDetector.ParseIDNString(idn);

            Write("CALSTR?");
            idn = _connection.ReadString(true);
            // The serial number is the 10 characters starting at index 21 of the CALSTR? reply. A
            // reply shorter than 31 characters throws ArgumentOutOfRangeException.
            di.SerialNo = idn.Substring(21, 10);

            return di;
        }

        protected override void ConfigureConnection(DeviceConnection conn)
        {
            conn.TerminationCharacterEnabled = true;
            conn.SendEndOnWrites = true;
            conn.TerminationCharacter = 10; // LF
            conn.Timeout = 10000;
        }

        protected override void PreInit1() { }

        protected override void SetRangesForSensorName(string sensorName,
            FrequencyRange fr, PowerRange powerRange)
        {
            fr.Min = new FrequencyMagnitude("5Hz");
            fr.Max = new FrequencyMagnitude("400kHz");
            powerRange.Min = new LogMagnitude("-70dBm");
            powerRange.Max = new LogMagnitude("24dBm");
        }

        public override void Init()
        {
            Write("RESET");
            // The 1.5 s pauses follow RESET and PRESET before any further command is written.
            Thread.Sleep(1500);
            Write("PRESET NORM");
            Thread.Sleep(1500);
            Write("FUNC ACV");
            // This sets a 5 Hz to 400 kHz band, the same span that SetRangesForSensorName reports.
            Write("ACBAND 5,400000");
            Write("NPLC 20");
            Write("DISP MSG, 'ElvaDex'");
            Write("DISP ON");
            Write("BEEP");
        }

        public override void Stop() { }

        public override void SetFrequency(FrequencyMagnitude frequency) { }

        public virtual void SetACV(IDeviceParameter param)
        {
            var valueStr = param.ValueAsString;
            // Any other value, including Param, sends nothing and leaves the meter's current
            // setting in place.
            if (valueStr == "ANA")
                Write("SETACV ANA");
            else if (valueStr == "RNDM")
                Write("SETACV RNDM");
            else if (valueStr == "SYNC")
                Write("SETACV SYNC");
        }

        public override LogMagnitude ReadSensor(int sensorNumber)
        {
            // TARM SGL triggers one reading, and its reply is parsed as RMS volts.
            var volts = StringToDouble(QueryCommand("TARM SGL"));
            var watts = Math.Pow(volts, 2) / 50;  // Power is Volts^2/Ohms
            // For example, 1 V gives 1/50 = 0.02 W, which is 20 mW, so 10·log10(20) ≈ 13.0103 dBm.
            var pwrInDbm = (decimal)(10 * Math.Log10(watts / 0.001));  // Power(mW) = W * 1mW/W
            // The value is wrapped in single quotes so that DISP MSG shows it as one text string,
            // matching the 'ElvaDex' message sent in Init.
            var pwrStr = '\'' + pwrInDbm.ToString("F4") + " dBm'";
            Write("DISP MSG, " + pwrStr);
            return new LogMagnitude(pwrInDbm, LogUnit.dBm);
        }
    }
}
