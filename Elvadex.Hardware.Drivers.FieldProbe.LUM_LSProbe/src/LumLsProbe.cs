/*
 * Drives an integrated electric-field probe over a TCP/IP text connection, writing commands and
 * reading one newline-terminated reply per query. The constructor builds the driver's parameters:
 * a mode and a read count with change listeners, and a read-only frequency range and probe
 * specification. PreInit1 connects, resets and applies the mode, which cycles the laser and reads
 * back the frequency limits. On its first run it also picks the specification whose name ends with
 * the model field of the identification reply. Changing the mode reruns that whole sequence, and
 * ReadData averages RedoutCount readings into the probe output.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;
using static System.String;
using StringValue = Elvadex.Common.Data.StringValue;

namespace Elvadex.Hardware.Drivers.FieldProbe.LUM_LSProbe
{
    public class LumLsProbe : FieldProbeDriver
    {
        /// <summary>
        /// Number of readings ReadData averages. It starts at 5 to match the default of _nrReadOut
        /// and is replaced whenever that parameter changes, so the offered choices keep it between
        /// 5 and 50.
        /// </summary>
        private ushort RedoutCount = 5;
        /// <summary>
        /// Starts at 30 MHz to 6 GHz and is overwritten by SetNewMode with the minimum and maximum
        /// the device reports.
        /// </summary>
        private Parameter.FrequencyRange _frequencyRange;

        /// <summary>
        /// Holds the selected specification name. PreInit1 sets it only on its first run.
        /// </summary>
        private readonly FieldProbeSpecsValueParameter _probeParameter;
        /// <summary>
        /// Sent verbatim after ":SYST:MOD". Any change reruns PreInit1, which reconnects and resets
        /// the device.
        /// </summary>
        private readonly StringParameter _mode;

        private readonly StringParameter _nrReadOut;
        private ushort i = 1;
        

        public LumLsProbe()
        {
            ProbeSensorType = ProbeSensorType.Integrated;
            manufacturer = "LUMILOOP";
            models = new StringParameter(new[] { "LSProbe 1.2", "LSProbe 1.2 E", "LSProbe 1.2 F", "LSProbe 1.2 G", "LSProbe 2.0" });
            _interface = new EnumParameter<Comunication.Interfaces>(Comunication.Interfaces.TCPIP, Comunication.Interfaces.TCPIP.ToString());
            _address = new StringParameter("localhost:10000", new[] { "localhost:10000", "localhost" });
            version = 1.3f;


            _mode = new StringParameter("Mode", "0", new[] { "0", "2", "3" });
            // The listener makes a mode change a full reinitialisation, not just a single command.
            _mode.AddValueChangedListener(ModeChanged);
            _specialParameters.Add(_mode);

            _nrReadOut = new StringParameter("Nr.Reads", "5", new[] { "5", "6", "7", "8", "9", "10", "15", "20", "25", "30", "35", "40", "45", "50" });
            _nrReadOut.AddValueChangedListener(NrReadOutChanged);
            _deviceParameters.Add(_nrReadOut);

            _frequencyRange =
                new Parameter.FrequencyRange(null, null, "30MHz", "6GHz") {IsReadonly = true};
            _deviceParameters.Add(_frequencyRange);

            // Offers the same specification names that GetSensorsList and PreInit1 use, taken from
            // a fresh list.
            _probeParameter = new FieldProbeSpecsValueParameter(null, CreateSensorsList())
                {IsReadonly = true};
            _probeParameter.ParameterValueChanged += (parameter) =>
            {
                return;
            };
            _deviceParameters.Add(_probeParameter);
        }

        public override SensorsList GetSensorsList()
        {
            return CreateSensorsList();
        }

        protected override void ConfigureConnection(DeviceConnection conn)
        {
            // Replies end with byte 10, the ASCII line feed, so each ReadString call returns
            // exactly one reply.
            conn.TerminationCharacterEnabledAndAdded = true;
            conn.TerminationCharacter = 10;
        }

        private void NrReadOutChanged(IDeviceParameter parameter)
        {
            // Parses the parameter's text form, so a choice of "15" makes ReadData average 15
            // readings.
            RedoutCount = System.Convert.ToUInt16(_nrReadOut.ToString());

        }
        private void ModeChanged(IDeviceParameter parameter)
        {
            PreInit1();
        }
        /// <summary>
        /// The order matters. The laser is switched off and given a second before the mode changes,
        /// then re-enabled and polled until ready, and only then are the frequency limits queried.
        /// </summary>
        private void SetNewMode()
        {
            Write(":SYST:LAS:EN 0");
            Thread.Sleep(1000);
            Write(":SYST:LAS:EN?");
            // The reply is read so it does not stay queued ahead of the replies to later queries.
            var l=_connection.ReadString();
            // Uses the parameter's string form, as NrReadOutChanged does for the read count.
            Write(":SYST:MOD " + _mode);
            Thread.Sleep(1000);
            EnableLaser();
            //Freq range
            Write(":SYSTem:FREQ:MIN?");
            string o=_connection.ReadString();
            // Keeps only the digits before the first dot and reads them as whole hertz, so
            // "30000000.000" becomes 30 MHz. A reply with no dot makes IndexOf return -1, and
            // Substring then throws.
            int iDot = o.IndexOf(".", StringComparison.Ordinal);
            FrequencyMagnitude min = new FrequencyMagnitude(Convert.ToDecimal(o.Substring(0, iDot)),
                FrequencyUnit.Hz);
            // Converts the value to MHz and then relabels the unit, so the string copied below is
            // in MHz.
            min.Value = min.GetValue(FrequencyUnit.MHz);
            min.Unit = FrequencyUnit.MHz;
            Write(":SYSTem:FREQ:MAX?");
            string p = _connection.ReadString();
            iDot = p.IndexOf(".", StringComparison.Ordinal);
            FrequencyMagnitude max = new FrequencyMagnitude(Convert.ToDecimal(p.Substring(0, iDot)),
                FrequencyUnit.Hz);
            max.Value = max.GetValue(FrequencyUnit.MHz);
            max.Unit = FrequencyUnit.MHz;

            // Copies the device limits through the string setters into the read-only range shown
            // to the user.
            _frequencyRange.Min.ValueAsString = min.ValueAsString;
            _frequencyRange.Max.ValueAsString = max.ValueAsString;

        }

        private ushort nrTryStartLaser = 0;
        private void EnableLaser()
        {
            //Enable laser
            Write(":SYST:LAS:EN 1");
            //Check if the probe is ready
            bool isReady = false;
            string state_error = "";
            // Polls once a second. A reply whose first character is '1' means ready, and an empty
            // reply counts as not ready.
            while (isReady == false)
            {
                Write(":SYST:LAS:RDY?");
                state_error = _connection.ReadString();
                if (state_error.Length > 0 && state_error[0] == '1')
                {
                    isReady = true;
                    nrTryStartLaser = 0;
                }
                else
                {
                    Thread.Sleep(1000);
                    nrTryStartLaser++;
                    // The counter is reset once the laser reports ready or the attempt gives up, so
                    // each call throws on its tenth failed check, after about ten seconds.
                    if (nrTryStartLaser > 9)
                    {
                        nrTryStartLaser = 0;
                        throw new Exception("Probe could not started properly!");
                    }
                }
            }
            
        }
        /// <summary>
        /// Builds new specification instances on every call. The order sets which name is tested
        /// first when PreInit1 matches the model.
        /// </summary>
        private SensorsList CreateSensorsList()
        {
            List<FieldProbeSpecification> list = new List<FieldProbeSpecification>()
            {
                new LSProbe(),
                new LSProbe_1_2_E(),
                new LSProbe_1_2_F(),
                new LSProbe_1_2_G(),
                new LSProbe_2()
            };

            SensorsList lst = new SensorsList(list);

            return lst;
        }
        /// <summary>
        /// Ensures model detection runs only once, so later mode changes keep the specification
        /// already chosen.
        /// </summary>
        private bool PreInitDone = false;

        /// <summary>
        /// Connects, enables service requests and resets the device. It then applies the mode,
        /// which waits for the laser, and finally asks for identification.
        /// </summary>
        protected override void PreInit1()
        {
            Connect();
            EnableSRQ();
            Write("*RST");
            Thread.Sleep(1000);
            SetNewMode();
            Write("*IDN?");
            Thread.Sleep(1000);
            // Splits the identification reply on commas and uses the second field. With no comma,
            // idnParts[1] throws.
            string[] idnParts = this._connection.ReadString().TrimEnd().Split(',');
            if (!PreInitDone)
            {
                foreach (var name in CreateSensorsList().GetNames())
                {
                    // Matching is by suffix. A second field such as "1.2 G" selects "LSProbe 1.2
                    // G", and if no name matches, the specification stays unchanged.
                    if (name.EndsWith(idnParts[1]))
                    {
                        _probeParameter.ValueAsString = name;
                        break;
                    }
                }
            }

            PreInitDone = true;

        }
        private void LoadFreqRange()
        {

        }
        /// <summary>
        /// Only switches the laser on and waits for ready, so it depends on PreInit1 having
        /// connected first.
        /// </summary>
        public override void Init()
        {
            EnableLaser();
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            Write(":SYST:FREQ "+ magnitude.GetValue(FrequencyUnit.Hz).ToDotValueString());
        }

        /// <summary>
        /// Each query returns comma-separated values. The first three are summed per axis, and the
        /// sums are divided by RedoutCount. With five x readings of 1, 2, 3, 4 and 5, e_x comes out
        /// as 3. A reply with fewer than four fields throws.
        /// </summary>
        public override FieldProbeOutput ReadData()
        {
            double e_x=0, e_y=0,e_z=0,P=0;
            for (var i = 0; i < RedoutCount; i++)
            {
                Write(":MEAS:E:ALL?");
                string[] Ei = _connection.ReadString().TrimEnd().Split(',');
                e_x += StringToDouble(Ei[0]);
                e_y += StringToDouble(Ei[1]);
                e_z += StringToDouble(Ei[2]);
                P += StringToDouble(Ei[3]);
            }
            e_x /= RedoutCount;
            e_y /= RedoutCount;
            e_z /= RedoutCount;
            P /= RedoutCount;

            // Only the three averaged axis components, in V/m, go into the probe output, together
            // with the probe's field type.
            return Probe.CalculateProbeFieldOutput(e_x, e_y, e_z, FieldStrengthUnit.Vperm,
               Probe.FieldType);
        }

        public override AngleMagnitude GetAxisAngle(FieldAxis axis)
        {
            // Returns a zero angle for every axis.
            return new AngleMagnitude(decimal.Zero);
        }
    }
    [Serializable]
    [DataContract]
    public class LSProbe : FieldProbeSpecification
    {
        public LSProbe()
        {
            Manufacturer = "LUMILOOP";
            Model = "LSProbe 1.2";
            Version = "1.0";
            SenzorType = SENZORTYPE.Internal;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            FrequencyRange =
                new Parameter.FrequencyRange(null, null, "30MHz","6GHz") {IsReadonly = true, IsVisible = true};
            FieldStrengthRange =
                new FieldStrengthRange(null, null, "0.5 V/m","800 V/m")
                    {IsReadonly = true, IsVisible = true};
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(
                new StringParameter("Axis", Enum.GetName(typeof(AXISTYPE), AXISTYPE.ThreeAxis))
                    {IsReadonly = true, IsVisible = true});
        }
    }
    /// <summary>
    /// Same as LSProbe except for the frequency range, which runs from 10 kHz to 8.2 GHz.
    /// </summary>
    public class LSProbe_1_2_E : FieldProbeSpecification
    {
        public LSProbe_1_2_E()
        {
            Manufacturer = "LUMILOOP";
            Model = "LSProbe 1.2 E";
            Version = "1.0";
            SenzorType = SENZORTYPE.Internal;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            FrequencyRange = new Parameter.FrequencyRange(null, null, "10kHz","8.2GHz") { IsReadonly = true, IsVisible = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.5 V/m","800 V/m") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", Enum.GetName(typeof(AXISTYPE), AXISTYPE.ThreeAxis)) { IsReadonly = true, IsVisible = true });
        }
    }
    /// <summary>
    /// Matches LSProbe_1_2_E in every range and differs only in model name.
    /// </summary>
    public class LSProbe_1_2_F : FieldProbeSpecification
    {
        public LSProbe_1_2_F()
        {
            Manufacturer = "LUMILOOP";
            Model = "LSProbe 1.2 F";
            Version = "1.0";
            SenzorType = SENZORTYPE.Internal;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            FrequencyRange = new Parameter.FrequencyRange(null, null, "10kHz","8.2GHz") { IsReadonly = true, IsVisible = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.5 V/m", "800 V/m") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", Enum.GetName(typeof(AXISTYPE), AXISTYPE.ThreeAxis)) { IsReadonly = true, IsVisible = true });
        }
    }
    /// <summary>
    /// Shares the 10 kHz to 8.2 GHz range but covers a higher field strength, from 15 V/m to 15
    /// kV/m.
    /// </summary>
    public class LSProbe_1_2_G : FieldProbeSpecification
    {
        public LSProbe_1_2_G()
        {
            Manufacturer = "LUMILOOP";
            Model = "LSProbe 1.2 G";
            Version = "1.0";
            SenzorType = SENZORTYPE.Internal;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            FrequencyRange = new Parameter.FrequencyRange(null, null,"10kHz","8.2GHz") { IsReadonly = true, IsVisible = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "15 V/m", "15 kV/m") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", Enum.GetName(typeof(AXISTYPE), AXISTYPE.ThreeAxis)) { IsReadonly = true, IsVisible = true });
        }
    }
    /// <summary>
    /// Keeps the 0.5 to 800 V/m range but extends the frequency range to 30 MHz through 18 GHz.
    /// </summary>
    public class LSProbe_2 : FieldProbeSpecification
    {
        public LSProbe_2()
        {
            Manufacturer = "LUMILOOP";
            Model = "LSProbe 2.0";
            Version = "1.0";
            SenzorType = SENZORTYPE.Internal;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            FrequencyRange = new Parameter.FrequencyRange(null, null,"30MHz","18GHz") { IsReadonly = true, IsVisible = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "0.5 V/m", "800 V/m") { IsReadonly = true, IsVisible = true };
            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Axis", Enum.GetName(typeof(AXISTYPE), AXISTYPE.ThreeAxis)) { IsReadonly = true, IsVisible = true });
        }
    }
}
