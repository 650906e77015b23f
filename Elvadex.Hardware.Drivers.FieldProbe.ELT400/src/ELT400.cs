/*
 * Drives a field probe meter over a serial VISA connection. The constructor publishes a read-only
 * frequency range, a read-only sensor choice and a readout-count choice as device parameters, and
 * ConfigureConnection sets up the port. PreInit1 checks that the meter answers and picks the
 * sensor from its reply. ReadData averages repeated single readings into the total field, taking
 * its readout count from _readoutCount, which the count parameter's listener updates. Axis
 * components and angles are reported as zero, and SetFrequency sends nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;

namespace Elvadex.Hardware.Drivers.FieldProbe.ELT400
{
    /// <summary>
    /// Narda ELT-400 exposure level tester with its B-field sensors (serial, 115200 baud).
    /// </summary>
    public class ELT400 : FieldProbeDriver
    {
        /// <summary>
        /// Number of single readings ReadData averages. Its start value also seeds the count
        /// parameter's default, and the listener at the end of the constructor keeps it in step
        /// with later choices.
        /// </summary>
        private ushort _readoutCount = 5;
        private readonly FrequencyRange _frequencyRange;
        private readonly StringParameter _nrReadOut;
        private readonly FieldProbeSpecsValueParameter _probeParameter;

        public ELT400()
        {
            ProbeSensorType = ProbeSensorType.ExternalSenzor;
            manufacturer = "NARDA";
            models = new StringParameter(new[] { "ELT-400" });
            version = NOT_TESTED_VERSION;
            _interface = new EnumParameter<Interfaces>(Interfaces.ASRL, new[] { Interfaces.ASRL.ToString() });
            _address = new StringParameter("8", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9" });

            _frequencyRange = new FrequencyRange(null, null, "1Hz", "400kHz") { IsReadonly = true };
            _deviceParameters.Add(_frequencyRange);

            // Starts on the first listed sensor; PreInit1 may switch it to the sensor the meter
            // reports.
            _probeParameter = new FieldProbeSpecsValueParameter(new Sensor_100cm2().ToString(), CreateSensorsList()) { IsReadonly = true };
            _probeParameter.AddValueChangedListener(SelectedProbeChanged);
            _deviceParameters.Add(_probeParameter);

            _nrReadOut = new StringParameter(NRREADS, _readoutCount.ToString(), new[] { "5", "6", "7", "8", "9", "10", "15", "20", "25", "30", "35", "40", "45", "50" });
            // For example, picking "20" makes the next ReadData take 20 readings.
            _nrReadOut.AddValueChangedListener(parameter => _readoutCount = Convert.ToUInt16(parameter.ValueAsString));
            _deviceParameters.Add(_nrReadOut);
        }

        public override SensorsList GetSensorsList()
        {
            return CreateSensorsList();
        }

        private SensorsList CreateSensorsList()
        {
            // Each call builds a new list holding both sensors, so no list is shared between
            // callers.
            return new SensorsList(new List<FieldProbeSpecification> { new Sensor_100cm2(), new Sensor_3cm2() });
        }

        protected override void ConfigureConnection(DeviceConnection conn)
        {
            conn.SetComPortBaudrate(115200);
            conn.SetComPortDataBits(8);
            conn.SetComPortParity(Visa32.VI_ASRL_PAR_NONE);
            conn.SetComPortStopBits(Visa32.VI_ASRL_STOP_ONE);
            conn.SetComPortFlowControl(Visa32.VI_ASRL_FLOW_XON_XOFF);
            conn.TerminationCharacterEnabled = true;
            // Replies end at a line feed (character 10), which ends each read.
            conn.TerminationCharacter = 10;
            conn.SetComPortTimeout(2000);
        }

        /// <summary>
        /// Checks that the meter answers, then selects the connected sensor by the end of its name.
        /// </summary>
        protected override void PreInit1()
        {
            try
            {
                // Only the arrival of the identification reply matters; its text is dropped. An
                // IOException here means no answer, so the connection is closed before the error
                // is rethrown with a clearer message. Other exceptions pass through unchanged.
                QueryCommand(Commands.GetIdentification);
            }
            catch (System.IO.IOException)
            {
                Disconnect();
                throw new System.IO.IOException("Probe doesn't respond on the given port.");
            }

            string sensor = QueryCommand(Commands.GetSensorType).Trim();
            foreach (string name in CreateSensorsList().GetNames())
            {
                // The length check matters: an empty reply would end every name, and the first
                // sensor would always be picked. The first matching name wins; with no match, the
                // selection stays as it was.
                if (sensor.Length > 0 && name.EndsWith(sensor))
                {
                    _probeParameter.ValueAsString = name;
                    break;
                }
            }
        }

        /// <summary>
        /// No command is sent, so the call leaves the meter unchanged.
        /// </summary>
        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
        }

        /// <summary>
        /// Averages _readoutCount single readings ("value [unit]"; tesla, the meter's default unit,
        /// when none is given) into the total; the axis slots are zero.
        /// </summary>
        public override FieldProbeOutput ReadData()
        {
            var readouts = new double[_readoutCount];
            string unit = "T";
            for (var i = 0; i < _readoutCount; i++)
            {
                // A reply such as "1.25 uT" splits into a value and a unit. A bare number keeps
                // the unit of an earlier reading, or T if none has given one.
                string[] split = QueryCommand(Commands.GetSingleMeasurement).Trim().Split(' ');
                readouts[i] = StringToDouble(split[0]);
                if (split.Length > 1)
                    unit = split[split.Length - 1];
            }

            // The total is built from text so that the unit travels with it. When readings carry
            // different units, the unit used is the last one seen.
            var total = new FieldStrengthMagnitude(Tools.WeightedAverage(readouts, 10).ToString(CultureInfo.InvariantCulture) + " " + unit);
            // The zero axis slots take the total's unit, so all four values match.
            var zero = new FieldStrengthMagnitude(0m, total.Unit);
            return new FieldProbeOutput(zero, zero, zero, total, null);
        }

        public override AngleMagnitude GetAxisAngle(FieldAxis axis)
        {
            return new AngleMagnitude(0);
        }
    }
}
