namespace Elvadex.Hardware.Drivers.FieldProbe.WG_EMR_20_30_200_300
{
    /// <summary>
    /// Command strings for the instrument's text protocol; setters contain a single {0} placeholder
    /// for string.Format.
    /// </summary>
    internal static class Commands
    {
        /// <summary>
        /// Common identification query.
        /// </summary>
        public const string GetIdentification = "*IDN?";

        /// <summary>
        /// Query the error register message.
        /// </summary>
		public const string GetErrorMsg = "SYST:ERR?";

        /// <summary>
        /// Query battery state.
        /// </summary>
		public const string GetBatteryState = "SYST:BAT?";



        /// <summary>
        /// Return the measurement values according to the selected units and axis settings.
        /// <para>
        /// Example of Return value: -0.152,0.013,-0.037 
        /// </para>
        /// </summary>
		public const string GetSingleMeasurement = "MEAS?";

        /// <summary>
        /// {0} takes CalculateAverage_On or CalculateAverage_Off.
        /// </summary>
        public const string SetCalculateAverage = "CALC:AVER {0}";

        public const string GetCalculateAverage = "CALC:AVER?";

        public const string CalculateAverage_On = "ON";

        public const string CalculateAverage_Off = "OFF";

        /// <summary>
        /// {0} takes CalculateMaximum_On or CalculateMaximum_Off.
        /// </summary>
        public const string SetCalculateMaximum = "CALC:MAX {0}";

        /// <summary>
        /// Query status of max measurement.
        /// </summary>
		public const string GetCalculateMaximum = "CALC:MAX?";

        /// <summary>
        /// Written in mixed case, unlike the uppercase ON/OFF of the other switches; the string is
        /// sent exactly as written.
        /// </summary>
        public const string CalculateMaximum_On = "On";

        public const string CalculateMaximum_Off = "Off";

        /// <summary>
        /// Select measurement unit.
        /// </summary>
		public const string SetOutputUnits = "CALC:UNIT {0}";

        /// <summary>
        /// Query measurement unit.
        /// </summary>
		public const string GetOutputUnits = "CALC:UNIT?";

        /// <summary>
        /// Electric field strength in V/m
        /// </summary>
		public const string OutputUnits_Vperm = "E_Field";

        /// <summary>
        /// Magnetic field strength in A/m
        /// </summary>
		public const string OutputUnits_Aperm = "H_Field";

        /// <summary>
        /// Power density in mW/cm²
        /// </summary>
		public const string OutputUnits_mWpercm2 = "Power_Dens";

        /// <summary>
        /// Power density in W/m²
        /// </summary>
		public const string OutputUnits_Wperm2 = "Power_Dens_SI";

        /// <summary>
        /// Field strength in % of the limiting value(s) according to one of the safety norms represented by the order no.
        /// </summary>
		public const string OutputUnits_percent = "Percent";

        /// <summary>
        /// {0} takes AxisOutputAll, AxisOutputEff or AxisOutputXYZ.
        /// </summary>
        public const string SetAxisOutput = "CALC:AXIS {0}";

        public const string GetAxisOutput = "CALC:AXIS?";

        public const string AxisOutputAll = "ALL";

        public const string AxisOutputEff = "EFF";

        /// <summary>
        /// The slashes are part of the argument text, e.g. "CALC:AXIS X/Y/Z".
        /// </summary>
        public const string AxisOutputXYZ = "X/Y/Z";

        /// <summary>
        /// {0} takes AutoZero_On or AutoZero_Off.
        /// </summary>
        public const string SetAutoZero = "CAL:AUTO:ZERO {0}";

        public const string GetAutoZero = "CAL:AUTO:ZERO?";

        public const string AutoZero_On = "ON";

        public const string AutoZero_Off = "OFF";

        /// <summary>
        /// This command is used to enable or disable the fast mode.
        /// <para>Default value: Off</para>
        /// </summary>
		public const string SetFastMode = "FAST:MODE {0}";

        /// <summary>
        /// Returns the current fast-mode state; set it with SetFastMode and FastMode_On or
        /// FastMode_Off.
        /// </summary>
        public const string GetFastMode = "FAST:MODE?";

        public const string FastMode_On = "ON";

        public const string FastMode_Off = "OFF";

        /// <summary>
        /// Reply carries probe type and serial number together and must be split by the caller.
        /// </summary>
        public const string GetProbeTypeAndSerial = "SYST:PROBES?";
    }
}
