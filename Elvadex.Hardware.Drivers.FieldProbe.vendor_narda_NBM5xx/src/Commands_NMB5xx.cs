/*
 * Holds the probe's remote command set as string constants, with no state and no order of use.
 * Each query ends in "?;". Each setter is a composite format string whose {0} slot takes one of
 * the value constants listed after it. For example, string.Format(SetResultType, ResultTypeAvg)
 * gives "RESULT_TYPE AVG;".
 */
namespace Elvadex.Hardware.Drivers.FieldProbe.vendor_narda_NBM5xx
{
    public static class Commands_NMB5xx
    {
        /// <summary>
        /// Filled with RemoteModeOn or RemoteModeOff, giving "REMOTE ON;" or "REMOTE OFF;".
        /// </summary>
        public const string SetRemoteMode = "REMOTE {0};";

        public const string GetRemoteMode = "REMOTE?;";

        public const string RemoteModeOn = "ON";

        public const string RemoteModeOff = "OFF";

        public const string GetSystemError = "ERROR?;";

        public const string SetFreqDepCorrection = "FREQ_COR {0};";

        public const string GetFreqDepCorrection = "FREQ_COR?;";

        public const string FreqDepCorrectionOn = "ON";

        public const string FreqDepCorrectionOff = "OFF";

        public const string GetDeviceInfo = "DEVICE_INFO?;";

        public const string GetProbeInfo = "PROBE_INFO?;";

        public const string GetBatteryCapacity = "BATTERY?;";

        /// <summary>
        /// Has the same text as GetCurrentMeasurement, so either constant sends the identical
        /// "MEAS?;" query.
        /// </summary>
        public const string GetSingleMeasurement = "MEAS?;";

        public const string SetResultType = "RESULT_TYPE {0};";

        public const string GetResultType = "RESULT_TYPE?;";

        public const string ResultTypeAct = "ACT";

        public const string ResultTypeAvg = "AVG";

        public const string ResultTypeMax = "MAX";

        public const string ResultTypeMaxAvg = "MAX_AVG";

        public const string SetResultUnit = "RESULT_UNIT {0};";

        public const string GetResultUnit = "RESULT_UNIT?;";

        /// <summary>
        /// Unit values go into the command as written, slash and caret included, e.g. "RESULT_UNIT
        /// mW/cm^2;".
        /// </summary>
        public const string ResultUnitVpm = "V/m";

        public const string ResultUnitApm = "A/m";

        public const string ResultUnitmWpcm2 = "mW/cm^2";

        public const string ResultUnitWpm2 = "W/m^2";

        public const string ResultUnituT = "uT";

        public const string SetAutoZero = "AUTO_ZERO {0};";

        public const string GetAutoZero = "AUTO_ZERO?;";

        /// <summary>
        /// Auto-zero values are bare numbers or "OFF". The AutoPower values below use the same
        /// literals, but each command has its own set.
        /// </summary>
        public const string AutoZero5Min = "5";

        public const string AutoZero15Min = "15";

        public const string AutoZero30Min = "30";

        public const string AutoZero60Min = "60";

        public const string AutoZeroOff = "OFF";

        public const string SetAutoPower = "AUTO_POWER {0};";

        public const string GetAutoPower = "AUTO_POWER?;";

        public const string AutoPower5Min = "5";

        public const string AutoPower15Min = "15";

        public const string AutoPower30Min = "30";

        public const string AutoPower60Min = "60";

        public const string AutoPowerOff = "OFF";

        public const string SetSampleRate = "SAMPLE_RATE {0};";

        public const string GetSampleRate = "SAMPLE_RATE?;";

        /// <summary>
        /// Sample rates are sent as bare numbers with no unit, e.g. "SAMPLE_RATE 50;".
        /// </summary>
        public const string Samplerate5Hz = "5";

        public const string Samplerate50Hz = "50";

        public const string Samplerate60Hz = "60";

        public const string GetProbeConnectionType = "PROBE_CT?;";

        /// <summary>
        /// No value constants follow this setter, so the caller supplies the whole {0} text.
        /// </summary>
        public const string SetAssumedFreq = "FREQ {0};";

        public const string GetAssumedFreq = "FREQ?;";

        public const string GetCurrentMeasurement = "MEAS?;";
    }
}
