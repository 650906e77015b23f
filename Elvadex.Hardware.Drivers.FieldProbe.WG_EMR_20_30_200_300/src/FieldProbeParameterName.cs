namespace Elvadex.Hardware.Drivers.Parameter.Base
{
    /// <summary>
    /// Names of the probe-specification parameters, and the text shown until a value is read from
    /// the probe (the sibling specifications write the same texts as literals).
    /// </summary>
    internal static class FieldProbeParameterName
    {
        public const string Axis = "Axis";
        public const string SerialNumber = "Serial Number";
        public const string FieldType = "Field Type";
        public const string CalibrationDate = "Calibration Date";
        public const string DefaultNoValue = "-";
    }
}
