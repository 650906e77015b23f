/*
 * Drives a field probe unit over a serial link. The constructor declares the user-facing
 * parameters and the sensor catalogue, ConfigureConnection sets the serial framing, PreInit1
 * checks that the unit answers, and ReadData polls field values and averages them. Every query is
 * built by prefixing a command from Commands with the device address parameter. The Nr.Reads
 * listener writes _readoutCount, and each ReadData call sizes its arrays and loop from it.
 */
using Elvadex.Hardware.Drivers.FieldProbe.RadiCentre;

namespace Elvadex.Hardware.Drivers.FieldProbe.RadiCentre
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Elvadex.Common.Data;
    using Elvadex.Hardware.Drivers.Parameter;
    using Elvadex.Hardware.Drivers.Parameter.Base;
    using Elvadex.Hardware.Visa;

    public class RadiCentre : FieldProbeDriver
    {
        private readonly StringParameter _nrReadOut;
        private readonly StringParameter device;
        private FieldStrengthParameter _fieldStrengthParameter;
        private readonly StringParameter _mode;
        private readonly StringParameter _range;
        private readonly IntegerParameter _lowcutofffreq;
        private SensorsList ELT_Sensors;
        private readonly FieldProbeSpecsValueParameter _probeParameter;
        private List<FieldProbeSpecification> SensList;

        /// <summary>
        /// Number of D5 queries per ReadData call and the length of each sample array; it starts at
        /// 5 to match the initial Nr.Reads choice.
        /// </summary>
        private ushort _readoutCount = 5;


        public RadiCentre()
        {
            ProbeSensorType = ProbeSensorType.ExternalSenzor;
            manufacturer = "DARE";
            models = new StringParameter(new[] { "CTR1004B", "CTR1009B" });
            version = 0.2f;
            _interface = CreateInterfaceParameter(false, true, true);
            // The interface address offers 1 to 9 with 8 preselected; the separate device address
            // below offers 1 to 7 and is prepended to every query.
            _address = new StringParameter("8", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9" });

            device = new StringParameter("Deviceaddress", "2", new[] { "1", "2", "3", "4", "5", "6", "7" });
            _specialParameters.Add(device);

            // These are fixed unit ranges, shown read-only to the user.
            _deviceParameters.Add(new FrequencyRange(null, null, "9kHz", "40GHz") {IsReadonly = true});
            _deviceParameters.Add(new FieldStrengthRange("FieldStrengthRange", null, "320 uT", "80 mT") {IsReadonly = true});
            _deviceParameters.Add(new PowerRange("PowerLevel", null, "-20dBm", "0dBm") {IsReadonly = true});

            _nrReadOut = new StringParameter("Nr.Reads", _readoutCount.ToString(), new[] { "5", "6", "7", "8", "9", "10", "15", "20", "25", "30", "35", "40", "45", "50", "UnsetValue" });
            // The listener keeps _readoutCount in step whenever a new read count is picked.
            _nrReadOut.AddValueChangedListener(this.NrReadOutChanged);
            _deviceParameters.Add(_nrReadOut);

            // Holds a read-only catalogue from its own CreateSensorsList call; the empty handler
            // subscribes without reacting to changes.
            _probeParameter = new FieldProbeSpecsValueParameter(null, CreateSensorsList()) {IsReadonly = true};
            _probeParameter.ParameterValueChanged += (parameter) => { };
            _deviceParameters.Add(_probeParameter);
        }

        public override void SetNrReads(IDeviceParameter nrReads)
        {
            // Only logs the value; the count that ReadData uses changes through the Nr.Reads
            // listener instead.
            Console.WriteLine("SetNrReads set to: " + nrReads.ValueAsString);
        }

        public override SensorsList GetSensorsList()
        {
            return CreateSensorsList();
        }
        /// <summary>
        /// Builds fresh instances of all seven sensor specifications on each call, so two
        /// GetSensorsList calls never share objects.
        /// </summary>
        private SensorsList CreateSensorsList()
        {
            return new SensorsList(new List<FieldProbeSpecification>
            {
                new RSS2010H(),
                new RSS2010I(),
                new RSS2010S(),

                new RSS2026H(),
                new RSS2026S(),

                new RSS2040S(),
                new RSS2040H()

            });
        }

        protected override void PreInit1()
        {
            try
            {
                // An IOException from the identification query closes the connection and is
                // replaced by a port-level message; the original exception is not kept.
                this.QueryCommand(device + Commands.GetIdentification);
            }
            catch (IOException)
            {
                this.Disconnect();
                throw new IOException("Probe doesn't respond on the given port.");
            }
            // Sends the same text as Commands.GetSensorSupplyVoltage, and the reply is discarded.
            this.QueryCommand(device + "B?");
        }

        protected override void ConfigureConnection(DeviceConnection conn)
        {
            // Sets 19200 baud, 8 data bits, no parity, one stop bit and no flow control; with 0x0A
            // as termination character, each read ends at a line feed.
            conn.SetComPortBaudrate(19200);
            conn.SetComPortDataBits(8);
            conn.SetComPortParity(Visa32.VI_ASRL_PAR_NONE);
            conn.SetComPortStopBits(Visa32.VI_ASRL_STOP_ONE);
            conn.SetComPortFlowControl(Visa32.VI_ASRL_FLOW_NONE);
            conn.TerminationCharacterEnabled = true;
            conn.TerminationCharacter = 0x0A;
            conn.SetComPortTimeout(2000);
        }

        private void NrReadOutChanged(IDeviceParameter parameter)
        {
            // Converts the parameter's text to a read count; a non-numeric choice, such as
            // "UnsetValue", leaves it unchanged.
            ushort count;
            if (ushort.TryParse(_nrReadOut.ToString(), out count))
                _readoutCount = count;
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            Console.WriteLine("Frequency set to: " + magnitude.ValueAsString);
        }

        public override FieldProbeOutput ReadData()
        {
            // Four parallel arrays collect one sample per query for each reply field, and all
            // results are reported in V/m.
            double[] Ets = new double[_readoutCount];
            double[] Hts = new double[_readoutCount];
            double[] Etl = new double[_readoutCount];
            double[] Htl = new double[_readoutCount];
            FieldStrengthUnit unit = FieldStrengthUnit.Vperm;


            for (int i = 0; i < _readoutCount; i++)
            {
                string value = this.QueryCommand(device + Commands.GetFieldMeasurementLongNot);
                // Each reply must be at least 24 characters long. Fields are 4 characters wide at
                // offsets 2, 8, 14 and 20, six apart; for example, offset 8 covers characters 8 to
                // 11. A shorter reply makes Substring throw.
                Ets[i] = StringToDouble(value.Substring(2, 4));
                Hts[i] = StringToDouble(value.Substring(8, 4));
                Etl[i] = StringToDouble(value.Substring(14, 4));
                Htl[i] = StringToDouble(value.Substring(20, 4));
            }

            // Each column is reduced with Tools.WeightedAverage and, in reply order, becomes Ex,
            // Ey, Ez and the total.
            var Ext = Tools.WeightedAverage(Ets, 10);
            var Exy = Tools.WeightedAverage(Hts, 10);
            var Exz = Tools.WeightedAverage(Etl, 10);
            var Tot = Tools.WeightedAverage(Htl, 10);

            FieldStrengthMagnitude Ex = new FieldStrengthMagnitude(Convert.ToDecimal(Ext), unit);
            FieldStrengthMagnitude Ey = new FieldStrengthMagnitude(Convert.ToDecimal(Exy), unit);
            FieldStrengthMagnitude Ez = new FieldStrengthMagnitude(Convert.ToDecimal(Exz), unit);
            FieldStrengthMagnitude T = new FieldStrengthMagnitude(Convert.ToDecimal(Tot), unit);

            return new FieldProbeOutput(Ex, Ey, Ez, T, null);
        }

        public override AngleMagnitude GetAxisAngle(FieldAxis axis)
        {
            // Reports an angle of 0 for every axis.
            return new AngleMagnitude(0);

        }
        }
    }
