/*
 * Drives a serial field probe. The constructor fills the device parameter list with a read-count
 * choice, a frequency range, the known sensor specifications and read-only battery and temperature
 * fields. PreInit1 queries battery, temperature and identity, aborts with IOException on a
 * low-voltage flag, and selects the specification whose name matches the probe's reply. ReadData
 * then queries a three-axis reading ReadoutCount times, averages each axis and passes the three
 * values to the probe's field calculation. Test runs Connect, PreInit1, Init, ReadData and
 * Disconnect in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Elvadex.Common.Data;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;

namespace Elvadex.Hardware.Drivers.FieldProbe.ETS_HI60xx
{
    public class ETS_HI60XX : FieldProbeDriver
    {
        private readonly FrequencyRange _frequencyRange;
        private readonly FieldProbeSpecsValueParameter _probeParameter;
        private readonly StringParameter _nrReadOut;
        private readonly StringParameter _BatteryVoltage;
        private readonly StringParameter _BatteryCapacity;
        private readonly StringParameter _Temperature;

        /// <summary>
        /// Sets both the number of D3 queries per ReadData call and the length of the axis arrays.
        /// It starts at 5 to match the default of _nrReadOut, and every numeric choice lies between
        /// 5 and 50, so it never becomes zero.
        /// </summary>
        private UInt16 ReadoutCount = 5;


        public ETS_HI60XX()
        {
            ProbeSensorType = ProbeSensorType.ExternalSenzor;
            manufacturer = "ETS LINDGREN";
            models = new StringParameter(new[] { "HI-4413USB" });
            _interface = new EnumParameter<Interfaces>(Interfaces.ASRL, new[] { Interfaces.ASRL.ToString() });
            _address = new StringParameter("8", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9" });
            version = 1.2f;

            _nrReadOut = new StringParameter("Nr.Reads", "5", new[] { "5", "6", "7", "8", "9", "10", "15", "20", "25", "30", "35", "40", "45", "50", "Infinity" });
            _nrReadOut.ParameterValueChanged += NrReadOutChanged;
            _deviceParameters.Add(_nrReadOut);

            // The range starts fixed and PreInit1 overwrites its limits with those of the detected
            // sensor.
            _frequencyRange = new FrequencyRange(null, null, "100kHz", "6GHz") { IsReadonly = true };
            _deviceParameters.Add(_frequencyRange);
            _probeParameter = new FieldProbeSpecsValueParameter(null, CreateSensorsList()) { IsReadonly = true };
            _probeParameter.ParameterValueChanged += delegate { };
            _deviceParameters.Add(_probeParameter);
            
            _BatteryVoltage = new StringParameter("Battery Voltage", "") { IsReadonly = true };
            _deviceParameters.Add(_BatteryVoltage);
            _BatteryCapacity = new StringParameter("Battery Capacity", "") { IsReadonly = true };
            _deviceParameters.Add(_BatteryCapacity);
            _Temperature = new StringParameter("Temperature", "") { IsReadonly = true };
            _deviceParameters.Add(_Temperature);
        }

        public override SensorsList GetSensorsList()
        {
            // Fresh specification objects are built on each call, so they carry the default
            // placeholder values rather than those read from the probe.
            return CreateSensorsList();
        }

        private SensorsList CreateSensorsList()
        {
            var sensors = new List<FieldProbeSpecification>
                              {
                                 new HI6005(),
                                 new HI6053(),
                                 new HI6022()
                              };
            return new SensorsList(sensors);
        }

        private void NrReadOutChanged(IDeviceParameter parameter)
        {
            // A non-numeric choice, such as "Infinity", leaves ReadoutCount unchanged.
            ushort count;
            if (ushort.TryParse(_nrReadOut.ToString(), out count))
                ReadoutCount = count;
        }


        protected override void ConfigureConnection(DeviceConnection conn)
        {
            conn.SetComPortBaudrate(9600);
            conn.SetComPortDataBits(7);
            conn.SetComPortParity(1);
            conn.SetComPortStopBits(10);
            conn.SetComPortFlowControl(0);
            conn.SetComPortTermChar(13);//CR
            conn.SetComPortEndOut(2);
            conn.SetComPortEndIn(2);                    
        }

        protected override void PreInit1()
        {
            // read battery status
            string rd = QueryCommand("BP");
            // Capacity is the two hexadecimal characters at positions 2–3 of the reply; for
            // example "5A" gives 90, shown as "90 %". The character at position 4 is the status
            // flag.
            int cap = int.Parse(rd.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            char flag = rd[4];

            // Capacity is stored before the flag check, so it is still shown when initialisation
            // aborts.
            _BatteryCapacity.ValueAsString = cap.ToString() + " %";
            
            if (flag.Equals('F'))
                throw new IOException("Not sufficient voltage of the probe");

            rd = QueryCommand("B");
            DeviceDriver.StringToDouble(rd.Substring(2, 5));
            _BatteryVoltage.ValueAsString = rd.Substring(2, 5) + " V";

            // read probe temperature
            rd = QueryCommand("TC");
            // Temperature is taken from the two characters at positions 4–5 of the reply.
            _Temperature.ValueAsString = rd.Substring(4, 2) + " C°";

            // read sensor type
            try
            {
                // Any failure in this block, including a reply too short for the substrings below
                // (they read up to position 31), is rethrown as IOException with the original as
                // inner exception.
                rd = QueryCommand("I");
                // Four characters from position 2 form the model, e.g. "6053" gives "HI-6053",
                // which is matched against the end of each known name. If none matches, no sensor
                // is selected and the frequency range keeps its earlier limits.
                string prb = "HI-" + rd.Substring(2, 4);

                foreach (string p in CreateSensorsList().GetNames())
                {
                    if (p.EndsWith(prb))
                    {
                        _probeParameter.ValueAsString = p;
                        // Setting the value first makes Magnitude.Value refer to the matched
                        // specification.
                        FrequencyRange fr = _probeParameter.Magnitude.Value.FrequencyRange;
                        _frequencyRange.Min = fr.Min;
                        _frequencyRange.Max = fr.Max;
                        // These lookups rely on the exact parameter names that each specification
                        // class adds in its constructor.
                        _probeParameter.Magnitude.Value.DeviceParameters.Get("Software Revision").ValueAsString = rd.Substring(6, 10);
                        _probeParameter.Magnitude.Value.DeviceParameters.Get("Serial Number").ValueAsString = rd.Substring(16, 8);
                        // The two-character fields at 24 and 26 are swapped when joined: reply
                        // characters "AABBCCCC" at positions 24–31 become "BB.AA.CCCC".
                        string date = rd.Substring(26, 2) + "." + rd.Substring(24, 2) + "." + rd.Substring(28, 4);
                        _probeParameter.Magnitude.Value.DeviceParameters.Get("Calibration Date").ValueAsString = date;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new IOException("Unable to get sensor name.", ex);
            }
        }

        public override void Init()
        {
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {

        }

        public override FieldProbeOutput ReadData()
        {
            double[] Xarr = new double[ReadoutCount];
            double[] Yarr = new double[ReadoutCount];
            double[] Zarr = new double[ReadoutCount];

            String rd = "";
            for (int i = 0; i < ReadoutCount; i++)
            {
                try
                {
                    rd = QueryCommand("D3");
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);                    
                    Console.WriteLine(e.Message);
                    // A failed query is passed on to the caller.
                    throw;
                }
                // Each D3 reply holds three five-character values at positions 2, 7 and 12, one
                // per axis, so it must be at least 17 characters long.
                Xarr[i] = DeviceDriver.StringToDouble(rd.Substring(2, 5));
                Yarr[i] = DeviceDriver.StringToDouble(rd.Substring(7, 5));
                Zarr[i] = DeviceDriver.StringToDouble(rd.Substring(12, 5));

            }

            // Each axis is averaged on its own before the three results are combined into a field
            // value in V/m.
            double Xout = Tools.WeightedAverage(Xarr, 10);
            double Yout = Tools.WeightedAverage(Yarr, 10);
            double Zout = Tools.WeightedAverage(Zarr, 10);

            return Probe.CalculateProbeFieldOutput(Xout, Yout, Zout, FieldStrengthUnit.Vperm, Probe.FieldType);
        }

        public override void Stop()
        {

        }

        public override AngleMagnitude GetAxisAngle(FieldAxis axis)
        {
            // The same zero angle is returned for every axis.
            return new AngleMagnitude(0m);
        }

        public override void Test()
        {
            // The steps run in this order. An exception at any step is printed, and the remaining
            // steps, including Disconnect, are skipped.
            try
            {
                Connect();
                PreInit1();
                Init();
                Console.WriteLine("Read: " + ReadData());
                Disconnect();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

    }
}
