/*
 * Drives a three-axis field probe over a serial line. ConfigureConnection sets the port settings,
 * and PreInit1 then reads the *IDN? identity into the read-only parameters that the constructor
 * registered. PreInit1 also switches off auto-zero, averaging and the max message, turns fast mode
 * on, stores the battery reading and enables all axes. ReadData takes _readoutCount MEAS? samples,
 * where the count comes from the Nr.Reads listener. It then asks the probe for its display unit
 * and reduces each axis to a weighted average plus a combined magnitude. SetFrequency and
 * FieldStrengthChanged only log, and GetAxisAngle returns a zero angle.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

using Elvadex.Common.Data;

using Elvadex.Hardware.Visa;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Comunication;

using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers.Parameter;


namespace Elvadex.Hardware.Drivers.FieldProbe.WG_EMR_20_30_200_300
{
    public class WG_EMR_20_30_200_300 : FieldProbeDriver
    {

        /// <summary>
        /// Sets both the number of MEAS? queries in ReadData and the length of its per-axis arrays.
        /// It starts at 5 and changes only when Nr.Reads parses as a number.
        /// </summary>
        private ushort _readoutCount;

        private readonly FrequencyRange _frequencyRange;
        private readonly StringParameter _nrReadOut;
        private readonly FieldProbeSpecsValueParameter _probeParameter;

        private readonly StringParameter _batteryState;
        private readonly StringParameter _deviceName;
        private readonly StringParameter _deviceMfg;
        private readonly StringParameter _deviceSerialNumber;
        private readonly StringParameter _deviceFirmware;

        public WG_EMR_20_30_200_300() : base()
        {
            _readoutCount = 5;
            ProbeSensorType = ProbeSensorType.ExternalSenzor;
            manufacturer = "Wandel & Goltermann";
            models = new StringParameter(new string[] { "EMR 20", "EMR 30", "EMR 200", "EMR 300" });
            version = 0.9f;

            // Only the ASRL interface is offered; the address is chosen from "1" to "9" and
            // defaults to "8".
            _interface = new EnumParameter<Interfaces>(Comunication.Interfaces.ASRL, new string[] { Comunication.Interfaces.ASRL.ToString() });
            _address = new StringParameter("8", new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9" });

            // -----------------------------------

            FieldProbeSpecsValueParameter sensorsParameter = new FieldProbeSpecsValueParameter(null, CreateSensorsList());
            sensorsParameter.IsReadonly = true;
            sensorsParameter.AddValueChangedListener(SelectedProbeChanged);

            // -----------------------------------

            FieldProbeSpecsValueParameter sensorsValues = new FieldProbeSpecsValueParameter(null, CreateSensorsList());
            sensorsValues.IsReadonly = true;
            _probeParameter = sensorsValues;
            _probeParameter.ParameterValueChanged += new DeviceParameterValueChanged(parameter => { });
            // Add parameter to device parameters
            _deviceParameters.Add(_probeParameter);
            // -----------------------------------

            _frequencyRange = new FrequencyRange(null, null, "10MHz", "50GHz") { IsReadonly = true };
            _deviceParameters.Add(_frequencyRange);

            _deviceParameters.Add(new PowerRange("PowerLevel", null, "-20dBm", "0dBm") { IsReadonly = true });

            // Readout count
            _nrReadOut = new StringParameter("Nr.Reads", _readoutCount.ToString(),
                                             new string[] { "5", "6", "7", "8", "9", "10", "15", "20", "25", "30", "35", "40", "45", "50", SpecialValuesEnum.Auto.ToString() });
            _nrReadOut.AddValueChangedListener(NrReadOutChanged);
            _deviceParameters.Add(_nrReadOut);

            // -----------------------------------

            _deviceName = new StringParameter("Device Name", "") { IsReadonly = true };
            _deviceParameters.Add(_deviceName);

            _deviceMfg = new StringParameter("Device Manufacturer", "") { IsReadonly = true };
            _deviceParameters.Add(_deviceMfg);

            _deviceSerialNumber = new StringParameter("Device Serial Number", "") { IsReadonly = true };
            _deviceParameters.Add(_deviceSerialNumber);

            _deviceFirmware = new StringParameter("Device Firmware", "") { IsReadonly = true };
            _deviceParameters.Add(_deviceFirmware);

            _batteryState = new StringParameter("Battery Capacity", "") { IsReadonly = true };
            _deviceParameters.Add(_batteryState);

            // -----------------------------------

        }

        /// <summary>
        /// Only writes to the console; no command reaches the probe.
        /// </summary>
        public void FieldStrengthChanged(IDeviceParameter fieldstrengthParam)
        {
            Console.WriteLine("Fieldstrength set to: " + fieldstrengthParam.ValueAsString);
        }

        private void NrReadOutChanged(IDeviceParameter parameter)
        {
            // Parses the parameter's text; choosing Auto leaves the previous count in place.
            ushort count;
            // Example: choosing "20" makes the next ReadData send 20 MEAS? queries and average 20
            // values per axis.
            if (ushort.TryParse(_nrReadOut.ToString(), out count))
                _readoutCount = count;
        }

        /// <summary>
        /// Returns a freshly built list of 32 specifications, not a cached one.
        /// </summary>
        public override SensorsList GetSensorsList()
        {
            return CreateSensorsList();
        }

        private SensorsList CreateSensorsList()
        {
            return new SensorsList(new List<FieldProbeSpecification>(new FieldProbeSpecification[]{
                               new Typ_8(),
                               new Typ_8_2(),
                               new Typ_8_3(),
                               new Typ_8C(),
                               new Typ_9(),
                               new Typ_9_1(),
                               new Typ_9_2(),
                               new Typ_9C(),
                               new Typ_10(),
                               new Typ_10_1(),
                               new Typ_10_2(),
                               new Typ_10C(),
                               new Typ_11(),
                               new Typ_11_1(),
                               new Typ_11_2(),
                               new Typ_11_3(),
                               new Typ_11C(),
                               new Typ_12(),
                               new Typ_12_1(),
                               new Typ_12C(),
                               new Typ_13(),
                               new Typ_13C(),
                               new Typ_14(),
                               new Typ_14_1(),
                               new Typ_14C(),
                               new Typ_25(),
                               new Typ_25C(),
                               new Typ_26(),
                               new Typ_26_1(),
                               new Typ_26C(),
                               new Typ_33(),
                               new Typ_33C()
            }));
        }

        /// <summary>
        /// The identity query must succeed first. The four settings writes and the battery query
        /// each end with a 500 ms pause, so the five pauses add 2.5 s to initialization.
        /// </summary>
        protected override void PreInit1()
        {
     
            // Connect to probe:

            string Response;
            // Only an IOException is turned into a disconnect plus a clearer IOException; any
            // other exception from the query propagates with the connection still open.
            try
            {
                Response = QueryCommand("*IDN?");
            }
            catch (IOException)
            {
                Disconnect();
                throw new IOException("Probe doesn't respond on the given port.");
            }
            // Spaces are stripped as well, so a reply field such as "EMR 300" is stored as
            // "EMR300".
            Response = removeSpecChar(Response);

            // Split String <IDN>
            string[] strSplit = Response.Split(',');
            // Set Parameters
            _deviceMfg.ValueAsString = strSplit[0];
            // The reply must contain at least four comma-separated fields; with fewer, indexing
            // throws IndexOutOfRangeException.
            _deviceName.ValueAsString = strSplit[1];
            _deviceSerialNumber.ValueAsString = strSplit[2];
            _deviceFirmware.ValueAsString = strSplit[3];

            // Disable Zero Value Adjustment
            Write(string.Format("CAL:AUTO:ZERO {0}", "OFF"));
            Thread.Sleep(500);
            // Enable FastMode
            Write(string.Format("FAST:MODE {0}", "ON"));
            Thread.Sleep(500);
            // Disable Averaging
            Write(string.Format("CALC:AVER {0}", "OFF"));
            Thread.Sleep(500);
            // Max.Message Off
            Write(string.Format("CALC:MAX {0}", "Off"));
            Thread.Sleep(500);

            // Query Battery Capacity
            string Capacity = QueryCommand("SYST:BAT?");
            _batteryState.ValueAsString = removeSpecChar(Capacity);
            Thread.Sleep(500);

            // Always activate 3 axis
            Write(string.Format("CALC:AXIS {0}", "ALL"));
        }

        /// <summary>
        /// Deletes CR, LF, every space, and the XON (DC1) and XOFF (DC3) characters. This lets
        /// replies be split on commas and matched exactly against the unit names in ReadData.
        /// </summary>
        private string removeSpecChar(string response)
        {
            response = response.Replace("\r", "");
            response = response.Replace("\n", "");
            response = response.Replace(" ", "");
            response = response.Replace("\u0011", "");
            response = response.Replace("\u0013", "");
            return response;
        }

        protected override void ConfigureConnection(DeviceConnection conn)
        {
            // 4800 baud with 8 data bits. Termination character 10 is ASCII line feed, so each
            // reply ends at LF, which removeSpecChar later removes along with any CR.
            conn.SetComPortBaudrate(4800);
            conn.SetComPortDataBits(8);
            conn.SetComPortParity(0);
            conn.SetComPortStopBits(10);
            conn.SetComPortFlowControl(0);
            conn.TerminationCharacterEnabled = true;
            conn.TerminationCharacter = 10;
            conn.SetComPortEndOut(2);
            conn.SetComPortEndIn(2);
            conn.SetComPortTimeout(2000);
        }

        /// <summary>
        /// The frequency is only logged and never sent to the probe, so readings do not depend on
        /// it.
        /// </summary>
        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            Console.WriteLine("Frequency set to: " + magnitude.ValueAsString);
        }

        /// <summary>
        /// Each MEAS? reply must hold at least three comma-separated numbers, read as the x, y and
        /// z components in that order. The unit is queried once, after all samples have been taken.
        /// </summary>
        public override FieldProbeOutput ReadData()
        {
            // Read Values
            double[] xReading = new double[_readoutCount];
            double[] yReading = new double[_readoutCount];
            double[] zReading = new double[_readoutCount];

            for (int i = 0; i < _readoutCount; i++)
            {
                // Send Query Command
                string measOut = QueryCommand("MEAS?");
                measOut = removeSpecChar(measOut);
                // Split String
                string[] strSplit = measOut.Split(',');
                // Set Parameters
                xReading[i] = StringToDouble(strSplit[0]);
                yReading[i] = StringToDouble(strSplit[1]);
                zReading[i] = StringToDouble(strSplit[2]);
            }

            // Check @FW selected field strength
            string strFieldStrength = QueryCommand("CALC:UNIT?");
            // After stripping, the reply must match a case name exactly, e.g. "Power_Dens" gives
            // mW/cm². Any unrecognized reply falls back to V/m, the same as "E_Field".
            strFieldStrength = removeSpecChar(strFieldStrength);

            FieldStrengthUnit fieldUnit;
            switch (strFieldStrength)
            {
                case "E_Field":
                    fieldUnit = FieldStrengthUnit.Vperm;
                    break;
                case "H_Field":
                    fieldUnit = FieldStrengthUnit.Aperm;
                    break;
                case "Power_Dens":
                    fieldUnit = FieldStrengthUnit.mWpercm2;
                    break;
                case "Power_Dens_SI":
                    fieldUnit = FieldStrengthUnit.Wperm2;
                    break;
                case "Percent":
                    fieldUnit = FieldStrengthUnit.perc;
                    break;
                default:
                    fieldUnit = FieldStrengthUnit.Vperm;
                    break;
            }

            // The total is the Euclidean norm of the three averages: x=3, y=4, z=0 gives 5 in the
            // probe's unit. Convert.ToDecimal throws OverflowException if an average is NaN or
            // infinite.
            double xVal = Tools.WeightedAverage(xReading, 10), yVal = Tools.WeightedAverage(yReading, 10), zVal = Tools.WeightedAverage(zReading, 10);
            FieldStrengthMagnitude magnitudeX = new FieldStrengthMagnitude(Convert.ToDecimal(xVal), fieldUnit),
                                   magnitudeY = new FieldStrengthMagnitude(Convert.ToDecimal(yVal), fieldUnit),
                                   magnitudeZ = new FieldStrengthMagnitude(Convert.ToDecimal(zVal), fieldUnit),
                                   magnitude = new FieldStrengthMagnitude(Convert.ToDecimal(Math.Sqrt(xVal * xVal + yVal * yVal + zVal * zVal)), fieldUnit);

            FieldProbeOutput returnValue = new FieldProbeOutput(magnitudeX, magnitudeY, magnitudeZ, magnitude, null);
            return returnValue;
        }

        /// <summary>
        /// Returns a zero angle for every axis, without querying the probe.
        /// </summary>
        public override AngleMagnitude GetAxisAngle(FieldAxis axis)
        {
            return new Common.Data.AngleMagnitude(0);
        }

    }
}
