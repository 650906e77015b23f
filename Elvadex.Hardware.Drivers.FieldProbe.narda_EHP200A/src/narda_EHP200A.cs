/*
 * Drives a serial field probe through short text commands of the form "#00...*" and keeps the
 * probe's settings and readouts in device parameters. ConfigureConnection must run first: it
 * configures the serial port and stores the connection that every other method uses. PreInit1
 * fills the read-only identity, firmware, serial, battery and calibration-date parameters and then
 * syncs the ranges. Init applies the preamp and filter settings, and ReadData measures three axes
 * in turn. The connection's termination character is shared state that methods switch between '*'
 * and LF around commands whose replies end differently, and then restore.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Elvadex.Common.Data;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;
using System.IO;

namespace Elvadex.Hardware.Drivers.FieldProbe.narda_EHP200A
{
    public class narda_EHP200A : FieldProbeDriver
    {
        private FieldStrengthParameter _fieldStrengthParameter;
        private DeviceConnection connection;
        /// <summary>
        /// Number of samples ReadData takes per axis; it starts at 5 and NrReadOutChanged updates
        /// it.
        /// </summary>
        private ushort _readoutCount = Convert.ToUInt16(5);
        /// <summary>
        /// Its Min and Max are copied from the selected probe's spec for the current mode by
        /// ModeOrPreampChanged.
        /// </summary>
        private readonly FrequencyRange _frequencyRange;
        private readonly StringParameter _nrReadOut;
        private readonly StringParameter _mode;
        private readonly StringParameter _preamp;
        private readonly FieldProbeSpecsValueParameter _probeParameter;
        private readonly StringParameter _batteryCapacity;
        private readonly StringParameter _deviceName;
        private readonly StringParameter _deviceSerialNumber;
        private readonly StringParameter _deviceType;
        private readonly StringParameter _probeName;
        private readonly StringParameter _filterBW;
        private readonly StringParameter _deviceFirmware;

        public narda_EHP200A()
        {
            ProbeSensorType = ProbeSensorType.Integrated;
            this.manufacturer = "NARDA";
            // The single model name here is later copied into _probeParameter by PreInit1.
            this.models = new StringParameter(new[] { "EHP200A" });
            this.version = Convert.ToSingle(0.4);


            _probeParameter = new FieldProbeSpecsValueParameter(null, CreateSensorsList()) { IsReadonly = true };
            _probeParameter.AddValueChangedListener(SelectedProbeChanged);

            this._interface = new EnumParameter<Interfaces>(Interfaces.ASRL, Interfaces.ASRL.ToString());
            // Default address is "8", and only "1" to "9" are offered.
            this._address = new StringParameter("8", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9" });

            _probeParameter = new FieldProbeSpecsValueParameter(null, CreateSensorsList()) { IsReadonly = true };
            _probeParameter.ParameterValueChanged += parameter =>
            {
            };
            // Only the _probeParameter instance built just above is registered in the device
            // parameters.
            _deviceParameters.Add(_probeParameter);

            // Like _frequencyRange, this starts with generic limits that ModeOrPreampChanged
            // overwrites from the probe spec.
            _fieldStrengthParameter = new FieldStrengthRange("FieldStrengthRange", null, "320 uT", "80 mT") { IsReadonly = true };
            _deviceParameters.Add(_fieldStrengthParameter);
            _frequencyRange = new FrequencyRange(null, null, "10MHz", "50GHz") { IsReadonly = true };
            _deviceParameters.Add(_frequencyRange);


            _mode = new StringParameter("Mode", "Electric Field", new[] { "Electric Field", "Magnetic Field Mode A", "Magnetic Field Mode B" });
            // Mode and preamp share one handler because the field-strength range is keyed by both
            // values together.
            _mode.AddValueChangedListener(ModeOrPreampChanged);
            _deviceParameters.Add(_mode);


            _preamp = new StringParameter("Preamp", "OFF", new[] { "OFF", "ON" });
            _preamp.AddValueChangedListener(ModeOrPreampChanged);
            _deviceParameters.Add(_preamp);

            //set up nr of readouts
            _nrReadOut = new StringParameter("Nr.Reads", _readoutCount.ToString(), new[] { "5", "6", "7", "8", "9", "10", "15", "20", "25", "30", "35", "40", "45", "50", "MaxValue" });
            _nrReadOut.AddValueChangedListener(NrReadOutChanged);
            _deviceParameters.Add(_nrReadOut);

            //set up Filter BW
            _filterBW = new StringParameter("Filter", "300 kHz", new[] { "1 kHz", "3 kHz", "10 kHz", "30 kHz", "100 kHz", "300 kHz" });
            // The filter goes into the special parameters instead of the device parameters, and no
            // change listener is attached, so it is applied only when Init calls
            // FilterFrequencyChanged.
            _specialParameters.Add(_filterBW);


            _deviceSerialNumber = new StringParameter("Device Serial Number", "") { IsReadonly = true };
            _deviceParameters.Add(_deviceSerialNumber);

            _deviceFirmware = new StringParameter("Device Firmware", "") { IsReadonly = true };
            _deviceParameters.Add(_deviceFirmware);

            _probeName = new StringParameter("Probe Name", "") { IsReadonly = true };
            _deviceParameters.Add(_probeName);

            _batteryCapacity = new StringParameter("Battery Voltage", "") { IsReadonly = true };
            _deviceParameters.Add(_batteryCapacity);
        }

        /// <summary>
        /// Maps the selected bandwidth to a digit from 5 (1 kHz) down to 0 (300 kHz) and sends it
        /// in a "(b" command, then reads a 6-character reply. Because the reply is read by length,
        /// this works whatever termination character is active, including the LF set by Init. The
        /// argument is ignored, and an unlisted value sends nothing.
        /// </summary>
        public void FilterFrequencyChanged(string parameter)
        {
            string _s = _filterBW.ValueAsString;
            switch (_s)
            {
                case "1 kHz":
                    {
                        Write($"#00(b{5}*");
                        connection.ReadStringWithLength(6);
                    }
                    break;
                case "3 kHz":
                    {
                        Write($"#00(b{4}*");
                        connection.ReadStringWithLength(6);
                    }
                    break;
                case "10 kHz":
                    {
                        Write($"#00(b{3}*");
                        connection.ReadStringWithLength(6);
                    }
                    break;
                case "30 kHz":
                    {
                        Write($"#00(b{2}*");
                        connection.ReadStringWithLength(6);
                    }
                    break;
                case "100 kHz":
                    {
                        Write($"#00(b{1}*");
                        connection.ReadStringWithLength(6);
                    }
                    break;
                case "300 kHz":
                    {
                        Write($"#00(b{0}*");
                        connection.ReadStringWithLength(6);
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds a key such as "Electric Field Preamp OFF" from mode and preamp and looks it up in
        /// the selected probe spec's parameters to get the field-strength range. The frequency
        /// range is keyed by the mode string alone. PreInit1 calls this with null to sync both
        /// ranges once the probe is selected.
        /// </summary>
        public void ModeOrPreampChanged(IDeviceParameter parameter)
        {
            string _preampOption = _preamp.Magnitude.Value;
            string _modeOption = _mode.Magnitude.Value;
            string _s = "";
            _s = _modeOption + " Preamp " + _preampOption;
            FieldStrengthRange range =
                (FieldStrengthRange)_probeParameter.Magnitude.Value.DeviceParameters.Parameters[_s];
            _fieldStrengthParameter.Min = range.Min;
            _fieldStrengthParameter.Max = range.Max;

            FrequencyRange _freqRange =
                (FrequencyRange)_probeParameter.Magnitude.Value.DeviceParameters.Parameters[_modeOption];
            _frequencyRange.Min = _freqRange.Min;
            _frequencyRange.Max = _freqRange.Max;
        }

        private void NrReadOutChanged(IDeviceParameter parameter)
        {
            // A non-numeric choice, such as "MaxValue", leaves _readoutCount unchanged.
            ushort count;
            if (ushort.TryParse(_nrReadOut.ToString(), out count))
                _readoutCount = count;
        }

        /// <summary>
        /// Each call returns a newly built list holding one EHP200A specification.
        /// </summary>
        public override SensorsList GetSensorsList()
        {
            return CreateSensorsList();
        }


        private SensorsList CreateSensorsList()
        {
            List<FieldProbeSpecification> specList = new List<FieldProbeSpecification>();

            specList.Add(new EHP200A());

            return new SensorsList(specList);
        }

        /// <summary>
        /// Init switches the terminator to LF because the preamp command's reply is read up to a
        /// terminator rather than by length. The preamp command sends character code 3 for "ON" and
        /// 2 for anything else. The filter is applied before the saved terminator is restored.
        /// </summary>
        public override void Init()
        {
            byte savedTerminationCharacter = connection.TerminationCharacter;
            //setting the termination character for the connection to the new value ⟨LF⟩ (=0AH)
            connection.TerminationCharacter = 0x0A;
            if (_preamp.ValueAsString == ("ON"))
            {
                Write($"#00~A{(char)3}*");
                string preampResponse = connection.ReadString(true);
            }
            else
            {
                Write($"#00~A{(char)2}*");
                string preampResponse = connection.ReadString(true);
            }

            FilterFrequencyChanged(_filterBW.ValueAsString);
            //setting the termination character back to it's old value
            connection.TerminationCharacter = savedTerminationCharacter;
        }

        protected override void PreInit1()
        {
            // Selects the spec whose name matches the model, so the probe's DeviceParameters are
            // available before any query runs.
            _probeParameter.ValueAsString = models.ValueAsString;
            try
            {
                // The first version request is sent and the buffer is cleared after short pauses,
                // so its reply is discarded. The version is then queried again and that reply is
                // parsed.
                Write("#00v*");
                Thread.Sleep(100);
                _connection.ClearBuffer();
                Thread.Sleep(100);
                // The reply is split on spaces: token 0 with '#' trimmed becomes the probe name
                // and token 3 with '*' trimmed becomes the firmware. Fewer than four tokens would
                // throw IndexOutOfRangeException, which the IOException handler below does not
                // catch.
                string[] probeNameFirmwareResponse = QueryCommand($"#00v*").Split(' ');
                _deviceFirmware.ValueAsString = probeNameFirmwareResponse[3].TrimEnd('*');
                _probeName.ValueAsString = probeNameFirmwareResponse[0].Trim('#');
                string deviceSerialNumberResponse = QueryCommand($"#00?SO*");
                _deviceSerialNumber.ValueAsString = deviceSerialNumberResponse.TrimEnd('*');
                //setting the termination character for the connection to the new value ⟨LF⟩ (=0AH)
                connection.TerminationCharacter = 0x0A;
                Thread.Sleep(100);
                // These bytes match the first Electric Field command in ReadData. The reply is
                // read up to LF.
                Write("#00~C\x01\0*");
                string modeResponse = connection.ReadString(true);

                //setting the termination character for the connection to the new value *
                connection.TerminationCharacter = 0x2A;

                Write($"#00(i{10000}*");
                string startResponse = connection.ReadStringWithLength(10);
                Write($"#00(f{20000}*");
                string res = connection.ReadStringWithLength(10);
                Write($"#00(s{10000}*");
                string res2 = connection.ReadStringWithLength(10);

                //battery voltage reading
                Write($"#00(g*");
                // Only the first byte of the 15-byte reply is used. For example, byte 200 gives
                // 200 * 4.52 / 256 = 3.53125, which is stored as "3.53 V".
                var batteryResponse = new List<byte>(connection.ReadAsByteArrayWithLength(15));
                decimal batteryVoltage = Convert.ToDecimal(batteryResponse[0] * 4.52 / 256);
                _batteryCapacity.ValueAsString = Math.Round(batteryVoltage, 2).ToString() + " V";
                Thread.Sleep(100);
            }
            catch (IOException)
            {
                // A read failure disconnects and rethrows with a port-specific message. The
                // original exception is not attached.
                Disconnect();
                throw new IOException("Probe doesn't respond on the given port.");
            }

            var names = CreateSensorsList().GetNames();
            foreach (string var in names)
            {
                // Each sensor name containing "EHP-200A" selects that spec and fills its
                // "Calibration Date" parameter. After this loop the terminator is left at LF, not
                // at the '*' set earlier.
                if (var.Contains("EHP-200A"))
                {
                    _probeParameter.ValueAsString = var;
                    var calibDater = _probeParameter.Magnitude.Value.DeviceParameters.Get("Calibration Date");
                    connection.TerminationCharacter = 0x2A;
                    string response = QueryCommand($"#00?S1*");
                    // Takes the 8 characters that end one character before the reply's end. For a
                    // 20-character reply that is indexes 11 to 18, so the trailing character is
                    // dropped.
                    calibDater.ValueAsString = response.Substring(response.Length - 9, 8);
                    connection.TerminationCharacter = 0x0A;
                }
            }

            ModeOrPreampChanged(null);
        }

        /// <summary>
        /// Strips CR, ';' and '*' so the value can be parsed. For example "12.5;*\r" becomes
        /// "12.5".
        /// </summary>
        private string RemoveSpecChar(string response)
        {
            response = response.Replace("\r", "");
            response = response.Replace(";", "");
            response = response.Replace("*", "");
            return response;
        }

        protected override void ConfigureConnection(DeviceConnection conn)
        {
            // The port is set to 38400 baud, 8 data bits, no parity, one stop bit and no flow
            // control.
            conn.SetComPortBaudrate(38400);
            conn.SetComPortDataBits(8);
            conn.SetComPortParity(Visa32.VI_ASRL_PAR_NONE);
            conn.SetComPortStopBits(Visa32.VI_ASRL_STOP_ONE);
            conn.SetComPortFlowControl(Visa32.VI_ASRL_FLOW_NONE);

            conn.TerminationCharacterEnabled = true;
            // '*' ends commands and replies in both directions, matching the "#00...*" framing
            // used throughout. Methods that expect LF-terminated replies switch this value
            // temporarily.
            conn.TerminationCharacter = 0x2A;
            conn.SetComPortEndOut(Visa32.VI_ASRL_END_TERMCHAR);
            conn.SetComPortEndIn(Visa32.VI_ASRL_END_TERMCHAR);
            conn.SetComPortTimeout(2000);

            // Storing the connection here is what makes Init, PreInit1, SetFrequency and ReadData
            // usable, so this must run before them.
            connection = conn;
        }

        //Frequency is set in MHz
        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            // The cast truncates toward zero, so 2450.7 MHz is sent as 2450. The 14-character
            // reply is read and discarded.
            int frequency = (int)magnitude.GetValue(FrequencyUnit.MHz).Value;
            Console.WriteLine("Frequency set to: " + magnitude.ValueAsString);
            Write($"#00(t {frequency}*");
            connection.ReadStringWithLength(14);
        }

        /// <summary>
        /// ReadData makes three passes, one per axis. Each pass sends a mode command with LF as
        /// terminator, restores the terminator, then queries _readoutCount samples 2 ms apart.
        /// Electric Field uses codes 1, 2 and 3. Magnetic modes use codes 4, 5 and 6, with 'P' for
        /// Mode A and '\0' for Mode B. Each axis is reduced by Tools.WeightedAverage with 10, and
        /// the three values with the unit go to Probe.CalculateProbeFieldOutput.
        /// </summary>
        public override FieldProbeOutput ReadData()
        {
            string response = null;
            double[] samples = new double[_readoutCount];
            double[] samples2 = new double[_readoutCount];
            double[] samples3 = new double[_readoutCount];
            // The unit is set again in the third pass: V/m for Electric Field and A/m for either
            // magnetic mode. A mode outside those three keeps V/m and sends no mode commands.
            FieldStrengthUnit unit = FieldStrengthUnit.Vperm;
            string _mode = this._mode.ValueAsString;

            // The terminator is saved again before each pass, because the previous pass restored
            // it only after its mode command.
            byte savedTerminationCharacter = connection.TerminationCharacter;
            //setting the termination character for the connection to the new value ⟨LF⟩ (=0AH)
            connection.TerminationCharacter = 0x0A;

            switch (_mode)
            {
                case "Electric Field":
                    Write($"#00~C{(char)1}\0*");
                    string modeResponse = connection.ReadString(true);
                    break;
                case "Magnetic Field Mode A":
                    Write($"#00~C{(char)4}P*");
                    string modeResponse1 = connection.ReadString(true);
                    break;
                case "Magnetic Field Mode B":
                    Write($"#00~C{(char)4}\0*");
                    string modeResponse2 = connection.ReadString(true);
                    break;
            }
            //setting the termination character back to it's old value
            connection.TerminationCharacter = savedTerminationCharacter;

            for (int i = 0; i < _readoutCount; i++)
            {
                response = RemoveSpecChar(QueryCommand($"#00(v*"));
                samples[i] = StringToDouble(response);
                Thread.Sleep(2);
            }

            savedTerminationCharacter = connection.TerminationCharacter;
            //setting the termination character for the connection to the new value ⟨LF⟩ (=0AH)
            connection.TerminationCharacter = 0x0A;

            switch (_mode)
            {
                case "Electric Field":
                    Write($"#00~C{(char)2}\0*");
                    string modeResponse = connection.ReadString(true);
                    break;
                case "Magnetic Field Mode A":
                    Write($"#00~C{(char)5}P*");
                    string modeResponse1 = connection.ReadString(true);
                    break;
                case "Magnetic Field Mode B":
                    Write($"#00~C{(char)5}\0*");
                    string modeResponse2 = connection.ReadString(true);
                    break;
            }
            //setting the termination character back to it's old value
            connection.TerminationCharacter = savedTerminationCharacter;

            for (int i = 0; i < _readoutCount; i++)
            {
                response = RemoveSpecChar(QueryCommand($"#00(v*"));
                samples2[i] = StringToDouble(response);
                Thread.Sleep(2);
            }

            savedTerminationCharacter = connection.TerminationCharacter;
            //setting the termination character for the connection to the new value ⟨LF⟩ (=0AH)
            connection.TerminationCharacter = 0x0A;

            switch (_mode)
            {
                case "Electric Field":
                    unit = FieldStrengthUnit.Vperm;
                    Write($"#00~C{(char)3}\0*");
                    string modeResponse = connection.ReadString(true);
                    break;
                case "Magnetic Field Mode A":
                    unit = FieldStrengthUnit.Aperm;
                    Write($"#00~C{(char)6}P*");
                    string modeResponse1 = connection.ReadString(true);
                    break;
                case "Magnetic Field Mode B":
                    unit = FieldStrengthUnit.Aperm;
                    Write($"#00~C{(char)6}\0*");
                    string modeResponse2 = connection.ReadString(true);
                    break;
            }
            //setting the termination character back to it's old value
            connection.TerminationCharacter = savedTerminationCharacter;

            for (int i = 0; i < _readoutCount; i++)
            {
                response = RemoveSpecChar(QueryCommand($"#00(v*"));
                samples3[i] = StringToDouble(response);
                Thread.Sleep(2);
            }

            double x = Tools.WeightedAverage(samples, 10);
            double y = Tools.WeightedAverage(samples2, 10);
            double z = Tools.WeightedAverage(samples3, 10);

            return Probe.CalculateProbeFieldOutput(x, y, z, unit, Probe.FieldType, null);
        }

        /// <summary>
        /// Returns a zero angle for every axis.
        /// </summary>
        public override AngleMagnitude GetAxisAngle(FieldAxis axis)
        {
            return new AngleMagnitude(0.0m);
        }
    }
}
