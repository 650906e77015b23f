/*
 * Serial driver for a single-axis field probe meter. The constructor sets identity and connection
 * defaults and registers device and special parameters, with listeners that send the sample rate
 * to the meter or update the read count. PreInit1 puts the meter in remote mode, parses the
 * DEVICE_INFO? and PROBE_INFO? replies into read-only parameters, matches the probe against the
 * sensors list, and sends the measurement settings. ReadData then sends MEAS? once per configured
 * read, averages the results and tags them with the unit the meter reports.
 */
using Elvadex.Hardware.Drivers.FieldProbe.vendor_narda_NBM5xx;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;
using Elvadex.Common.Data;
using System;
using System.Collections.Generic;

namespace Elvadex.Hardware.Drivers.FieldProbe.narda_NBM520
{
    public class narda_NBM520 : VendorNardaNBM5xx
    {
        /// <summary>
        /// Number of MEAS? queries per ReadData call. The constructor sets it to 5 to match the
        /// default of _nrReadOut, and NrReadOutChanged keeps it in step afterwards.
        /// </summary>
        private ushort _readoutCount = 0;

        // parameters of the probe
        private readonly FrequencyRange _frequencyRange;
        private readonly StringParameter _nrReadOut;
        private readonly FieldProbeSpecsValueParameter _probeParameter;

        // device parameters
        private readonly StringParameter _batteryCapacity, _deviceName, _deviceSerialNumber, _deviceType, _probeName, _sampleRate, _deviceFirmware;

        public narda_NBM520()
        {
            _readoutCount = 5;
            ProbeSensorType = ProbeSensorType.ExternalSenzor;
            manufacturer = "NARDA";
            models = new StringParameter(new[] { "NBM-520" });
            version = NOT_TESTED_VERSION;
            _interface = new EnumParameter<Comunication.Interfaces>(Comunication.Interfaces.ASRL, Comunication.Interfaces.ASRL.ToString());
            _address = new StringParameter("8", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9" });

            // Read-only because PreInit1 sets its value from the connected probe's name, which
            // also fires SelectedProbeChanged.
            _probeParameter = new FieldProbeSpecsValueParameter(null, CreateSensorsList()) { IsReadonly = true };
            _probeParameter.AddValueChangedListener(SelectedProbeChanged);
            _deviceParameters.Add(_probeParameter);

            _frequencyRange = new FrequencyRange(null, null, "100kHz", "90GHz") { IsReadonly = true };
            _deviceParameters.Add(_frequencyRange);

            // Every offered choice is numeric, so NrReadOutChanged can convert it to ushort. The
            // chosen value sets the size of the measurement array in ReadData.
            _nrReadOut = new StringParameter("Nr.Reads", _readoutCount.ToString(), new[] { "5", "6", "7", "8", "9", "10", "15", "20", "25", "30", "35", "40", "45", "50" });
            _nrReadOut.AddValueChangedListener(NrReadOutChanged);
            _deviceParameters.Add(_nrReadOut);

            // Kept in _specialParameters, not device parameters. PreInit1 finds it by the exact
            // name "Sample rate", so renaming it here breaks that lookup.
            _sampleRate = new StringParameter("Sample rate", Commands_NMB5xx.Samplerate5Hz, new[] { Commands_NMB5xx.Samplerate5Hz, Commands_NMB5xx.Samplerate50Hz, Commands_NMB5xx.Samplerate60Hz });
            _sampleRate.AddValueChangedListener(SampleRateChanged);
            _specialParameters.Add(_sampleRate);

            // These start empty and are filled by PreInit1 from the DEVICE_INFO?, PROBE_INFO? and
            // BATTERY? replies.
            _deviceParameters.Add(_deviceName = new StringParameter("Device Name", "") { IsReadonly = true });
            _deviceParameters.Add(_deviceSerialNumber = new StringParameter("Device Serial Number", "") { IsReadonly = true });
            _deviceParameters.Add(_deviceType = new StringParameter("Device Type", "") { IsReadonly = true });
            _deviceParameters.Add(_deviceFirmware = new StringParameter("Device Firmware", "") { IsReadonly = true });
            _deviceParameters.Add(_probeName = new StringParameter("Probe Name", "") { IsReadonly = true });
            _deviceParameters.Add(_batteryCapacity = new StringParameter("Battery Capacity", "") { IsReadonly = true });
        }

        #region Driver Specific Parameters
        public void FieldStrengthChanged(IDeviceParameter fieldstrengthParam)
        {
            Console.WriteLine("Fieldstrength set to: " + fieldstrengthParam.ValueAsString);
        }

        /// <summary>
        /// Sends the command as soon as the value changes, using the parameter's string form as the
        /// argument.
        /// </summary>
        public void SampleRateChanged(IDeviceParameter parameter)
        {
            Write($"SAMPLE_RATE {parameter.ToString()};");
        }

        public void FreqDepCorrectionChanged(IDeviceParameter parameter)
        {
            Write($"FREQ_COR {parameter};");
        }

        private void NrReadOutChanged(IDeviceParameter parameter)
        {
            // Reads _nrReadOut itself rather than the argument. A non-numeric value would make
            // Convert.ToUInt16 throw FormatException.
            _readoutCount = Convert.ToUInt16(_nrReadOut.ToString());
        }

        /// <summary>
        /// Builds the list through CreateSensorsList on every call, as PreInit1 also does when
        /// matching the probe.
        /// </summary>
        public override SensorsList GetSensorsList()
        {
            return CreateSensorsList();
        }
        #endregion Driver Specific Parameters

        #region Base Driver Functions

        protected override void PreInit1()
        {
            // setting remote mode to remote so no crash from pressing buttons on device
            QueryCommand($"REMOTE {"ON"};");

            // Reading Device Info and filling suitable parameters
            string inst = null;
            // The reply is read in seven pieces (i runs 0 to 6), and carriage returns are stripped
            // from each. After the quotes are removed, the text is split on commas. Fields 0, 2
            // and 5 give name, serial number and firmware, and field 4 decides the type. A reply
            // with fewer than six fields throws IndexOutOfRangeException.
            Write("DEVICE_INFO?;");
            for (int i = 0; i <= 6; i++)
            {
                inst += ReadString().Replace("\r", "");
            }
            inst = inst.Replace("\"", "");
            string[] deviceinfo = inst.Split(',');
            _deviceName.ValueAsString = deviceinfo[0];
            _deviceSerialNumber.ValueAsString = deviceinfo[2];
            _deviceFirmware.ValueAsString = deviceinfo[5];

            // Any value other than "SMALL" or "BIG" leaves the device type empty.
            if (deviceinfo[4] == "SMALL") { _deviceType.ValueAsString = "NBM-520"; }
            else if (deviceinfo[4] == "BIG") { _deviceType.ValueAsString = "NBM-550"; }

            // Reading Probe Info and filling suitable parameters
            Write("PROBE_INFO?;");
            inst = null;
            for (int i = 0; i <= 6; i++)
            {
                inst += ReadString().Replace("\r", "");
            }
            inst = inst.Replace("\"", "");
            string[] probeInfo = inst.Split(',');
            _probeName.ValueAsString = probeInfo[0];

            // A sensor is selected when its name contains the probe name from field 0 as a
            // substring. If several names match, each match overwrites the previous one, so the
            // last wins. The probe's frequency range is copied into _frequencyRange. PROBE_INFO
            // fields 2, 5 and 3 fill the probe's serial number, field type and calibration date.
            foreach (string name in CreateSensorsList().GetNames())
            {
                if (name.Contains(probeInfo[0]))
                {
                    _probeParameter.ValueAsString = name;
                    FrequencyRange range = _probeParameter.Magnitude.Value.FrequencyRange;
                    _frequencyRange.Min = range.Min;
                    _frequencyRange.Max = range.Max;
                    _probeParameter.Magnitude.Value.DeviceParameters.Get("Serial Number").ValueAsString = probeInfo[2];
                    _probeParameter.Magnitude.Value.DeviceParameters.Get("Field Type").ValueAsString = probeInfo[5];
                    _probeParameter.Magnitude.Value.DeviceParameters.Get("Calibration Date").ValueAsString = probeInfo[3];
                }
            }

            // Setting several parameters
            QueryCommand($"SAMPLE_RATE {SpecialParameters.Find((x) => x.Name.Equals("Sample rate")).ValueAsString};");
            QueryCommand($"AUTO_ZERO {"OFF"};");
            QueryCommand($"RESULT_TYPE {"ACT"};");

            // Get Battery capacity and filling suitable parameter
            string battery = QueryCommand("BATTERY?;");
            // Drops the last two characters of the reply and appends "%". For example, a reply of
            // length 5 keeps its first 3 characters. A reply shorter than two characters throws
            // ArgumentOutOfRangeException.
            _batteryCapacity.ValueAsString = battery.Remove(battery.Length - 2, 2) + "%";
        }

        /// <summary>
        /// Strips carriage returns and semicolons so that StringToDouble and the unit switch in
        /// ReadData see bare text.
        /// </summary>
        private string removeSpecChar(string response)
        {
            response = response.Replace("\r", "");
            response = response.Replace(";", "");
            return response;
        }

        /// <summary>
        /// 115200 baud, 8 data bits, no parity, one stop bit and no flow control. Reads end at
        /// carriage return (0x0D), matching the "\r" that PreInit1 and removeSpecChar strip.
        /// </summary>
        protected override void ConfigureConnection(DeviceConnection conn)
        {
            conn.SetComPortBaudrate(115200);
            conn.SetComPortDataBits(8);
            conn.SetComPortParity(Visa32.VI_ASRL_PAR_NONE);
            conn.SetComPortStopBits(Visa32.VI_ASRL_STOP_ONE);
            conn.SetComPortFlowControl(Visa32.VI_ASRL_FLOW_NONE);
            conn.TerminationCharacterEnabled = true;
            conn.TerminationCharacter = 0x0D;
            conn.SetComPortTimeout(2000);
        }

        /// <summary>
        /// Uses Write, not QueryCommand, so no reply is read for this command.
        /// </summary>
        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            Console.WriteLine("Frequency set to: " + magnitude.ValueAsString);
            // set the readout frequency on the device
            Write($"FREQ {magnitude.ValueAsString};");
        }

        public override FieldProbeOutput ReadData()
        {
            // Sized from _readoutCount at call time, so a change of Nr.Reads takes effect on the
            // next call.
            double[] measurements = new double[_readoutCount];

            for (int i = 0; i < _readoutCount; i++)
            {
                string response = removeSpecChar(QueryCommand("MEAS?;"));
                measurements[i] = StringToDouble(response);
            }
            FieldStrengthUnit fieldStrength;

            string unit = removeSpecChar(QueryCommand("RESULT_UNIT?;"));

            // Any unit string that is not recognised falls back to V/m.
            switch (unit)
            {
                case "V/m":
                    fieldStrength = FieldStrengthUnit.Vperm;
                    break;
                case "A/m":
                    fieldStrength = FieldStrengthUnit.Aperm;
                    break;
                case "mW/cm^2":
                    fieldStrength = FieldStrengthUnit.mWpercm2;
                    break;
                case "W/m^2":
                    fieldStrength = FieldStrengthUnit.Wperm2;
                    break;
                default:
                    fieldStrength = FieldStrengthUnit.Vperm;
                    break;
            }

            // The readings are combined by Tools.WeightedAverage with a second argument of 10,
            // then converted to decimal. The first three outputs are zero in the same unit, the
            // average is passed fourth, and the last argument is null.
            FieldStrengthMagnitude avgMeasurment = new FieldStrengthMagnitude(Convert.ToDecimal(Tools.WeightedAverage(measurements, 10)), fieldStrength);
            FieldStrengthMagnitude zeroValue = new FieldStrengthMagnitude(Convert.ToDecimal(0), fieldStrength);
            return new FieldProbeOutput(zeroValue, zeroValue, zeroValue,
                avgMeasurment, null);
        }

        /// <summary>
        /// Returns the angle of the given axis.
        /// </summary>
        /// <returns>An AngleMagnitude 0 degrees - as this is a single axis probe</returns>
        public override AngleMagnitude GetAxisAngle(FieldAxis axis)
        {
            return new AngleMagnitude(decimal.Zero);
        }
        #endregion Base Driver Functions
    }
}
