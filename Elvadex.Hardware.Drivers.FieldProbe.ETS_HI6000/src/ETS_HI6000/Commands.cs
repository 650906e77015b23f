/*
 * Command strings sent to the probe. Templates containing {0} are completed with string.Format, as
 * ReadData does by inserting the channel text into RPRB. PreInit1 sends the strings that end in
 * '?' through QueryCommand.
 */
namespace Elvadex.Hardware.Drivers.FieldProbe.ETS_HI6000
{
    internal static class Commands
    {
        public const string GetIdentification            = "*IDN?";

        public const string SetProbeFieldValues = "RPRB,{0}";

        /// <summary>
        /// The digits "1" to "4" here match the four choices of the driver's Channel parameter.
        /// </summary>
        public const string SetProbeFieldValuesAllChannels = "0";
        public const string SetProbeFieldValuesCh1         = "1";
        public const string SetProbeFieldValuesCh2         = "2";
        public const string SetProbeFieldValuesCh3         = "3";
        public const string SetProbeFieldValuesCh4         = "4";
        public const string SetProbeFieldValuesMinMaxAvg   = "5";

        public const string GetBatteryVoltage = "RBAT?";
        public const string SetReadPeak       = "RDPK{0}";
        public const string SetResetPeak      = "RSPK";
        public const string GetTemperature = "RTMP?";

        public const string GetSoftwareRevision = "SREV?";

    }

    
}
