/*
 * Controls a field-strength meter over a serial link by sending semicolon-terminated text commands
 * and parsing the comma-separated replies. The constructor builds the user-facing parameters and
 * attaches listeners that send the sample rate to the device or update the readout count. PreInit1
 * runs the setup sequence. It switches on remote mode and sets the controller function. It then
 * parses the device and probe info replies into read-only parameters, picks the matching sensor
 * entry and sends the measurement settings. ReadData queries MEAS? repeatedly, averages each
 * channel and tags the results with the unit the device reports.
 */
using System;
using System.Threading;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.FieldProbe.vendor_narda_NBM5xx;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;

namespace Elvadex.Hardware.Drivers.FieldProbe.narda_NBM550
{
    /// <summary>
    /// Command templates and their argument values; a template containing {0} is filled by
    /// string.Format with one of the value strings listed after it.
    /// </summary>
    internal static class Commands
    {
        public const string GetApplyStandard = "STND_APPLY {0};";
        public const string SetApplyStandard = "STND_APPLY?;";
        public const string ApplyStandardOn = "ON";
        public const string ApplyStandardOff = "OFF";

        public const string GetStandard = "STND_SEL {0};";
        public const string SetStandard = "STND_SEL?;";
        public const string GetStandardNumber = "STND_NUMBER?;";
        public const string GetStandardName = "STND_NAME?;";

        public const string SetCombiProbeUse = "EH_PROBE_USE {0};";
        public const string GetCombiProbeUse = "EH_PROBE_USE?;";
        /// <summary>
        /// One of these three values is sent with SetCombiProbeUse in PreInit1, chosen from the
        /// current text of _usedSensor.
        /// </summary>
        public const string CombiProbeUseE_H = "E_H";
        public const string CombiProbeUseE = "E";
        public const string CombiProbeUseH = "H";

        public const string SetCombiProbeUnits = "EH_PROBE_UNITS {0};";
        public const string GetCombiProbeUnits = "EH_PROBE_UNITS?";
        public const string CombiProbeUnitsFixed = "FIXED,";
        public const string CombiProbeUnitsSelected = "SELECTED";

        public const string SetResultFormat = "RESULT_FORMAT {0};";
        public const string GetResultFormat = "RESULT_FORMAT?;";
        public const string ResultFormatFixed = "FIXED";
        public const string ResultFormatVariable = "VARIABLE";

        public const string SetMeasurementView = "MEAS_VIEW {0};";
        public const string GetMeasurementView = "MEAS_VIEW?;";
        public const string MeasurementViewNormal = "NORMAL";
        public const string MeasurementViewHistory = "HISTORY";
        /// <summary>
        /// PreInit1 selects the X-Y-Z view before any measurement is taken.
        /// </summary>
        public const string MeasurementViewX_Y_Z = "X-Y-Z";
        public const string MeasurementViewMonitor = "MONITOR";

        public const string SetHoldMode = "HOLD {0};";
        public const string GetHoldMode = "HOLD?;";
        public const string HoldModeOn = "ON";
        public const string HoldModeOff = "OFF";

        public const string GetMinimumFieldStrenghtA = "E_MIN_A?;";
        public const string GetMinimumFieldStrenghtB = "E_MIN_B?;";
        public const string GetMaximumFieldStrenghtA = "E_MAX_A?;";
        public const string GetMaximumFieldStrenghtB = "E_MAX_B?;";

        public const string SetSerialInterface = "COM_IF {0};";
        public const string GetSerialInterface = "COM_IF?;";
        /// <summary>
        /// These two values are also the choices of _connectionType, and ConfigureConnection
        /// compares that choice with "USB" to pick the baud rate.
        /// </summary>
        public const string SerialInterfaceUsb = "USB";
        public const string SerialInterfaceOptical = "OPTICAL";

        public const string SetControllerFunction = "COM_MASTER {0};";
        public const string GetControllerFunction = "COM_MASTER?;";
        /// <summary>
        /// PreInit1 sends ON or OFF from _controllerFunction and waits 2400 ms after ON.
        /// </summary>
        public const string ControllerFunctionOn = "ON";
        public const string ControllerFunctionOff = "OFF";
    }

    public class narda_NBM550 : VendorNardaNBM5xx
    {
        /// <summary>
        /// Number of MEAS? queries per ReadData call and length of each per-channel array; starts
        /// at 5 to match the default of _nrReadOut.
        /// </summary>
        private ushort _readoutCount;

        /// <summary>
        /// The 100 kHz to 90 GHz limits are only initial values; PreInit1 overwrites Min and Max
        /// with the range of the sensor entry that matches the reported probe.
        /// </summary>
        private readonly FrequencyRange _frequencyRange = new FrequencyRange(null, null, "100kHz", "90GHz") { IsReadonly = true };
        /// <summary>
        /// Choices are kept as strings; NrReadOutChanged parses the selected one into
        /// _readoutCount.
        /// </summary>
        private readonly StringParameter _nrReadOut = new StringParameter("Number of Readouts", "5", new[] { "5", "6", "7", "8", "9", "10", "15", "20", "25", "30", "35", "40", "45", "50" });
        /// <summary>
        /// Starts with no selection; PreInit1 sets it to the sensor list name containing the
        /// reported probe name and fills that entry's serial number, field type and calibration
        /// date.
        /// </summary>
        private readonly FieldProbeSpecsValueParameter _probeParameter;

        private readonly StringParameter _batteryCapacity = new StringParameter("Battery Capacity", "") { IsReadonly = true };
        private readonly StringParameter _deviceName = new StringParameter("Device Name", "") { IsReadonly = true };
        private readonly StringParameter _deviceSerialNumber = new StringParameter("Device Serial Number", "") { IsReadonly = true };
        private readonly StringParameter _deviceType = new StringParameter("Device Type", "") { IsReadonly = true };
        private readonly StringParameter _probeName = new StringParameter("Probe Name", "") { IsReadonly = true };
        /// <summary>
        /// User choice of field type; PreInit1 overrides it and makes it read-only when the probe
        /// reports a single field type (E or H).
        /// </summary>
        private readonly StringParameter _usedSensor = new StringParameter("Used Sensor", "E & H", new[] { "E & H", "E", "H" }, false);

        private readonly StringParameter _controllerFunction = new StringParameter("Controller Fucntion", Commands.ControllerFunctionOff, new[] { Commands.ControllerFunctionOn, Commands.ControllerFunctionOff }, false);
        /// <summary>
        /// Kept in _specialParameters, and PreInit1 finds it there by the exact label "Sample rate
        /// in Hz", so changing that label breaks the lookup.
        /// </summary>
        private readonly StringParameter _sampleRate = new StringParameter("Sample rate in Hz", Commands_NMB5xx.Samplerate5Hz, new[] { Commands_NMB5xx.Samplerate5Hz, Commands_NMB5xx.Samplerate50Hz, Commands_NMB5xx.Samplerate60Hz });
        private readonly StringParameter _deviceFirmware = new StringParameter("Device TX-RX Firmware", "") { IsReadonly = true };
        private readonly StringParameter _connectionType = new StringParameter("Connection Type", Commands.SerialInterfaceUsb, new[] { Commands.SerialInterfaceUsb, Commands.SerialInterfaceOptical }, false);
        private readonly PowerRange _powerRange = new PowerRange();
        /// <summary>
        /// Set by PreInit1 when the probe info marks a shaped probe; once true, ReadData reports
        /// mV/m whatever RESULT_UNIT returns.
        /// </summary>
        private bool isShapedProbe;

        /// <summary>
        /// Fixes the interface to ASRL with address "8" as default from the choices 1 to 9, and
        /// registers each listener before its parameter is added to a collection.
        /// </summary>
        public narda_NBM550()
        {
            _readoutCount = 5;
            ProbeSensorType = ProbeSensorType.ExternalSenzor;
            manufacturer = "NARDA";
            models = new StringParameter(new[] { "NBM-550" });
            version = NOT_TESTED_VERSION;
            _interface = new EnumParameter<Comunication.Interfaces>(Comunication.Interfaces.ASRL, Comunication.Interfaces.ASRL.ToString());
            _address = new StringParameter("8", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9" });

            // The sensor list is built here and again in GetSensorsList and PreInit1, each time
            // through CreateSensorsList.
            _probeParameter = new FieldProbeSpecsValueParameter(null, CreateSensorsList()) { IsReadonly = true };
            _probeParameter.AddValueChangedListener(SelectedProbeChanged);
            _deviceParameters.Add(_probeParameter);
            _deviceParameters.Add(_frequencyRange);
            _nrReadOut.AddValueChangedListener(NrReadOutChanged);
            _deviceParameters.Add(_nrReadOut);
            _deviceParameters.Add(_usedSensor);
            _deviceParameters.Add(_connectionType);
            _deviceParameters.Add(_controllerFunction);
            _sampleRate.AddValueChangedListener(SampleRateChanged);
            // The sample rate goes to _specialParameters, unlike the other parameters, which go to
            // _deviceParameters.
            _specialParameters.Add(_sampleRate);
            _deviceParameters.Add(_deviceName);
            _deviceParameters.Add(_deviceSerialNumber);
            _deviceParameters.Add(_deviceType);
            _deviceParameters.Add(_deviceFirmware);
            _deviceParameters.Add(_probeName);
            _deviceParameters.Add(_batteryCapacity);
        }

        /// <summary>
        /// Only writes the new value to the console; nothing is sent to the device.
        /// </summary>
        public void FieldStrengthChanged(IDeviceParameter fieldstrengthParam)
        {
            Console.WriteLine("Fieldstrength set to: " + fieldstrengthParam.ValueAsString);
        }

        /// <summary>
        /// Sends SAMPLE_RATE with Write, without reading a reply; PreInit1 sends the same command
        /// through QueryCommand under a longer timeout.
        /// </summary>
        public void SampleRateChanged(IDeviceParameter parameter)
        {
            Write(string.Format("SAMPLE_RATE {0};", parameter.ToString()));
        }

        /// <summary>
        /// Formats the parameter object itself into the FREQ_COR command and sends it without
        /// reading a reply.
        /// </summary>
        public void FreqDepCorrectionChanged(IDeviceParameter parameter)
        {
            Write(string.Format("FREQ_COR {0};", parameter));
        }

        /// <summary>
        /// Reads _nrReadOut rather than the passed parameter; for example, selecting "15" makes the
        /// next ReadData take 15 readings.
        /// </summary>
        private void NrReadOutChanged(IDeviceParameter parameter)
        {
            _readoutCount = Convert.ToUInt16(_nrReadOut.ToString());
        }


        /// <summary>
        /// Uses the same CreateSensorsList source that fills _probeParameter, so both offer the
        /// same probe names.
        /// </summary>
        public override SensorsList GetSensorsList()
        {
            return CreateSensorsList();
        }

        protected override void PreInit1()
        {
            // Remote mode is switched on before any other setting is sent.
            QueryCommand(string.Format("REMOTE {0};", "ON"));
            var witness = string.Empty;
            var PrintString = string.Empty;

            if (_controllerFunction.ValueAsString == Commands.ControllerFunctionOn)
            {
                QueryCommand(string.Format(Commands.SetControllerFunction, Commands.ControllerFunctionOn));
                // After enabling the controller function the code pauses 2400 ms before sending
                // anything else.
                Thread.Sleep(2400);
            }
            else
            {
                QueryCommand(
                    string.Format(Commands.SetControllerFunction, Commands.ControllerFunctionOff));
            }

            // Device Infos auslesen und Parameter setzen
            Write("DEVICE_INFO?;");
            // A reply can arrive over several reads; each piece is appended with CR removed, and a
            // piece ending in ";\r" ends the reply.
            do
            {
                PrintString = ReadString();
                witness += PrintString.Replace("\r", "");
            } while (!PrintString.EndsWith(";\r"));

            // After quotes and semicolons are stripped, fields are taken by index: 0 name, 2
            // serial number, 4 size, 5 firmware. A reply with fewer than six fields throws
            // IndexOutOfRangeException.
            witness = witness.Replace("\"", "");
            witness = witness.Replace(";", "");

            var derreplys = witness.Split(',');
            _deviceName.ValueAsString = derreplys[0];
            _deviceSerialNumber.ValueAsString = derreplys[2];
            _deviceFirmware.ValueAsString = derreplys[5];

            // SMALL maps to NBM-520 and BIG to NBM-550; any other size text leaves _deviceType
            // unchanged.
            if (derreplys[4] == "SMALL")
                _deviceType.ValueAsString = "NBM-520";
            else if (derreplys[4] == "BIG") _deviceType.ValueAsString = "NBM-550";


            // Probe Info auslesen und Parameter setzen
            string[] preplyp;

            // PROBE_INFO? is sent again, with no pause or retry limit, for as long as the first
            // field of the reply contains "---".
            do
            {
                Write("PROBE_INFO?;");
                // Resetting to null works because C# string concatenation treats null as empty, so
                // the first piece becomes the start of the new reply.
                witness = null;
                PrintString = null;
                do
                {
                    PrintString = ReadString();
                    witness += PrintString.Replace("\r", "");
                } while (!PrintString.EndsWith(";\r"));

                witness = witness.Replace("\"", "");
                witness = witness.Replace(";", "");

                preplyp = witness.Split(',');
            } while (preplyp[0].Contains("---"));

            // Probe fields used: 0 name, 2 serial number, 3 calibration date, 5 field type, 10
            // shaped flag and 11 standard.
            _probeName.ValueAsString = preplyp[0];

            // The first list name that contains the reported probe name wins. If no name matches,
            // the probe selection and frequency range keep their earlier values.
            var probelist = CreateSensorsList().GetNames();
            foreach (var list in probelist)
                if (list.Contains(preplyp[0]))
                {
                    _probeParameter.ValueAsString = list;
                    var ff = _probeParameter.Magnitude.Value.FrequencyRange;
                    _frequencyRange.Min = ff.Min;
                    _frequencyRange.Max = ff.Max;
                    _probeParameter.Magnitude.Value.DeviceParameters.Get("Serial Number").ValueAsString = preplyp[2];
                    _probeParameter.Magnitude.Value.DeviceParameters.Get("Field Type").ValueAsString = preplyp[5];
                    _probeParameter.Magnitude.Value.DeviceParameters.Get("Calibration Date").ValueAsString = preplyp[3];
                    break;
                }

            // A single-field probe forces that field type; any other value selects E & H.
            if (preplyp[5] == "E")
            {
                _usedSensor.ValueAsString = "E";
                _usedSensor.IsReadonly = true;
            }
            else if (preplyp[5] == "H")
            {
                _usedSensor.ValueAsString = "H";
                _usedSensor.IsReadonly = true;
            }
            else
            {
                _usedSensor.ValueAsString = "E & H";
            }

            // Field 10 being "YES" marks a shaped probe, and field 11 is its standard. This needs
            // a reply of at least twelve fields and also forces mV/m as the unit in ReadData.
            if (preplyp[10] == "YES")
            {
                isShapedProbe = true;
                _probeParameter.Magnitude.Value.DeviceParameters.Get("Standard").ValueAsString = preplyp[11];
            }

            // prepare measurement
            _connection.Timeout = 8000;
            // The SAMPLE_RATE query runs with an 8000 ms timeout, and afterwards the timeout goes
            // back to 2000 ms, the value ConfigureConnection sets. If the query throws, the
            // exception is logged and rethrown, and the timeout stays at 8000 ms.
            try
            {
                QueryCommand(string.Format("SAMPLE_RATE {0};", SpecialParameters
                    .Find(x => x.Name.Equals("Sample rate in Hz")).ValueAsString));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
            _connection.Timeout = 2000;


            // Auto zero is turned off, the result type is set to ACT and the X-Y-Z view is
            // selected before the field type is chosen.
            QueryCommand(string.Format("AUTO_ZERO {0};", "OFF"));
            QueryCommand(string.Format("RESULT_TYPE {0};", "ACT"));
            QueryCommand(string.Format(Commands.SetMeasurementView, Commands.MeasurementViewX_Y_Z));


            // The switch has no default branch, so only the three listed texts send EH_PROBE_USE.
            switch (_usedSensor.ValueAsString)
            {
                case "E & H":
                    QueryCommand(string.Format(Commands.SetCombiProbeUse, Commands.CombiProbeUseE_H));
                    break;
                case "E":
                    QueryCommand(string.Format(Commands.SetCombiProbeUse, Commands.CombiProbeUseE));
                    break;
                case "H":
                    QueryCommand(string.Format(Commands.SetCombiProbeUse, Commands.CombiProbeUseH));
                    break;
            }


            // The last two characters of the reply are dropped and % is appended; a reply shorter
            // than two characters throws ArgumentOutOfRangeException.
            var response = QueryCommand("BATTERY?;");
            _batteryCapacity.ValueAsString = response.Remove(response.Length - 2, 2) + "%";
        }

        /// <summary>
        /// Strips carriage returns and semicolons but not quotes; ReadData uses it to clean the
        /// RESULT_UNIT reply before matching it.
        /// </summary>
        private string removeSpecChar(string response)
        {
            response = response.Replace("\r", "");
            response = response.Replace(";", "");
            return response;
        }

        /// <summary>
        /// USB selects 460800 baud; any other connection type selects 115200. The remaining
        /// settings are 8 data bits, no parity, one stop bit and no flow control.
        /// </summary>
        protected override void ConfigureConnection(DeviceConnection conn)
        {
            if (_connectionType.ValueAsString == "USB")
                _connection.SetComPortBaudrate(460800);
            else
                _connection.SetComPortBaudrate(115200);
            conn.SetComPortDataBits(8);
            conn.SetComPortParity(0); // none
            conn.SetComPortStopBits(10); // 1 stop bit
            conn.SetComPortFlowControl(0); // none
            conn.TerminationCharacterEnabled = true;
            // Termination character 13 is carriage return, the same character that ends the ";\r"
            // reply endings PreInit1 waits for.
            conn.TerminationCharacter = 13;
            conn.SetComPortEndIn(2); // enable termination character
            conn.SetComPortTimeout(2000);
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            // The frequency is converted to Hz before it is formatted into the FREQ command.
            var freq = magnitude.GetValue(FrequencyUnit.Hz);
            Console.WriteLine("Frequency set to: " + magnitude.ValueAsString);
                QueryCommand(string.Format("FREQ {0};", freq.ToString()));
        }

        /// <summary>
        /// Takes _readoutCount readings 300 ms apart, so the default of 5 spends about 1.5 s
        /// sleeping before the unit query.
        /// </summary>
        public override FieldProbeOutput ReadData()
        {
            var pEx = new double[_readoutCount];
            var pHy = new double[_readoutCount];
            var pHz = new double[_readoutCount];
            var pHx = new double[_readoutCount];
            FieldStrengthUnit unit;

            for (var measCounter = 0; measCounter < _readoutCount; measCounter++)
            {
                Write("MEAS?;");
                var res = ReadString(); // $P_(U,A),Ex,Hy,Hz,Hx
                // Fields 1 to 4 are parsed and field 0 is ignored, so each reply needs at least
                // five comma-separated fields.
                var myAdjusteddataset = res.Replace("\r", "").Replace("\"", "").Replace(";", "").Split(',');
                pEx[measCounter] = StringToDouble(myAdjusteddataset[1]);
                pHy[measCounter] = StringToDouble(myAdjusteddataset[2]);
                pHz[measCounter] = StringToDouble(myAdjusteddataset[3]);
                pHx[measCounter] = StringToDouble(myAdjusteddataset[4]);

                Thread.Sleep(300);
            }

            #region unit

            // The unit is queried once after all readings; any text not matched below falls back
            // to V/m.
            var t = removeSpecChar(QueryCommand("RESULT_UNIT?;"));
            switch (t)
            {
                case "V/m":
                    unit = FieldStrengthUnit.Vperm;
                    break;
                case "A/m":
                    unit = FieldStrengthUnit.Aperm;
                    break;
                case "mW/cm^2":
                    unit = FieldStrengthUnit.mWpercm2;
                    break;
                case "W/m^2":
                    unit = FieldStrengthUnit.Wperm2;
                    break;
                case "uT":
                    unit = FieldStrengthUnit.uT;
                    break;
                default: 
                    unit = FieldStrengthUnit.Vperm;
                    break;
            }

            if (isShapedProbe)
                unit = FieldStrengthUnit.mVperm;

            #endregion

            // Each channel's readings are reduced by Tools.WeightedAverage with the same second
            // argument, converted to decimal and given the shared unit.
            var magZ =
                new FieldStrengthMagnitude(
                    Convert.ToDecimal(Tools.WeightedAverage(pHz, 10)), unit);
            var magY = new FieldStrengthMagnitude(
                Convert.ToDecimal(Tools.WeightedAverage(pHy, 10)), unit);
            var magX = new FieldStrengthMagnitude(
                Convert.ToDecimal(Tools.WeightedAverage(pHx, 10)), unit);
            var magE = new FieldStrengthMagnitude(
                Convert.ToDecimal(Tools.WeightedAverage(pEx, 10)), unit);
            // The constructor takes X, Y, Z and then the total (E); changing the argument order
            // mislabels the axes.
            var output = new FieldProbeOutput(magX, magY, magZ, magE, null);

            return output;
        }

        /// <summary>
        /// Returns an angle of zero for every axis without querying the device.
        /// </summary>
        public override AngleMagnitude GetAxisAngle(FieldAxis axis)
        {
            return new AngleMagnitude(0);
        }
    }
}
