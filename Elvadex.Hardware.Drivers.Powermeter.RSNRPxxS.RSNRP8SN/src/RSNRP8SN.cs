using System;
using System.Linq;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.Powermeter.RSNRPxxS
{
    /// <summary>
    /// RS power sensor.
    /// 
    /// The sensor information is read with the SYST:INFO? command in PreInit1, which updates the model
    /// and the frequency and power limits of the device.
    /// </summary>
    public class RSNRP8SN : PowerMeterDriver
    {
        public RSNRP8SN()
        {
            manufacturer = "Rohde&Schwarz";
            models = new StringParameter(new string[] {"NRP8S", "NRP8SN", "NRP18S", "NRP18SN", "NRP33S", "NRP33SN", "NRP33SN-V", "NRP40S", "NRP40SN", "NRP50S", "NRP50SN" });
            _interface = new EnumParameter<Interfaces>(Interfaces.USB, Interfaces.USB.ToString());
            _address = new StringParameter("0x0AAD::0x0137::101479");			
			version = NOT_TESTED_VERSION1;

            //Create the parameters in addition to the default.
            _deviceParameters.Add(new FrequencyRange(min : "10MHz", max : "50GHz"){ IsReadonly = true});
            // These limits are only defaults until PreInit1 replaces them with the values the
            // sensor reports.
            _deviceParameters.Add(new PowerRange("PowerLevel", min : "-20dBm", max : "0dBm") {IsReadonly = true});
        }

        
        /// <summary>
        /// Query the device and gather information about it.
        /// </summary>
        protected override void PreInit1()
        {
            //Gather the power meter's information.
            string resp = QueryCommand("SYST:INFO?").Trim();
            // Returns the text after the first colon, keeping any leading space. A line with no
            // colon is returned whole, because IndexOf gives -1.
            Func<string, string> before = (line => line.Substring(line.IndexOf(":") + 1));

            // This must use the same "PowerLevel" name that the constructor gives the PowerRange.
            var pwr = _deviceParameters.Get<PowerRange>("PowerLevel");

            // Lines that start with none of these keys are ignored. If a key is missing, its limit
            // keeps the constructor default.
            foreach (string line in resp.Split('\n'))
            {
                if (line.StartsWith("Type:"))                //Format"Type: type" (without quotes)
                {
                    //Instrument model number or name
                    var model = before(line);
                    models.ValueAsString = model;
                }
                else if (line.StartsWith("MinFreq:"))        //Format"MinFreq: [freq]" eg "MinFreq: 200.0E+6" (without quotes)
                {
                    //Instrument minimum frequency
                    var freq = before(line);
                    // The sensor reports the frequency in Hz, so dividing by 1e6 gives MHz. For
                    // example, 200.0E+6 becomes 200 MHz.
                    FrequencyRange.Min = new FrequencyMagnitude(StringToDecimal(freq) / 1000000, FrequencyUnit.MHz);
                }
                else if (line.StartsWith("MaxFreq:"))        //Format"MaxFreq: [freq]" eg "MaxFreq: 600.0E+6" (without quotes)
                {
                    //Instrument maximum frequency
                    var freq = before(line);
                    FrequencyRange.Max = new FrequencyMagnitude(StringToDecimal(freq) / 1000000, FrequencyUnit.MHz);
                }
                else if (line.StartsWith("MinPower:"))       //Format"MinPower: [pwr]" eg "MinPower: 1.0E-6" (without quotes)
                {
                    //Instrument minimum power level
                    var pow = before(line);                         //Converted from W to whole dBm
                    // Watts go to dBm, and the int cast then truncates toward zero. For example,
                    // 1.0E-6 W is -30 dBm, and 2.5E-6 W is about -26.02 dBm, which becomes -26.
                    pwr.Min = new LogMagnitude(Convert.ToDecimal((int)UnitConversions.WattTodBm(StringToDouble(pow))), LogUnit.dBm);
                }
                else if (line.StartsWith("MaxPower:"))       //Format"MaxPower: [pwr]" eg "MaxPower: 100.0E+6" (without quotes)
                {
                    //Instrument maximum power level
                    var pow = before(line);                         //Converted from W to whole dBm 
                    // The same truncation applies here. For example, 0.1 W is 20 dBm.
                    pwr.Max = new LogMagnitude(Convert.ToDecimal((int)UnitConversions.WattTodBm(StringToDouble(pow))), LogUnit.dBm);
                }
            }
        }

        /// <summary>
        /// Reset the power meters state and prepare it for subsequent sessions.
        /// </summary>
        public override void Init()
        {
            // Enable SRQ
            EnableSRQ();
            //Reset the unit to the defaults.
            Write("*RST");
            // This pause gives the sensor time to finish the reset before the next command is
            // sent.
            System.Threading.Thread.Sleep(500);
            // This clears the status left over from before the reset.
            Write("*CLS");
            //Set the power measurement unit to dbm
            WriteSafe("UNIT:POWER DBM");
        }
		
        #region Functions
        
        /// <summary>
        /// Reads a sensor attached to the powermeter.
        /// </summary>
        /// <param name="sensorNumber">Sensor number, only 1 is supported</param>
        /// <returns>Sensor Reading</returns>
        public override LogMagnitude ReadSensor(int sensorNumber)
        {
            // The sensor has a single channel, so 1 is the only accepted number.
            if(sensorNumber != 1)
                throw new ArgumentOutOfRangeException("Invalid sensor number " + sensorNumber);

            // The measurement must be started before FETCH? can return a value.
            WriteSafe("INIT");                                                  //Initiates a measurement 
            Write("FETCH?");                                                    //Queries the result buffer        
            // The reading is already in dBm because Init sets UNIT:POWER DBM.
            return new LogMagnitude(Convert.ToDecimal(StringToDouble(this.ReadString())), LogUnit.dBm);   //Return the value in dBm       
        }

        public override void SetFrequency(FrequencyMagnitude frequency)
        {
            // The frequency is always sent in Hz, whatever unit the caller used.
            WriteSafe("SENS:FREQ " + DoubleToString(frequency.GetValue(FrequencyUnit.Hz)));
        }

        #endregion
        
    }
}
