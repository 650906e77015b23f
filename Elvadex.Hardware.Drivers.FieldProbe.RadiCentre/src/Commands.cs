/*
 * Holds the text commands the driver sends to the probe unit. They cover identification and status
 * queries, field readouts, measurement mode, temperature, supply voltage, frequency and correction
 * settings.
 */
namespace Elvadex.Hardware.Drivers.FieldProbe.RadiCentre
{
    internal static class Commands
    {
        public const string GetIdentification = "*IDN?";
        public const string GetStatus = "*STATUS?";
        public const string GetHWVersion = "VERSION_HW?";

        /// <summary>
        /// There are three field readout variants; ReadData uses D5 and parses four fixed-width
        /// fields from its reply.
        /// </summary>
        public const string GetFieldMeasurement = "D3";
        public const string GetFieldMeasurementLongNot = "D5";
        public const string GetFieldMeasurementShortNot = "D6";

        /// <summary>
        /// Setters carry a {0} slot for their argument; MEASMODE takes the buffered "0" or the
        /// triggered "1" value below.
        /// </summary>
        public const string SetMeasureMode = "MEASMODE {0}";
        public const string SetMeasureModeBuffered = "0";
        public const string SetMeasureModeTriggered = "1";
        public const string GetMeasureMode = "MEASMODE?";

        public const string GetTemperatureCelsius = "TC?";
        public const string GetSensorSupplyVoltage = "B?";

        public const string SetFrequency = "FREQ {0}";
        public const string GetFrequency = "FREQ?";
        public const string GetMinFrequency = "FREQ? MIN";
        public const string GetMaxFrequency = "FREQ? MAX";

        public const string SetCorrectionOn = "CALC ON";
        public const string SetCorrectionOff = "CALC OFF";
        public const string GetCorrection = "CAL?";
    }
}
