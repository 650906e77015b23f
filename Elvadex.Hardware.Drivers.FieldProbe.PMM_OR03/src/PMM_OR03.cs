/*
 * Drives a battery-powered three-axis electric field probe over a serial or GPIB link, using text
 * commands that start with "#00" and end with '*'. ConfigureConnection sets up the link, and
 * PreInit1 then wakes the probe and asks for its sensor name. That name picks a specification from
 * the sensor list, whose frequency and field-strength limits are copied into the read-only range
 * parameters. Changes to the post filter, frequency correction and read-count parameters reach the
 * probe or the timing fields through value-changed listeners. ReadData then polls each axis
 * several times, waiting between samples for a time set by the filter.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;

using Elvadex.Common;
using Elvadex.Common.Data;

using Elvadex.Hardware;
using Elvadex.Hardware.Visa;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    public class PMM_OR03 : FieldProbeDriver
    {
        /// <summary>
        /// Starts with fixed defaults and is overwritten in PreInit1 with the limits of the
        /// detected sensor.
        /// </summary>
        private FrequencyRange _frequencyRange;
        private FieldStrengthRange _fieldStrengthRange;
        private readonly StringParameter _nrReadOut;
        private readonly FieldProbeSpecsValueParameter _probeParameter;
        private readonly StringParameter batVoltage;
        private readonly StringParameter _useFreqCorr;
        private readonly StringParameter _postFilter;
        /// <summary>
        /// Set from the "Freq. Correction:" parameter and decides whether SetFrequency sends
        /// anything to the probe.
        /// </summary>
        private bool answerFreqCorr;
        /// <summary>
        /// Battery voltage, in volts, at or below which CheckStatus reports a low battery.
        /// </summary>
        private const double MIN_BATVOLTAGE = 6.2;
        private bool firstRead;
        /// <summary>
        /// ReadoutCount is the number of samples ReadData averages per axis; it starts at 5 and is
        /// replaced only when the "Nr.Reads" value parses as a number. Acquistime is the settle
        /// time in milliseconds before each sample and is set by the post filter.
        /// </summary>
        private ushort
            ReadoutCount = 5,
            Acquistime = 100;

        //----------------------[ CONSTRUCTION ]---------------------- 
        public PMM_OR03()
        {
            this.ProbeSensorType = ProbeSensorType.ExternalSenzor;

            manufacturer = "PMM";
            models = new StringParameter(new string[] { "OR-03" });
            _interface = new EnumParameter<Comunication.Interfaces>(Comunication.Interfaces.GPIB, Comunication.Interfaces.GPIB.ToString());

            _address = new StringParameter("8", new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9" });

            version = 1.4f;

            _frequencyRange = new FrequencyRange(null, null, "2Hz", "40GHz") { IsReadonly = true };
            _fieldStrengthRange = new FieldStrengthRange(null, null, "1.8 V/m", "800 V/m") { IsReadonly = true };

            _deviceParameters.Add(_frequencyRange);
            _deviceParameters.Add(_fieldStrengthRange);

            // Only the listed values are accepted, and postFilterChanged depends on each of them
            // ending in "0Hz" to derive the command digit.
            _postFilter = new StringParameter("Post Filter:", "80Hz", new[] { "10Hz", "20Hz", "40Hz", "80Hz" }) { CanHaveCustomValue = false };
            _postFilter.AddValueChangedListener(postFilterChanged);
            _specialParameters.Add(_postFilter);

            _useFreqCorr = new StringParameter("Freq. Correction:", "NO", new[] { "YES", "NO" }) { CanHaveCustomValue = false };
            _useFreqCorr.AddValueChangedListener(useFreqCorrChanged);
            _specialParameters.Add(_useFreqCorr);

            // Read-only because PreInit1 selects the entry from the name the probe reports.
            _probeParameter = new FieldProbeSpecsValueParameter(null, CreateSensorsList()) { IsReadonly = true };
            {
                _probeParameter.ParameterValueChanged += (parameter) => { return; };
            }

            _deviceParameters.Add(_probeParameter);

            // Choosing "Auto" does not parse as a number in NrReadOutChanged, so the previous
            // ReadoutCount stays in effect.
            _nrReadOut = new StringParameter("Nr.Reads", "3", new[] { "1", "3", "5", "10", "15", "20", "30", "50", "100", "200", "500", SpecialValuesEnum.Auto.ToString() });

            _deviceParameters.Add(_nrReadOut);
            _nrReadOut.AddValueChangedListener(NrReadOutChanged);
        }

        public override SensorsList GetSensorsList()
        {
            return CreateSensorsList();
        }

        /// <summary>
        /// Builds a new list on each call, so setting a value on one result does not affect
        /// another.
        /// </summary>
        private SensorsList CreateSensorsList()
        {
            var list = new SensorsList(new List<FieldProbeSpecification>() { new EP105(),
                                                                             new EP300(),
                                                                             new EP330(),
                                                                             new EP301(),
                                                                             new EP333(),
                                                                             new EP183(),
                                                                             new EP408(),
                                                                             new EP44M(),
                                                                             new EP33M(),
                                                                             new EP33A(),
                                                                             new EP33B(),
                                                                             new EP33C(),
                                                                             new EP201(),
                                                                             new EP645(),
                                                                             new EP745(),
                                                                             new HP032(),
                                                                             new HP102(),
                                                                             new HP050(),
                                                                             new HP051(),});
            return list;
        }

        private void useFreqCorrChanged(IDeviceParameter parameter)
        {
            // Any value containing "YES" turns correction on; every other value turns it off.
            answerFreqCorr = parameter.ValueAsString.ToString().Contains("YES") == true ? true : false;
        }
        private void NrReadOutChanged(IDeviceParameter parameter)
        {
            ushort count;
            // A failed parse, for example "Auto", leaves ReadoutCount unchanged.
            if (ushort.TryParse(_nrReadOut.ToString(), out count))
                this.ReadoutCount = count;
        }
        private void postFilterChanged(IDeviceParameter parameter)
        {
            try
            {
                string filter = parameter.ToString();

                // Drops the last three characters, so "80Hz" becomes "8" and "10Hz" becomes "1".
                // The single digit is both the command argument and the switch key below.
                filter = filter.Remove(filter.Length - 3);

                string command = "#00w" + filter + "*";

                // The command is written before the digit is checked, so an unmatched value has
                // already been sent when the default case throws.
                this.Write(command);

                switch (filter)
                {
                    // Lower filter frequencies get longer settle times: 10 Hz waits 1200 ms and 80
                    // Hz waits 150 ms per sample.
                    case "1": Acquistime = 1200; break;
                    case "2": Acquistime = 550; break;
                    case "4": Acquistime = 300; break;
                    case "8": Acquistime = 150; break;

                    default:
                        throw new IOException("Invalid post filter. \n-->Please check probe setting.<--");
                }

            }
            catch (Exception ex)
            {
                // The IOException from the default case is caught here too, so callers always
                // receive this outer message with the original as its inner exception.
                throw new IOException("Unable to set post filter. \n-->Please check input and probe connection.<--", ex);
            }
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            // With correction off the frequency is ignored. With it on, 900 MHz is sent as "#00k "
            // plus 900 in dot-decimal form plus '*'.
            if (answerFreqCorr)
            {
                var command = "#00k " + magnitude.GetValue(FrequencyUnit.MHz).ToDotValueString() + "*";
                Write(command);
            }
        }

        public override AngleMagnitude GetAxisAngle(FieldAxis axis)
        {
            // The three sensing axes are reported 120 degrees apart; any other axis value falls
            // back to 0 degrees.
            switch (axis)
            {
                case FieldAxis.X:
                    return new AngleMagnitude(0, AngleUnit.Degree);
                case FieldAxis.Y:
                    return new AngleMagnitude(120, AngleUnit.Degree);
                case FieldAxis.Z:
                    return new AngleMagnitude(240, AngleUnit.Degree);
                default:
                    return new AngleMagnitude(0, AngleUnit.Degree);
            }
        }

        public override void Init()
        {
        }
        protected override void PreInit1()
        {
            // A first name query whose reply is read and discarded, so a stale or partial answer
            // is not taken as the sensor name.
            this.Write("#00?N*");
            _connection.ReadString(true);

            try
            {
                this.QueryCommand("#00?N*");
            }
            catch (IOException)
            {
                // When the second query fails, the connection is dropped before the error is
                // reported, so the caller does not keep a half-open link.
                Disconnect();
                throw new IOException("Probe doesn't respond on the given port.");
            }

            //Wake-Up
            Thread.Sleep(3000);

            try
            {
                string sensorName;
                // A single retry covers a probe that is still waking after the pause; a second
                // failure goes to the outer catch.
                try
                {
                    sensorName = this.QueryCommand("#00?N*");
                }
                catch
                {
                    sensorName = this.QueryCommand("#00?N*");
                }

                // Removes the first and last characters of the reply, leaving only the sensor
                // name.
                sensorName = sensorName.Substring(1, sensorName.Length - 2);

                var list = CreateSensorsList().GetNames();

                foreach (var name in list)
                {
                    // Entries are matched by suffix, so the first list name ending with the
                    // reported name wins. If nothing matches, the probe parameter and ranges keep
                    // their previous values and no error is raised.
                    if (name.EndsWith(sensorName))
                    {
                        _probeParameter.ValueAsString = name;

                        FrequencyRange tempFreqRange = _probeParameter.Magnitude.Value.FrequencyRange;

                        _frequencyRange.Min = tempFreqRange.Min;
                        _frequencyRange.Max = tempFreqRange.Max;

                        FieldStrengthRange tempFieldRange = _probeParameter.Magnitude.Value.FieldStrengthRange;

                        _fieldStrengthRange.Min = tempFieldRange.Min;
                        _fieldStrengthRange.Max = tempFieldRange.Max;
                        break;
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                throw new IOException("Unable to get sensor name.", ex);
            }
        }

        //----------------------[ GETSTATUS ]---------------------- 
        public override string CheckStatus()
        {
            try
            {
                // Clears the flag that makes ReadData take and discard one extra sample.
                firstRead = false;
                string answer, message = null;
                answer = this.QueryCommand("#00?E*");

                if (answer.Contains("BAT="))
                {
                    // While charging, no voltage is parsed and only the charging message is
                    // returned.
                    if (answer.Contains("Charging"))
                    {
                        message = "PROBE BATTERY CHARGING!";
                    }
                    else
                    {
                        // The last two characters are removed and "#BAT=" is stripped, which
                        // leaves just the number. For example, a reading of 6.0 is at or below 6.2
                        // and gives the low-battery warning.
                        answer = answer.Remove(answer.Length - 2);        //get rid of "V*"
                        answer = answer.Replace("#BAT=", "");

                        if (StringToDouble(answer) <= MIN_BATVOLTAGE)
                        {
                            message = "WARNING PROBE BATTERY LOW!";
                            if (batVoltage != null)
                                batVoltage.ValueAsString = "BATTERY LOW!";
                        }
                    }
                }

                // Null means the battery reply raised nothing to report.
                return message;
            }
            catch (Exception ex)
            {
                throw new IOException("Unable to communicate with probe!", ex);
            }
        }
        //----------------------------[ READ FulFreqSummation ]-------------------------------
        public override FieldProbeOutput ReadData()
        {
            try
            {
                // The arrays start at zero and each index is written once, so the += acts as a
                // plain store.
                double[] xTemp = new double[ReadoutCount], yTemp = new double[ReadoutCount], zTemp = new double[ReadoutCount];

                string[] Data = new string[3];
                double x, y, z;

                for (int i = 0; i < ReadoutCount; i++)
                {
                    if (firstRead)
                    {
                        // When the flag is set, one extra sample is taken and thrown away before
                        // the first kept one; CheckStatus clears the flag.
                        Thread.Sleep(Acquistime + 20);
                        Data = getProbedata();
                        firstRead = false;
                    }
                    // Each sample waits Acquistime plus 20 ms. With the 80 Hz filter and 3 reads,
                    // that is 170 ms three times, plus the time for the queries.
                    Thread.Sleep(Acquistime + 20);
                    Data = getProbedata();
                    xTemp[i] += StringToDouble(Data[0]);
                    yTemp[i] += StringToDouble(Data[1]);
                    zTemp[i] += StringToDouble(Data[2]);
                }

                // The samples for each axis are combined by Tools.WeightedAverage with a second
                // argument of 10.
                x = Tools.WeightedAverage(xTemp, 10);
                y = Tools.WeightedAverage(yTemp, 10);
                z = Tools.WeightedAverage(zTemp, 10);

                return Probe.CalculateProbeFieldOutput(x, y, z, FieldStrengthUnit.Vperm, Probe.FieldType);
            }
            catch (Exception ex)
            {
                // Reconnects before rethrowing so the next call starts on a fresh link; an error
                // raised by Connect replaces this wrapped one.
                Connect(true);
                throw new Exception("Error occured during probe data reading/processing -> please check connection!", ex);
            }
        }

        /// <summary>
        /// Returns the X, Y and Z replies in that order, trimmed to the text that StringToDouble
        /// parses.
        /// </summary>
        private string[] getProbedata()
        {
            string[] result = new string[3];
            result[0] = this.QueryCommand("#00?X");
            result[1] = this.QueryCommand("#00?Y");
            result[2] = this.QueryCommand("#00?Z");
            for (int i = 0; i < 3; i++)
            {
                // Removes one trailing character and then two leading characters from each reply.
                result[i] = result[i].Remove(result[i].Length - 1);
                result[i] = result[i].Remove(0, 2);
            }
            return result;
        }

        protected override void ConfigureConnection(DeviceConnection conn)
        {
            conn.SetComPortBaudrate(9600);
            conn.SetComPortDataBits(8);
            conn.SetComPortParity(Visa32.VI_ASRL_PAR_NONE);
            conn.SetComPortStopBits(Visa32.VI_ASRL_STOP_ONE);
            conn.SetComPortFlowControl(Visa32.VI_ASRL_FLOW_NONE);

            // '*' ends every probe reply, so reads complete on that byte rather than on a timeout.
            conn.SetComPortTermChar((byte)'*');
            conn.TerminationCharacterEnabledAndAdded = true;
            conn.TerminationCharacter = (byte)'*';

            conn.SetComPortEndOut(Visa32.VI_ASRL_END_NONE);
            // Input ends on the termination character, while output appends nothing at the serial
            // level.
            conn.SetComPortEndIn(Visa32.VI_ASRL_END_TERMCHAR);

            conn.ClearBuffer();

            // A short timeout for one throwaway name query, so an unanswered or stale probe does
            // not stall setup. The timeout is then raised to 2000 ms for normal traffic.
            conn.SetComPortTimeout(100);

            Write("#00?N*");
            _connection.ReadString(true);
            conn.SetComPortTimeout(2000);
        }
        public override void Test()
        {
            try
            {
                // Runs connect, PreInit1, Init and one read in the order a host would use them.
                // Any exception is only printed, and Disconnect is then skipped.
                Connect();
                PreInit1();
                this.Init();
                {
                    Console.WriteLine("Read: " + ReadData()?.ToString());
                }
                this.Disconnect();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }
}
