/*
 * Drives an EFA-200 or EFA-300 field meter over a serial VISA connection using text commands. The
 * constructor builds the driver's parameters: fixed read-only information fields, a probe list and
 * a user-chosen number of reads per measurement. ConfigureConnection sets the port. PreInit1 then
 * switches the meter to remote mode, fills the information fields from C103 queries and writes the
 * fixed setup commands. ReadData takes _readoutCount samples with C254 1, asks C177 for the unit
 * and returns their weighted average as the combined value. _readoutCount is shared state:
 * NrReadOutChanged writes it and ReadData sizes its sample array from it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using Elvadex.Common.Data;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;
using FrequencyRange = Elvadex.Hardware.Drivers.Parameter.FrequencyRange;

 namespace Elvadex.Hardware.Drivers.FieldProbe.narda_EFA200_300
{
    public partial class narda_EFA200_300 : FieldProbeDriver
    {
        /// <summary>
        /// Samples taken per ReadData call; it starts at 5 and changes only when Nr.Reads holds a
        /// number.
        /// </summary>
        private ushort _readoutCount;

        private readonly FrequencyRange _frequencyRange;

        private readonly StringParameter _nrReadOut;

        /// <summary>
        /// The probe list parameter comes from a fresh CreateSensorsList call and is read-only.
        /// </summary>
        private readonly FieldProbeSpecsValueParameter _probeParameter;
        private readonly StringParameter _batteryState;
        private readonly StringParameter _batteryVoltage;
        private readonly StringParameter _deviceName;
        private readonly StringParameter _deviceSerialNumber;
        private readonly StringParameter _deviceType;
        private readonly StringParameter _probeName;
        private readonly StringParameter _deviceHardwareRev;
        private readonly StringParameter _deviceCalibrationDate;
        private readonly StringParameter _sampleRate;
        private readonly StringParameter _deviceFirmware;

        public narda_EFA200_300()
        {
            //=============================//
            //             Names           //
            //=============================//

            _readoutCount = 5;
            ProbeSensorType = ProbeSensorType.ExternalSenzor;
            manufacturer = "NARDA";
            models = new StringParameter(new[] { "EFA-200", "EFA-300" });
            version = 0.2F;

            //=============================//
            //       Parameter List        //
            //=============================//

            var selectableProbes = new FieldProbeSpecsValueParameter(null, CreateSensorsList()) { IsReadonly = true };
            selectableProbes.AddValueChangedListener(SelectedProbeChanged);

            // Only the serial (ASRL) interface is offered; the address defaults to "8" and may be
            // chosen from 1 to 9.
            _interface = new EnumParameter<Interfaces>(Interfaces.ASRL, new[] { Interfaces.ASRL.ToString() });
            _address = new StringParameter("8", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9" });

            _probeParameter = new FieldProbeSpecsValueParameter(null, CreateSensorsList()) { IsReadonly = true };
            _probeParameter.ParameterValueChanged += parameter => { };
            _deviceParameters.Add(_probeParameter);

            _frequencyRange = new FrequencyRange(null, null, "5Hz", "32kHz") { IsReadonly = true };
            _deviceParameters.Add(_frequencyRange);

            // The default text comes from _readoutCount, so it starts at "5". Every numeric choice
            // is at least 5, so ReadData never gets an empty array from this list.
            _nrReadOut = new StringParameter("Nr.Reads", _readoutCount.ToString(), new[] { "5", "6", "7", "8", "9", "10", "15", "20", "25", "30", "35", "40", "45", "50", SpecialValuesEnum.Auto.ToString() });
            _nrReadOut.AddValueChangedListener(NrReadOutChanged);
            _deviceParameters.Add(_nrReadOut);

            // These read-only fields start empty and are filled only by PreInit1 from the meter's
            // replies.
            _deviceName = new StringParameter("Device Name", "") { IsReadonly = true };
            _deviceParameters.Add(_deviceName);

            _deviceSerialNumber = new StringParameter("Device Serial Number", "") { IsReadonly = true };
            _deviceParameters.Add(_deviceSerialNumber);

            _deviceType = new StringParameter("Device Type", "") { IsReadonly = true };
            _deviceParameters.Add(_deviceType);

            _deviceFirmware = new StringParameter("Device Firmware", "") { IsReadonly = true };
            _deviceParameters.Add(_deviceFirmware);

            _deviceHardwareRev = new StringParameter("Device Hardware Revision", "") { IsReadonly = true };
            _deviceParameters.Add(_deviceHardwareRev);

            _deviceCalibrationDate = new StringParameter("Device Calibration Date", "") { IsReadonly = true };
            _deviceParameters.Add(_deviceCalibrationDate);

            _probeName = new StringParameter("Probe Name", "") { IsReadonly = true };
            _deviceParameters.Add(_probeName);

            _batteryState = new StringParameter("Battery State", "") { IsReadonly = true };
            _deviceParameters.Add(_batteryState);

            _batteryVoltage = new StringParameter("Battery Voltage", "") { IsReadonly = true };
            _deviceParameters.Add(_batteryVoltage);
        }

        /// <summary>
        /// Only logs the new value to the console; nothing is sent to the meter.
        /// </summary>
        public void FieldStrengthChanged(IDeviceParameter fieldstrengthParam)
        {
            Console.WriteLine("Fieldstrength set to: " + fieldstrengthParam.ValueAsString);
        }

        private void NrReadOutChanged(IDeviceParameter parameter)
        {
            // Converts the parameter's text to a count. A non-numeric choice such as the Auto
            // entry keeps the old value.
            ushort count;
            if (ushort.TryParse(_nrReadOut.ToString(), out count))
                _readoutCount = count;
        }

        public override SensorsList GetSensorsList()
        {
            return CreateSensorsList();
        }

        /// <summary>
        /// Builds new specification objects on every call, in the order internal, 100 cm², 3 cm,
        /// E-field. GetSensorsList and the probe parameter therefore each get their own instances.
        /// </summary>
        private SensorsList CreateSensorsList()
        {
            return new SensorsList(new List<FieldProbeSpecification>
            {

                new B_Field_intern(),
                new B_Field_100cm2(),
                new B_Field_3cm(),
                new E_Field(),
            });
        }

        /// <summary>
        /// Only the first two queries are guarded. An IOException there disconnects and rethrows
        /// with a clearer message. Failures in any later query propagate unchanged.
        /// </summary>
        protected override void PreInit1()
        {
            string response;
            try
            {
                QueryCommand("REMOTE");
                response = QueryCommand("C103 0");
            }
            catch (System.IO.IOException)
            {
                Disconnect();
                throw new System.IO.IOException("Probe doesn't respond on the given port.");
            }

            // All queries run before any field is assigned. If one of them throws, none of the
            // information fields is updated.
            var firmware = QueryCommand("C103 1");
            var batteryState = QueryCommand("C103 3");
            var deviceType = QueryCommand("C103 4");
            var deviceHardwareRev = QueryCommand("C103 5");
            var deviceCalibrationDate = QueryCommand("C103 6");
            var deviceSerialNumber = QueryCommand("C103 7");
            var probeName = QueryCommand("C103 8");
            var batteryVoltage = QueryCommand("C103 10");

            _batteryState.ValueAsString = batteryState;
            _batteryVoltage.ValueAsString = batteryVoltage;
            _probeName.ValueAsString = probeName;
            _deviceFirmware.ValueAsString = firmware;
            // The reply to C103 0 doubles as the responsiveness check and the device name.
            _deviceName.ValueAsString = response;
            _deviceType.ValueAsString = deviceType;
            _deviceSerialNumber.ValueAsString = deviceSerialNumber;
            _deviceHardwareRev.ValueAsString = deviceHardwareRev;
            _deviceCalibrationDate.ValueAsString = deviceCalibrationDate;
            // These setup commands are plain writes, so no reply is read; Convert.ToString(0)
            // makes the text "C142 0".
            Write(string.Format("C142 {0}", Convert.ToString(0)));

            // Setting the communication settings for Windows 32bit mode
            Write(string.Format("C138 {0}", Convert.ToString(0))); //  0 32bit Mode, 1 16bit Mode
            Write(string.Format("C140 {0}", Convert.ToString(0))); //  0 Signed AD Importas, 1 Unsigned AD Importas

            Write(string.Format("C146 {0}", Convert.ToString(0))); // Frequency Dependence Setting 0-> BB, 1-> SEL, 2-> SEL+FILTER
            Write(string.Format("C148 {0}", Convert.ToString(2))); // Sensitiviy Settings: 0-> LO, 1-> HI, 2-> AUTO 
        }

        protected override void ConfigureConnection(DeviceConnection conn)
        {
            // The port runs at 9600 baud, 8 data bits, no parity, one stop bit and no flow
            // control. Termination character 10 is a line feed, so each reply is read up to a
            // newline.
            conn.SetComPortBaudrate(9600);
            conn.SetComPortDataBits(8);
            conn.SetComPortParity(Visa32.VI_ASRL_PAR_NONE);
            conn.SetComPortStopBits(Visa32.VI_ASRL_STOP_ONE);
            conn.SetComPortFlowControl(Visa32.VI_ASRL_FLOW_NONE);
            conn.TerminationCharacterEnabled = true;
            conn.TerminationCharacter = 10;
            conn.SetComPortTimeout(2000);
        }

        /// <summary>
        /// Only logs the requested frequency; the meter is not told about it.
        /// </summary>
        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            Console.WriteLine("Frequency set to: " + magnitude.ValueAsString);
        }

        public override FieldProbeOutput ReadData()
        {
            // The array length follows _readoutCount at call time; with the default of 5, five
            // C254 queries are made.
            var readouts = new double[_readoutCount];

            for (var i = 0; i < _readoutCount; i++)
            {
                // The reply is split on spaces and the second token is parsed as the reading. For
                // example, "A 1.25" gives 1.25. A reply with no space throws
                // IndexOutOfRangeException, and a non-numeric token throws FormatException.
                var split = (QueryCommand("C254 1").Split(' '));
                // Parsing uses the invariant culture, so the dot in the reply is read as the
                // decimal separator.
                readouts[i] = double.Parse(split[1], CultureInfo.InvariantCulture);
            }

            // The unit is queried once, after all samples, and applies to every sample.
            var unitString = QueryCommand("C177");

            var unit = FieldStrengthUnit.Vperm;
            // Maps the device's unit text onto the enum: "T" is tesla, "G" gauss, and any
            // unrecognised text falls back to V/m.
            switch (unitString)
            {
                case "T":
                    unit = FieldStrengthUnit.T;
                    break;
                case "G":
                    unit = FieldStrengthUnit.G;
                    break;
                case "V/m":
                    unit = FieldStrengthUnit.Vperm;
                    break;
                case "%":
                    unit = FieldStrengthUnit.perc;
                    break;
                default:
                    unit = FieldStrengthUnit.Vperm;
                    break;
            }

            // Get value as decimal
            var outputValue = new FieldStrengthMagnitude(Convert.ToDecimal(Tools.WeightedAverage(readouts, 10)), unit);
            // A zero magnitude in the same unit fills the first three output slots.
            var outputValueX = new FieldStrengthMagnitude(Convert.ToDecimal(0), unit);

            // The same zero object is passed three times; the averaged value goes fourth and the
            // last argument is null.
            return new FieldProbeOutput(outputValueX, outputValueX, outputValueX, outputValue, null);
        }

        /// <summary>
        /// Returns an angle of 0 for every axis.
        /// </summary>
        public override AngleMagnitude GetAxisAngle(FieldAxis axis)
        {
            return new AngleMagnitude(0);
        }
    }
}
