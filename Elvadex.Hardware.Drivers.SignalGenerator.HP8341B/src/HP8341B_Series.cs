/*
 * Drives a signal generator by sending text commands through WriteSafe. The constructor sets
 * identification, interface options and parameter ranges. Init enables service requests and sends
 * a setup string. The setters turn frequency into MHz text and power into dBm text. Start and Stop
 * each send one fixed command.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.SignalGenerator.HP8341B
{
    public class HP8341B_Series : SignalGeneratorDriver
    {

        
        public HP8341B_Series()
        {
            //Identification
            manufacturer = "Hewlett Packard";
            models = new StringParameter(new string[] { "8341B","8350B" });

            //Communications
            _interface = CreateInterfaceParameter(true, true, false);
            _address = new StringParameter("28", new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });

            //Parameters
            version = NOT_TESTED_VERSION;
            // The frequency range is read-only, so it states the device's span rather than a value
            // users set.
            _deviceParameters.Add(new FrequencyRange(null, null, "10MHZ", "20GHz") {IsReadonly=true});
            _deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", "0dBm", "-75dBm", "20dBm", new string[] { "10dBm", "0dBm", "-10dBm", SpecialValuesEnum.Param.ToString() }));
            _deviceParameters.Add(new TimeParameter("Delay", "0s", "0s", "100s", new string[] { SpecialValuesEnum.Param.ToString() }));
        }

        /// <summary>
        /// Intentionally empty, so nothing runs in this pre-initialization step.
        /// </summary>
        protected override void PreInit1()
        {
        }

        public override void Init()
        {
            EnableSRQ();

            WriteSafe("SHMO;AM0;FM0;PM0;");
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            if (magnitude != null)
            {
                // 2.5 GHz becomes 2500 in MHz and is sent as "CW 2500MHz". A null magnitude sends
                // nothing and leaves the frequency unchanged.
                WriteSafe("CW " + DoubleToString(magnitude.GetValue(FrequencyUnit.MHz)) + "MHz");
            }
        }

        public override void SetPowerLevel(IDeviceParameter power)
        {
            if (power != null)
            {
                // Any IDeviceParameter that is not a LogMagnitudeParameter throws
                // InvalidCastException here.
                LogMagnitudeParameter level = (LogMagnitudeParameter)power;
                // A -10 dBm level is sent as "PL -10dBm".
                WriteSafe("PL " + DoubleToString(level.Magnitude.GetValue(LogUnit.dBm)) + "dBm");
            }
        }

        public override void Start()
        {
            WriteSafe("RF1;");
        }

        public override void Stop()
        {
            WriteSafe("RF0;");
        }
    }
}
