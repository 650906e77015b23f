/*
 * Drives a three-axis electric-field probe over a serial port, using short ASCII commands that
 * start with "#00", with some replies in binary. The constructor builds the user-facing parameters
 * and hooks listeners that either change shared state (ReadoutCount, answerFreqCorr) or send a
 * command straight away. ConfigureConnection sets up the port; PreInit1 then reads the version,
 * picks the matching model spec, and fills in the calibration date, battery voltage, temperature
 * and serial number before setting defaults. ReadData polls ReadoutCount samples per axis and
 * averages each axis, and SetFrequency sends a correction frequency only while correction is
 * switched on.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Elvadex.Common;
using Elvadex.Hardware.Visa;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_EP600
{
    /// <summary>
    /// Frankonia EFS-10/EFS-100/...
    /// </summary>
    public class PMM_EP600 : FieldProbeDriver
    {
        private FrequencyRange _frequencyRange;
        private FieldStrengthRange _fieldStrengthRange;
        /// <summary>
        /// Selected model spec; read-only to the user and set by PreInit1 from the probe's reply.
        /// </summary>
        private readonly Parameter.FieldProbeSpecsValueParameter _probeParameter;
        private readonly StringParameter _nrReadOut;
        private readonly StringParameter _BatteryVoltage;
        private readonly StringParameter _Release;
        private readonly StringParameter _Firmware;
        private readonly StringParameter _CalDate;
        private readonly StringParameter _SerialNumber;
        private readonly StringParameter _Temperature;
        private readonly StringParameter _useFreqCorr;
        private readonly StringParameter _Filter;
        
        /// <summary>
        /// True while the "Freq. Correction:" parameter holds YES; SetFrequency sends nothing when
        /// false.
        /// </summary>
        private bool answerFreqCorr;
        /// <summary>
        /// Threshold in volts for the battery value computed in PreInit1 and CheckStatus.
        /// </summary>
        private const double MIN_BATVOLTAGE = 2.11;
        
        /// <summary>
        /// Samples per axis in ReadData. It starts at 10, whatever the "5" shown by _nrReadOut,
        /// until NrReadOutChanged or SetNrReads replaces it.
        /// </summary>
        private ushort ReadoutCount = 10;
        
        #region constructor

        public PMM_EP600() : base()
        {
            this.ProbeSensorType = ProbeSensorType.Integrated;
            manufacturer = "Frankonia";
            models = new StringParameter(new[] { "EFS-xxx" });
            _interface = new EnumParameter<Comunication.Interfaces>(Comunication.Interfaces.ASRL, Comunication.Interfaces.ASRL.ToString());
            // Address choices are "1" to "9", defaulting to "8".
            _address = new StringParameter("8", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9" });

            version = 1.1f;

            _nrReadOut = new StringParameter("Nr.Reads", "5",
                                             new[] { "5", "6", "7", "8", "9", "10", "15", "20", "25", "30", "35", "40", "45", "50",
                                             "Custom" });

            _deviceParameters.Add(_nrReadOut);
            _nrReadOut.AddValueChangedListener(NrReadOutChanged);



            // The family-wide ranges cover all four specs: 10 kHz (EFS-10) up to 26.5 GHz
            // (EFS-500), and 0.14 V/m (EFS-100) up to 800 V/m (EFS-500). PreInit1 later narrows
            // only the frequency range.
            _frequencyRange = new FrequencyRange(min: "10kHz", max: "26.5GHz") { IsReadonly = true };
            _fieldStrengthRange = new FieldStrengthRange(min: "0.14 V/m", max: "800 V/m") { IsReadonly = true };


            _deviceParameters.Add(_frequencyRange);
            _deviceParameters.Add(_fieldStrengthRange);

            // Any change is sent to the probe at once by FilterChanged; PreInit1 also resets the
            // probe to filter 0.
            _Filter = new StringParameter(name: "Filter", value: "0", predefinedValues: new[] { "0", "1", "2", "3", "4", "5", "6", "7" });
            _Filter.AddValueChangedListener(FilterChanged);
            _specialParameters.Add(_Filter);

            var _useFreqCorr_temp = new StringParameter(name: "Freq. Correction:", value: "NO", predefinedValues: new[] { "YES", "NO" });
            // With custom values disallowed, useFreqCorrChanged only ever sees YES or NO.
            _useFreqCorr_temp.CanHaveCustomValue = false;
            _useFreqCorr = _useFreqCorr_temp;
            _useFreqCorr.AddValueChangedListener(useFreqCorrChanged);
            _specialParameters.Add(_useFreqCorr);


            // Starts with no value and the four model specs as choices.
            _probeParameter = new FieldProbeSpecsValueParameter(null, CreateSensorsList()) { IsReadonly = true };


            _probeParameter.ParameterValueChanged += parameter =>
            {
            };
            _deviceParameters.Add(_probeParameter);

            // These status fields stay empty until PreInit1 fills them from probe replies.
            _BatteryVoltage = new StringParameter("Battery Voltage", "") { IsReadonly = true };
            _deviceParameters.Add(_BatteryVoltage);

            _Release = new StringParameter("Release (Version)", "") { IsReadonly = true };
            _deviceParameters.Add(_Release);

            _Firmware = new StringParameter("Firmware date", "") { IsReadonly = true };
            _deviceParameters.Add(_Firmware);

            _CalDate = new StringParameter("Calibration date", "") { IsReadonly = true };
            _deviceParameters.Add(_CalDate);

            _SerialNumber = new StringParameter("Serial Number", "") { IsReadonly = true };
            _deviceParameters.Add(_SerialNumber);

            _Temperature = new StringParameter("Temperature", "") { IsReadonly = true };
            _deviceParameters.Add(_Temperature);

        }
        #endregion


        /// <summary>
        /// Each call builds new spec instances rather than returning a shared list.
        /// </summary>
        public override SensorsList GetSensorsList()
        {
            return CreateSensorsList();
        }


        private SensorsList CreateSensorsList()
        {
            return new SensorsList(new List<FieldProbeSpecification>()
            {
                new EFS10(),
                new EFS100(),
                new EFS300(),
                new EFS500()
            });
        }

        private void useFreqCorrChanged(IDeviceParameter parameter)
        {
            // Any value containing "YES" turns correction on; everything else turns it off.
            answerFreqCorr = parameter.ValueAsString.ToString().Contains("YES") ? true : false;
        }

        private void FilterChanged(IDeviceParameter parameter)
        {

            
            // For example, choosing "3" sends "#00f3"; the reply is discarded.
            string cmd = "#00f" + parameter.ValueAsString;
            QueryCommand(cmd);
            
        }

        public override void Stop()
        {
        }

        private void NrReadOutChanged(IDeviceParameter parameter)
        {
            // Reads the parameter through ToString(), not ValueAsString as SetNrReads does.
            // A non-numeric choice such as "Custom" keeps the last count.
            ushort count;
            if (ushort.TryParse(_nrReadOut.ToString(), out count))
                ReadoutCount = count;
        }

        /// <summary>
        /// The port must be set up before any query, because PreInit1 relies on ';' to end each
        /// reply.
        /// </summary>
        protected override void ConfigureConnection(DeviceConnection conn)
        {
            //Baudrate=9600 STP_BIT=ONE PARITY=NON FLOWCNTRL=NONE TERMCHAR=; TERMCHAREN=1 SEND_END=0 SUPRESS_END=0
            conn.SetComPortBaudrate(9600);

            conn.SetComPortDataBits(8);

            conn.SetComPortParity(0);

            conn.SetComPortStopBits(10);

            conn.SetComPortFlowControl(0);


            conn.TerminationCharacter = 59; // ';'
            conn.TerminationCharacterEnabledAndAdded = true;

            conn.SendEndOnWrites = false;
            conn.SuppressEndOnReads = false;

            conn.SetComPortEndOut(0);
            conn.SetComPortEndIn(2);

            conn.SetComPortTimeout(2000);

            // A first version query is sent, then the input buffer is cleared, so its answer is
            // not read as the reply to PreInit1's own "#00?v*".
            conn.Write("#00?v*", true);
            conn.ClearBuffer();
        }


        /// <summary>
        /// The version query comes first and doubles as a presence check; on an IOException the
        /// driver disconnects before rethrowing with a clearer message. The later steps assume this
        /// fixed order of queries.
        /// </summary>
        protected override void PreInit1()
        {
            string answ;
            try
            {
                answ = QueryCommand("#00?v*");
            }
            catch (IOException e)
            {
                Disconnect();
                throw new IOException("Probe doesn't respond on the given port", e);
            }

            // These fixed offsets need a reply of at least 27 characters; a shorter one makes
            // Substring throw.
            _Release.ValueAsString = answ.Substring(17, 4);  //RELEASE
            _Firmware.ValueAsString = answ.Substring(23, 4);  //DATECODE

            // Sensor names are matched by suffix against "EFS-" and three characters. If nothing
            // matches, the probe parameter and the family-wide ranges stay as they were.
            string probe = "EFS-" + answ.Substring(13, 3);

            // For example, "300" at offset 13 gives "EFS-300", and the first spec name ending in
            // it is chosen; break stops at that first match.
            foreach (string s in CreateSensorsList().GetNames())
            {
                if (s.EndsWith(probe))
                {
                    _probeParameter.ValueAsString = s;

                    // Only the frequency range is narrowed; _fieldStrengthRange keeps 0.14–800
                    // V/m.
                    FrequencyRange f1 = _probeParameter.Magnitude.Value.FrequencyRange;
                    _frequencyRange.Min = f1.Min;
                    _frequencyRange.Max = f1.Max;
                    break;
                }
            }

            answ = QueryCommand("#00?p");
            // The calibration date is characters 1–5 of the "#00?p" reply.
            _CalDate.ValueAsString = answ.Substring(1, 5);

            // One leading reply byte is dropped, and the next two are read as an Int16 in host
            // byte order. Volts are 3 × raw/1024 × 1.6, so raw 500 gives 2.34 V. Raw 450 gives
            // 2.109 V, below 2.11, and fails; raw 451 gives 2.114 V and passes.
            Write("#00?b");
            Read(1);
            Int16 int_reply;
            int_reply = BitConverter.ToInt16(Read(2), 0);
            double reply;
            reply = 3 * ((int_reply / 1024.0) * 1.6);

            // The voltage is stored before the check, so a low reading still shows even though
            // PreInit1 then throws.
            _BatteryVoltage.ValueAsString = reply.ToString() + " V";

            if (reply < MIN_BATVOLTAGE)
            {
                // Throwing here skips the temperature, the serial number and the default filter
                // and period commands.
                throw new IOException("Low battery voltage");
            }
            Write("#00?t");
            Read(1);
            int_reply = BitConverter.ToInt16(Read(2), 0);
            double temperature;
            // For example, raw 700 gives 700/1024 × 1.6 = 1.094, minus 0.986 is 0.108, and ×
            // 1000/3.55 is about 30.4 °C.
            temperature = ((int_reply / 1024.0) * 1.6 - 0.986) * 1000 / 3.55;

            _Temperature.ValueAsString = temperature.ToString() + " °C";

            answ = QueryCommand("#00?s");
            // The serial number is the 13 characters starting at offset 2.
            _SerialNumber.ValueAsString = answ.Substring(2, 13);
            //---set default filter response time value 
            QueryCommand("#00f0");
            //---set default measurement period to 10.8 msec (one shot measurement)
            QueryCommand("#00e 10800");
        }

        /// <summary>
        /// Uses the same battery query and formula as PreInit1, but returns a message instead of
        /// throwing, and does not update _BatteryVoltage. It returns null when the voltage is at
        /// least MIN_BATVOLTAGE, and any failure in the exchange becomes an IOException.
        /// </summary>
        public override string CheckStatus()
        {
            string problem = null;

            try
            {
                Write("#00?b");
                Read(1);
                Int16 int_reply;
                int_reply = BitConverter.ToInt16(Read(2), 0);
                double reply;
                reply = 3*((int_reply / 1024.0) * 1.6);

                if (reply < MIN_BATVOLTAGE)  //usual 2.3, only experimental 2.11
                {
                    problem = "Low battery voltage";
                }
            }
            catch (Exception e)
            {
                throw new IOException("Unable to communicate with probe!", e);
            }




            return problem;
        }

        /// <summary>
        /// Sends nothing; probe setup happens in PreInit1.
        /// </summary>
        public override void Init()
        {

        }


        /// <summary>
        /// With correction on, the value sent is 100 × the frequency in MHz. For example, 2.45 GHz
        /// is 2450 MHz, which gives "#00k 245000". With correction off, no command is sent.
        /// </summary>
        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            int frequencyCorrection = 100;
            if (answerFreqCorr)
            {
                decimal? frequencyInMhz = frequencyCorrection * magnitude.GetValue(FrequencyUnit.MHz);
                Write("#00k " + frequencyInMhz.ToDotValueString());
            }
        }

        /// <summary>
        /// A value that doesn't parse as a ushort, such as "Custom" or anything above 65535, leaves
        /// the count unchanged. "0" is accepted, and then ReadData sends no queries.
        /// </summary>
        public override void SetNrReads(IDeviceParameter NrReads)
        {
            ushort count;
            if (ushort.TryParse(NrReads.ValueAsString, out count))
                ReadoutCount = count;
        }

        /// <summary>
        /// The axes are set at fixed angles of 0, 120 and 240; any other axis gets the same angle
        /// as X.
        /// </summary>
        public override AngleMagnitude GetAxisAngle(FieldAxis axis)
        {
            switch (axis)
            {
                case FieldAxis.X:
                    return new AngleMagnitude(decimal.Zero);
                case FieldAxis.Y:
                    return new AngleMagnitude(120);
                case FieldAxis.Z:
                    return new AngleMagnitude(240);
                default:
                    return new AngleMagnitude(decimal.Zero);
            }
        }

        /// <summary>
        /// Each sample sends "#00?A", drops one leading byte, and reads three 4-byte floats for x,
        /// y and z in host byte order. That is 13 bytes per sample, so 10 samples take 10 queries
        /// and 130 bytes. The per-axis averages go to the selected probe spec as V/m, together with
        /// its field type.
        /// </summary>
        public override FieldProbeOutput ReadData()
        {
            const int decimal_Digits = 10;


            var x = new double[ReadoutCount];
            var y = new double[ReadoutCount];
            var z = new double[ReadoutCount];
            for (int i = 0; i < ReadoutCount; i++)
            {
                Write("#00?A");
                Read(1);
                byte[] bufs = Read(4);
                x[i] = BitConverter.ToSingle(bufs, 0);
                bufs = Read(4);
                y[i] = BitConverter.ToSingle(bufs, 0);
                bufs = Read(4);
                z[i] = BitConverter.ToSingle(bufs, 0);
            }
            double xF = Tools.WeightedAverage(x, decimal_Digits);
            double yF = Tools.WeightedAverage(y, decimal_Digits);
            double zF = Tools.WeightedAverage(z, decimal_Digits);

            return Probe.CalculateProbeFieldOutput(xF, yF, zF, FieldStrengthUnit.Vperm, Probe.FieldType);
        }



        /// <summary>
        /// for testing
        /// </summary>
        /// <returns></returns>
        private string[] getProbedata()
        {
            // Each axis is queried separately as text, unlike the single binary "#00?A" query used
            // in ReadData.
            return new[] {QueryCommand("#00?X"),
                          QueryCommand("#00?Y"),
                          QueryCommand("#00?Z")};
        }

        /// <summary>
        /// Runs one full cycle in order: connect, PreInit1, Init, one ReadData, then disconnect.
        /// Any exception is printed, and Disconnect is skipped when an earlier step throws, except
        /// when the version query itself fails.
        /// </summary>
        public override void Test()
        {
            try
            {
                Connect();
                PreInit1();
                Init();
                Console.WriteLine($"Read: {ReadData()}");
                Disconnect();

            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }


    }
}
