/*
 * Drives a serial field probe meter: it sets up the serial link, checks that the probe answers,
 * reads the battery voltage and then returns averaged field readings. The fields autorange, Range
 * and ReadoutCount hold the state shared across calls; PreInit resets it, and SetRange, SetNrReads
 * and the Nr.Reads listener change it. ReadData first steps the range up or down when autorange is
 * on. It then takes ReadoutCount samples, either one combined reading or three per-axis readings,
 * and stops at any overload flag. It averages them and labels the result with the probe
 * specification's range text, so PreInit must run before ReadData.
 */
using System;
using System.IO;
using System.Threading;
using Elvadex.Common.Data;
using Elvadex.Hardware.Visa;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.ETS_HI4413
{
    public class ETS_HI4413 : FieldProbeDriver
    {
        /// <summary>
        /// Samples averaged per axis in ReadData; it starts at 5 to match the Nr.Reads default.
        /// </summary>
        private ushort ReadoutCount = 5;
        /// <summary>
        /// When true, ReadData searches for a fitting range before sampling; PreInit and
        /// SetRange("Auto") set it, and any other SetRange value clears it.
        /// </summary>
        private bool autorange = true;
        /// <summary>
        /// Range step 1 to 4 the driver assumes the probe is on; ReadData also uses it to index the
        /// specification's Range labels, so it must stay within 1..4.
        /// </summary>
        private int Range = 1;


        private readonly FrequencyRange _frequencyRange;
        private readonly FieldProbeSpecsValueParameter _probeParameter;
        private readonly StringParameter _nrReadOut;
        private readonly StringParameter _BatteryVoltage;

        public ETS_HI4413() : base()
        {
            ProbeSensorType = ProbeSensorType.ExternalSenzor;

            manufacturer = "ETS LINDGREN";
            models = new StringParameter(new[] { "HI-4413P" });
            _interface = new EnumParameter<Comunication.Interfaces>(Comunication.Interfaces.ASRL, new[] { Comunication.Interfaces.ASRL.ToString() });
            _address = new StringParameter("8", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9" });

            version = 1.1f;

            _frequencyRange = new FrequencyRange(null, null, "80MHz", "40GHz")
            { IsReadonly = true };

            _deviceParameters.Add(_frequencyRange);
            // SetRange receives the chosen text, sends it as a command unless it is Auto, and
            // takes the step from its second character.
            _deviceParameters.Add(new StringParameter("Range", "Auto", new[]
            {
                "Auto",
                "R1",
                "R2",
                "R3",
                "R4",
                "Manual"
            }));

            _nrReadOut = new StringParameter("Nr.Reads","5", new[]
            {
                "5",
                "6",
                "7",
                "8",
                "9",
                "10",
                "15",
                "20",
                "25",
                "30",
                "35",
                "40",
                "45",
                "50",
                "Manual"
            });

            _deviceParameters.Add(_nrReadOut);
            _nrReadOut.AddValueChangedListener(NrReadOutChanged);


            // ReadData reads the selected entry's Axis parameter to choose between one combined
            // reading and three per-axis readings.
            _probeParameter = new FieldProbeSpecsValueParameter(null, CreateSensorsList()) { IsReadonly = true };
            _probeParameter.AddValueChangedListener(SelectedProbeChanged);
            _probeParameter.ParameterValueChanged += parameter => { };
            _deviceParameters.Add(_probeParameter);
            _BatteryVoltage = new StringParameter("Battery Voltage", string.Empty) { IsReadonly = true };
            _deviceParameters.Add(_BatteryVoltage);
        }

        void checkifoverload(string s)
        {
            // Index 13 of a D2 reply is the status character; an 'O' aborts the whole read.
            if(s[13].Equals('O'))
            {
                throw new IOException("HI-4413 Readout: Probe overload.");
            }
        }


        public override SensorsList GetSensorsList()
        {
            return CreateSensorsList();
        }

        private void NrReadOutChanged(IDeviceParameter parameter)
        {
            // A non-numeric choice, such as "Manual", leaves ReadoutCount unchanged.
            ushort count;
            if (ushort.TryParse(_nrReadOut.ToString(), out count))
                ReadoutCount = count;
        }

        private SensorsList CreateSensorsList()
        {
            // A new list is built on every call, so GetSensorsList returns objects separate from
            // those held by _probeParameter.
            return new SensorsList(new System.Collections.Generic.List<FieldProbeSpecification>()
			{
				new HI4450(),
				new FP2080(),
				new FP4080(),
				new FP5080(),
                new HI4433LFH()
			});
        }


        protected override void ConfigureConnection(DeviceConnection conn)
        {
            // 9600 baud, 7 data bits and carriage return (13) as the termination character; the
            // other values pass to the connection as given.
            conn.SetComPortBaudrate(9600);
            conn.SetComPortDataBits(7);
            conn.SetComPortParity(1);
            conn.SetComPortStopBits(10);
            conn.SetComPortFlowControl(0);
            conn.SetComPortTermChar(13);
            conn.SetComPortEndOut(2);
            conn.SetComPortEndIn(2);
        }

        public override void PreInit()
        {
            // This first TC reply is not checked; only the second must start with ":T00".
            QueryCommand("TC");
            // Any failure here, including a short reply or a failed check, becomes one generic
            // no-response IOException, and the original exception is dropped.
            try
            {
                string test_p=QueryCommand("TC").Substring(0,4);
                if(!test_p.Equals(":T00")) throw new IOException("Probe response failure.");
                // R1 puts the probe on the lowest range, so autorange and Range are reset to match
                // it.
                QueryCommand("U1");
                QueryCommand("R1");
                autorange = true;
                Range = 1;
                string ss = this.QueryCommand("B");
                // Four characters from index 3 of the B reply are shown with a " V" suffix.
                _BatteryVoltage.ValueAsString = ss.Substring(3, 4) + " V";
            }
            catch
            {
                throw new IOException("HI-4413 Readout: Probe doesn't respond.");
            }
        }


        /// <summary>
        /// The frequency is not sent to the probe; this call has no effect.
        /// </summary>
        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
        }

        public override void SetNrReads(IDeviceParameter NrReads)
        {
            ushort count;
            if (ushort.TryParse(NrReads.ValueAsString, out count))
                ReadoutCount = count;
        }

        public override void SetRange(IDeviceParameter param)
        {
            string val = param.ValueAsString;
            // Auto only sets the flag; the next ReadData does the range search.
            if (val.Equals("Auto"))
            {
                autorange = true;
            }
            else
            {
                // The value is sent as is, and its second character gives the step: "R3" becomes
                // "03", which gives Range 3.
                QueryCommand(val);
                val = "0" + val.Substring(1, 1);
                Range = int.Parse(val);
                autorange = false;
            }
            
        }

        public override string CheckStatus()
        {
            string result = null;
            string s = "";
            try
            {
                // Returns null when the status is fine, warning text on 'W' at index 14, and
                // throws on 'F'; communication errors are wrapped with the original as the inner
                // exception.
                s = QueryCommand("D2");
            }
            catch(Exception e)
            {
                throw new IOException("Unable to communicate with probe!", e);
            }
            char com = s[14];
            if (com.Equals('W')) result = "Probe battery - Warning level";
            if (com.Equals('F')) throw new IOException("Probe battery - Fail level");
            return result;
        }

      public override FieldProbeOutput ReadData()
      {
         bool combinedaxis = _probeParameter.Magnitude.Value.DeviceParameters.Get("Axis").ValueAsString.Equals(FieldProbeSpecification.AXISTYPE.Combined.ToString());
         string data = "";
         if (autorange) 
                {
             QueryCommand("AEEE");
             bool loop = true;
             while (loop)
             {
                 loop = false;
               data = QueryCommand("D2");
                     int value = int.Parse(data.Substring(10, 3));
               char command = data[13];
                     // A value above 250 or an overload flag moves one range up with RN, waits 500
                     // ms and reads again; already at range 4, the read fails.
                     if(value > 250 | command.Equals('O'))
                     {
                         if (Range < 4)
                         {
                             Range = Range + 1;
                             QueryCommand("RN");
                             Thread.Sleep(500);
                       loop = true;
                         }
                         else
                         {
                             throw new IOException("Probe overload.");
                         }
                     }
                     // A value below 80 moves one range down with an explicit command: a value of
                     // 50 on Range 3 sends "R2", and the loop repeats until the value lies in
                     // 80..250 or Range reaches 1.
                     if(value < 80 && Range > 1)
                     {
                         Range = Range - 1;
                         QueryCommand("R" + Range);
                         Thread.Sleep(500);
                   loop = true;
                     }
                 }
                }

         // New zero-filled arrays are made on each call, so the += below acts as plain assignment.
         double[] x = new double[ReadoutCount];
         double[] y = new double[ReadoutCount];
         double[] z = new double[ReadoutCount];
         double[] combined = new double[ReadoutCount];

         for (int i = 0; i < ReadoutCount; i++)
         {
            if (combinedaxis) 
            {
               data = QueryCommand("D2");
               combined[i] += StringToDouble(data.Substring(2, 5));
               checkifoverload(data);
            }
            else 
            {
               // The reading after AEDD goes to x, after ADED to y and after ADDE to z, so each
               // sample takes six queries.
               QueryCommand("AEDD");
               data = QueryCommand("D2");
               checkifoverload(data);
               x[i] += StringToDouble(data.Substring(2, 5));
               
               QueryCommand("ADED");
               data = QueryCommand("D2");
               checkifoverload(data);
               y[i] += StringToDouble(data.Substring(2, 5));

               QueryCommand("ADDE");
               data = QueryCommand("D2");
               checkifoverload(data);
               z[i] += StringToDouble(data.Substring(2, 5)); 
            }
            
         }

            FieldStrengthUnit unit;
            // A magnetic probe reports A/m; any other field type reports V/m.
            if (Probe.FieldType == FieldStrengthMagnitude.FType.Magnetic) unit = FieldStrengthUnit.Aperm;
            else unit = FieldStrengthUnit.Vperm;
            // Range 3, for example, gives the third label, "100 V/m" for the electric
            // specifications.
            string range = Probe.DeviceParameters.Get<StringParameter>("Range").PredefinedValues[Range - 1];
            if (combinedaxis)
         {
            // In combined mode x, y and z are reported as zero and only the combined value carries
            // the averaged reading.
            double outx = Tools.WeightedAverage(combined, 10);
            FieldStrengthMagnitude outz = new FieldStrengthMagnitude(Convert.ToDecimal(0), unit);
            FieldStrengthMagnitude outcombined = new FieldStrengthMagnitude(Convert.ToDecimal(outx), unit);
            return new FieldProbeOutput(outz, outz, outz, outcombined, range);
         }
         double outX = Tools.WeightedAverage(x, 10);
         double outY = Tools.WeightedAverage(y, 10);
         double outZ = Tools.WeightedAverage(z, 10);

         return Probe.CalculateProbeFieldOutput(outX, outY, outZ, unit, Probe.FieldType, range);
      }

        public override AngleMagnitude GetAxisAngle(FieldAxis axis)
        {
            // Every axis reports an angle of 0.
            return new AngleMagnitude(0);
        }

        public override void Test()
        {
            // Runs one full cycle; on any exception the remaining steps, including Disconnect, are
            // skipped and the exception is written to the console.
            try
            {
                Connect();

                PreInit();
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
