namespace Elvadex.Hardware.Drivers.FieldProbe.ELT400
{
    internal static class Commands
    {
        /// <summary>
        /// Returns the detected sensor type 
        /// </summary>
        public const string GetSensorType = "SEN:TYPE?";
        /// <summary>
        /// Get: Returns the identification string of the device
        /// </summary>
        public const string GetIdentification = "*IDN?";
        /// <summary>
        /// Sets the instrument mode.
        /// </summary>
        public const string SetMode = "SET:MODE {0}";
        /// <summary>
        /// Get: Returns the instrument mode
        /// </summary>
        public const string GetMode = "SET:MODE?";
        /// <summary>
        /// Get: Returns a string containing information about the current mode.
        /// </summary>
        public const string GetModeInfo = "GET:MODE_INFO?";
        /// <summary>
        /// Sets the detector.
        /// </summary>
        public const string SetDetector = "SET:DETECTOR {0}";
        /// <summary>
        /// Get: Returns the DETECTOR for the current MODE. 
        /// The overload level depends on mode and detector and can be checked in form of melting traffic light symbol in the status bar. To ensure that the underload lower limit is below 10%, sometimes it might be necessary to use the Average Detector  instead of RMS.
        /// @b Resetting: This value does not reset to a default value. 
        /// </summary>
        public const string GetDetector = "SET:DETECTOR?";
        /// <summary>
        /// Sets the low-frequency cutoff to on or off.
        /// </summary>
        public const string SetLowCut = "SET:LOW_CUT {0}";
        /// <summary>
        /// Get: Returns the low-frequency cutoff status depending on the mode.
        /// @b Resetting: This value does not reset to a default value. 
        /// </summary>
        public const string GetLowCut = "SET:LOW_CUT?";
        /// <summary>
        /// Sets the maximum hold status to on or off.
        /// </summary>
        public const string SetMaxHold = "SET:MAX_HOLD {0}";
        /// <summary>
        /// Get: Returns the maximum hold status
        /// @b Resetting: This value does not reset to a default value.
        /// </summary>
        public const string GetMaxHold = "SET:MAX_HOLD?";
        /// <summary>
        /// Sets the range.
        /// </summary>
        public const string SetRange = "SET:RANGE {0}";
        /// <summary>
        /// Get: Returns the RANGE (e.g., 4, land 9) depending on the mode
        /// @b Resetting: This value does not reset to a default value.
        ///</summary>
        public const string GetRange = "SET:RANGE?";
        /// <summary>
        /// Measures and returns a single reading.The overall measuring time can be up to 0.4s
        /// </summary>
        public const string GetSingleMeasurement = "MEAS?";
        /// <summary>
        /// Measures and returns an array reading. The max number of readins is 150. Maximal speed for reading the array of values is18ms and depends on chosen measuring mode
        /// </summary>
        public const string GetArrayofMeasurements = "MEAS:ARRAY {0}?";
        /// <summary>
        /// Starts the instrument in measurement mode.
        /// </summary>
        public const string StartContinousMeasurements = "MEAS:START";
        /// <summary>
        /// Stops the instrument measurement mode.
        /// </summary>
        public const string StopContinousMesurements = "MEAS:STOP";
        /// <summary>
        /// Get: Returns the status of the instrument supply voltage.
        /// </summary>
        public const string GetBatteryVoltage = "MEAS:BAT?";
        /// <summary>
        /// The command returns battery state in form of text
        /// </summary>
        public const string GetBatteryState = "SYST:BAT?";
        /// <summary>
        /// Sets the keyboard lock
        /// </summary>
        public const string SetKeyboardLock = "SYST:KLOCK {0}";
        /// <summary>
        /// Returns the keyboard lock state
        /// </summary>
        public const string GetKeyboardLock = "SYST:KLOCK?";
        /// <summary>
        /// Set the battery information
        /// </summary>
        public const string SetBatteryInfo = "CALC:BAT {0}";
        /// <summary>
        /// Get the battery information
        /// </summary>
        public const string GetBatteryInfo = "CALC:BAT?";
        /// <summary>
        /// Set the overload information
        /// </summary>
        public const string SetOverloadInformation = "CALC:OVLD {0}";
        /// <summary>
        /// Query parameters of the geneal public and occupational ALs or compliance level, if instrument is in the EXP mode
        /// CALC:OVLD[?] <SP> <param>
        ///
        /// Parameter: <param> ::= (selects parameter according to table below)
        ///
        /// 0 - returns the overload level and starts measurement
        /// 1 - returns the overload level
        /// 2 - return if the overload symbol is shown
        /// 3 - returns the ICNIRP mode true/false
        /// 4 - returns the ICNIRP mode general public or occupational
        /// 6 - returns the value of the general public/occupational limit depending on the actually set detector (RMS or Average) in the current unit
        /// 8 - returns the bid vector phase-ambiguity in the form true/false
        ///  5, 9-30  Returns limit value if selected channel is exceeded (clipped to these values, because of the limited field meter range – reporting of compliant measurements)
        /// 5 - returns the HIGHEST outbreak par of the ICNIRP / EMF 2013 compliance level in the current unit
        /// 9 - returns the general public or occupational ICNIRP(1998) 20min/6min value for the magnetic static field
        /// 10 - returns the COMPETE value
        /// 11 - returns the ICNIRP (2010) general public value for 0-300Hz
        /// 12 - returns the ICNIRP (2010) general public value for 300-1000Hz
        /// 13 - returns the ICNIRP (2010) general public value for 1-10Hz
        /// 14 - returns the ICNIRP (2010) general public value for 10-25Hz
        /// 15 - returns the ICNIRP (2010) general public value for 25-400Hz
        /// 16 - returns the ICNIRP (2010) occupational value for 0-300Hz
        /// 17 - returns the ICNIRP (2010) occupational value for 300-1000Hz
        /// 18 - returns the ICNIRP (2010) occupational value for 1-10Hz
        /// 19 - returns the ICNIRP (2010) occupational value for 10-25Hz
        /// 20 - returns the ICNIRP (2010) occupational value for 25-400Hz
        /// 21 - returns the EMF 2013 (both) 1/3 of 5%(34%) for 3Hz
        /// 22 - returns the EMF 2013 (both) 1/3 of 5%(34%) for 10Hz
        /// 23 - returns the ACGIH 2014  5% for 0-300Hz
        /// 24 - returns the ACGIH 2014  25% for 0-300Hz
        /// 25 - returns the EMF 2013 limbs level(34%) for 3Hz
        /// 26 - returns the EMF 2013 limbs level(34%) for 10Hz
        /// 27 - Returns the COMPETE level for the eyes general public
        /// 28 - Returns the highest 0-300Hz limit of ACGIH 2014
        /// 29 - Returns the highest 3Hz and 10Hz limit of EMF 2013 [34%]
        ///
        /// Return value: <string>
        /// 
        /// This function can be used only if a 100mT sensor is connected. The instrument must be in the EXP mode and the detector RMS or Average has to be selected.
        /// The EMF 2013 calculation takes value from the recommended 2014 report
        /// For occupational exposures, controlled exposure conditions should be met. Significant aspects of controlled exposure conditions are that occupational exposures only occur on condition that workers are informed about related risks and that safety measures are in place to avoid involuntary exposures
        /// </summary>
        public const string GetOverloadInformation = "CALC:OVLD? {0}";
        /// <summary>
        /// Get the system error in form of a text string
        /// </summary>
        public const string GetSystemError = "SYST:ERR?";
        /// <summary>
        /// Sets the handshake to XON/XOFF to on or off.
        /// </summary>
        public const string SetHandshakeSettings = "SYST:XONXOFF {0}";
        /// <summary>
        /// Get: Returns the handshake to XON/XOFF status.
        /// </summary>
        public const string GetHandshakeSettings = "SYST:XONXOFF?";
        /// <summary>
        /// Returns the instrument to LF, EXP mode and with the following default setting:
        /// Overview: LF MAG SENSE, SMOOTH, AVERAGE, RANGE DEFAULT
        /// SMOOTH, AVERAGE – default (On)
        /// Limits: ICNIRP98
        /// Units: TESLA
        /// Low-frequency rejection OFF
        /// BAUD rate: 115200
        /// Handshake: Software
        /// Max Hold: Off
        /// Reset trigger after saturation: Off
        /// WeightingSNK : Off
        /// Detector : RMS
        /// </summary>
        public const string SetSystemDefaults = "SYST:DEFAULTS";
    }
}
