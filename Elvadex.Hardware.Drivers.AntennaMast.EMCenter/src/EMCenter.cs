/*
 * Drives an antenna mast controller with text commands made of a device address, an axis letter
 * and a mnemonic, sent over a serial link at RS232 or USB speeds or over TCP/IP.
 * ConfigureConnection sets the link up, and every command then goes through QueryCommand to the
 * base driver. ReadDeviceParameters replaces the default ranges with the device's own limits.
 * MoveToHeight0 starts continuous up or down motion, polls the height until the target is reached,
 * sends stop, then waits on IsMastMoving0. mastMovementStarted is shared by MoveToHeight0 and
 * IsMastMoving0 to track whether a move is in progress.
 */
using System;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Visa;
using Elvadex.Hardware.Drivers;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System.Threading;

namespace Elvadex.Hardware.Drivers.AntennaMast.EMCenter
{
    [DeviceDriver]
    public class EMCenter : AntennaMastDriver
    {

        /// <summary>
        /// Picks the axis letter in QueryCommand: A for Turntable and B for Tower, but only for
        /// Speed and Stop; every other command always uses B.
        /// </summary>
        protected enum MovingDeviceType
        { 
            Turntable = 0,
            Tower = 1
        }
        
        /// <summary>
        /// Each value maps to one mnemonic in QueryCommand; names ending in a question mark there
        /// are queries, the rest are actions.
        /// </summary>
        protected enum QueryCommands
        {
            LowerLimitHorizontalPolarity,
            UpperLimitHorizontalPolarity,
            LowerLimitVerticalPolarity,
            UpperLimitVerticalPolarity,
            Polarization,
            Speed,
            DirectionUp,
            DirectionDown,
            Stop,
            PolarizationHorizontal,
            PolarizationVertical,
            CurrentPosition
        }

        /// <summary>
        /// Value of the "Deviceaddress" special parameter, placed at the front of every command
        /// string; it is separate from _address.
        /// </summary>
        private readonly StringParameter device;
        public const string CONNECTIONTYPE_RS232 = "RS232";
        public const string CONNECTIONTYPE_USB = "USB";
        /// <summary>
        /// Set by MoveToHeight0 when it starts motion and cleared by IsMastMoving0 once two height
        /// readings match.
        /// </summary>
        private bool mastMovementStarted;
        /// <summary>
        /// Tolerance in cm around the target height; this class never assigns it, so it stays 0.
        /// </summary>
        private int stoplimit;
        /// <summary>
        /// Filled from the "Connection Type" special parameter at the start of ConfigureConnection.
        /// </summary>
        private string connectionType;

        public EMCenter()
            : base()
        {
            // Default 100 to 400 cm is used for both the horizontal and the vertical range until
            // ReadDeviceParameters reads the real limits.
            int hor_min = 100;
            int hor_max = 400;

            manufacturer = "ETS LINDGREN";
            models = new StringParameter(new[] { "EMCENTER" });
            _interface = CreateInterfaceParameter(true, false, true);
            _address = new StringParameter("7", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "192.168.0.1" });
            version = 1.0f;

            _deviceParameters = new Drivers.Parameter.Base.DeviceParameters(typeof(AntennaMastDriver));
            _deviceParameters.Add(new DistanceRange("DistanceRange", null, new DistanceMagnitude(hor_min, DistanceUnit.cm), new DistanceMagnitude(hor_max, DistanceUnit.cm)));
            _horizontalRange = new DistanceRange(HORIZONTAL_RANGE, null, new DistanceMagnitude(hor_min, DistanceUnit.cm), new DistanceMagnitude(hor_max, DistanceUnit.cm));
            _verticalRange = new DistanceRange(VERTICAL_RANGE, null, new DistanceMagnitude(hor_min, DistanceUnit.cm), new DistanceMagnitude(hor_max, DistanceUnit.cm));
            // Speed choices 1 to 8; SetSpeed sends the chosen value as text after S.
            _deviceParameters.Add(new IntegerParameter("Speed", 4, 1, 2, 3, 4, 5, 6, 7, 8));

            // Default "2", with choices 1 to 7; this address goes into the command text, unlike
            // the interface address.
            device = new StringParameter("Deviceaddress", "2", new[] { "1", "2", "3", "4", "5", "6", "7" });
            this._specialParameters.Add(device);
            this._specialParameters.Add(new StringParameter("Connection Type", CONNECTIONTYPE_RS232, new[] { CONNECTIONTYPE_RS232, CONNECTIONTYPE_USB }));
            this.IsPolarizationSupported = true;
        }

        /// <summary>
        /// For "ETS Lindgren EMCenter version 7.3.0", removing the phrase and trimming only the end
        /// gives Version " 7.3.0", with the leading space kept.
        /// </summary>
        public static DeviceInfo ParseIDNString(string idn)
        {
            // Response message: ETS Lindgren EMCenter version 7.3.0
            if (idn.StartsWith("ETS Lindgren"))
                return new DeviceInfo
                {
                    IDNResponse = idn,
                    Manufacturer = "ETS LINDGREN",
                    Model = "EMCENTER",
                    SerialNo = "",
                    Version = idn.Replace("ETS Lindgren EMCenter version", "").TrimEnd()
                };
            // Any reply that does not start with the prefix yields null.
            return null;
        }

        protected override void ConfigureConnection(DeviceConnection conn)
        {
            // Read before the base call so the baud rate below uses the current selection.
            connectionType = this.SpecialParameters.Find(x => x.Name.Equals("Connection Type")).ValueAsString;
            base.ConfigureConnection(conn);
            // Serial settings apply only to an ASRL interface: RS232 gets 57600 baud, USB gets
            // 115200, and both get 8 data bits, no parity, one stop bit and no flow control.
            if (this.Interface.Magnitude.Value == Interfaces.ASRL)
            {
                if (connectionType == CONNECTIONTYPE_RS232 || connectionType == CONNECTIONTYPE_USB)
                {
                    if (connectionType == CONNECTIONTYPE_RS232)
                        conn.SetComPortBaudrate(57600);
                    else
                        conn.SetComPortBaudrate(115200);
                    conn.SetComPortDataBits(8);
                    conn.SetComPortParity(Visa32.VI_ASRL_PAR_NONE);
                    conn.SetComPortStopBits(Visa32.VI_ASRL_STOP_ONE);
                    conn.SetComPortFlowControl(Visa32.VI_ASRL_FLOW_NONE);
                }
            }
            // Over TCP/IP the serial type has no effect, so the parameter is locked against edits.
            if (this.Interface.Magnitude.Value == Interfaces.TCPIP)
            {
                this.SpecialParameters.Find(x => x.Name.Equals("Connection Type")).IsReadonly = true;
            }
            // Replies end in a line feed (10), so reads stop there.
            conn.TerminationCharacterEnabled = true;
            conn.TerminationCharacter = 10;
        }

        protected override DeviceInfo QueryIDN()
        {
            // The identification query is written directly with its own newline, bypassing
            // QueryCommand and its address prefix.
            _connection.Write("*IDN?\n", true);
            return EMCenter.ParseIDNString(_connection.ReadString(true));
        }

        /// <summary>
        /// value is used only by Speed. For example, device address "2", Speed on Tower with value
        /// "5" gives "2BS5", and CurrentPosition gives "2BCP?".
        /// </summary>
        protected string QueryCommand(QueryCommands cmd, MovingDeviceType movingDevType, string value)
        {
            string queryCommand = null;
            string devType = null;
            switch (cmd)
            {
                case QueryCommands.LowerLimitHorizontalPolarity:
                    devType = "B";
                    queryCommand = "LH?";
                    break;
                case QueryCommands.UpperLimitHorizontalPolarity:
                    devType = "B";
                    queryCommand = "UH?";
                    break;
                case QueryCommands.LowerLimitVerticalPolarity:
                    devType = "B";
                    queryCommand = "LV?";
                    break;
                case QueryCommands.UpperLimitVerticalPolarity:
                    devType = "B";
                    queryCommand = "UV?";
                    break;
                case QueryCommands.Polarization:
                    devType = "B";
                    queryCommand = "P?";
                    break;
                case QueryCommands.CurrentPosition:
                    devType = "B";
                    queryCommand = "CP?";
                    break;
                case QueryCommands.DirectionUp:
                    devType = "B";
                    queryCommand = "UP";
                    break;
                case QueryCommands.DirectionDown:
                    devType = "B";
                    queryCommand = "DN";
                    break;
                case QueryCommands.PolarizationHorizontal:
                    devType = "B";
                    queryCommand = "PH";
                    break;
                case QueryCommands.PolarizationVertical:
                    devType = "B";
                    queryCommand = "PV";
                    break;
                case QueryCommands.Speed:
                    if (movingDevType == MovingDeviceType.Turntable)
                    {
                        devType = "A";
                        queryCommand = "S" + value;
                    }
                    else
                    {
                        devType = "B";
                        queryCommand = "S" + value;
                    }
                    break;
                case QueryCommands.Stop:
                    if (movingDevType == MovingDeviceType.Turntable)
                    {
                        devType = "A";
                        queryCommand = "ST";
                        break;
                    }
                    else
                    {
                        devType = "B";
                        queryCommand = "ST";
                        break;
                    }
            }
            // The base call's reply is returned even for action commands, whose callers ignore it.
            return base.QueryCommand((device.ValueAsString) + devType + queryCommand);
        }

        public override void Init()
        {
        }

        /// <summary>
        /// Horizontal and vertical ranges both come from the tower axis limits, in cm. If a query
        /// throws, nothing is assigned; if a conversion throws, the ranges set before it keep their
        /// new values. Either way the error is only written to standard error.
        /// </summary>
        public override void ReadDeviceParameters()
        {
            try
            {
                string ulhpol = QueryCommand(QueryCommands.UpperLimitHorizontalPolarity, MovingDeviceType.Tower, null);
                string llhpol = QueryCommand(QueryCommands.LowerLimitHorizontalPolarity, MovingDeviceType.Tower, null);
                string ulvpol = QueryCommand(QueryCommands.UpperLimitVerticalPolarity, MovingDeviceType.Tower, null);
                string llvpol = QueryCommand(QueryCommands.LowerLimitVerticalPolarity, MovingDeviceType.Tower, null);

                HorizontalRange.Min.Value = StringToDecimal(llhpol);
                HorizontalRange.Min.Unit = DistanceUnit.cm;
                HorizontalRange.Max.Value = StringToDecimal(ulhpol);
                HorizontalRange.Max.Unit = DistanceUnit.cm;

                VerticalRange.Min.Value = StringToDecimal(llvpol);
                VerticalRange.Min.Unit = DistanceUnit.cm;
                VerticalRange.Max.Value = StringToDecimal(ulvpol);
                VerticalRange.Max.Unit = DistanceUnit.cm;
            }
            catch
            {
                Console.Error.WriteLine("Unable to read mast parameters.");
            }
        }

        public override void SetSpeed(IDeviceParameter parameter)
        {
            // Speed is always sent to the tower axis, never the turntable.
            QueryCommand(QueryCommands.Speed, MovingDeviceType.Tower, parameter.ValueAsString);
        }

        public override void SetPolarization(Polarization parameter)
        {
            // For any value other than Horizontal or Vertical no command is sent, and the loop
            // below waits until the device reports a reply other than "1" or "0".
            if (parameter == Polarization.Horizontal)
            {
                QueryCommand(QueryCommands.PolarizationHorizontal, MovingDeviceType.Tower, null);                
            }
            else if (parameter == Polarization.Vertical)
            {
                QueryCommand(QueryCommands.PolarizationVertical, MovingDeviceType.Tower, null);                
            }
            // Polls once a second and returns only once the reported polarization matches the
            // request.
            do
            {
                Thread.Sleep(1000);
            }
            while (GetPolarization() != parameter);
        }

        public override Polarization GetPolarization()
        {
            string str = QueryCommand(QueryCommands.Polarization, MovingDeviceType.Tower, null).Trim();
            // The device reports "1" for horizontal and "0" for vertical; any other reply maps to
            // NA.
            if (str == "1")
                return Polarization.Horizontal;
            else if (str == "0")
                return Polarization.Vertical;
            else
                return Polarization.NA;
        }     

        /// <summary>
        /// Example: target 250 cm and current height 180 cm gives UP. Because 70 exceeds stoplimit,
        /// UP is sent, and polling stops once the height minus 250 plus stoplimit is at least 0,
        /// that is, at 250 cm or more. Stop is then sent and the method waits for the mast to
        /// settle.
        /// </summary>
        protected override void MoveToHeight0(DistanceMagnitude th)
        {
            int th1 = Convert.ToInt32(th.GetValueInUnit("cm"));
            DistanceMagnitude initMastHeight = ReadMastHeight0();
            this.FireHeightChanged(initMastHeight);

            int mastHeight1 = Convert.ToInt32(initMastHeight.GetValueInUnit("cm"));
            string param = "";
            // Equal heights fall to DN, but the stoplimit check below then sends nothing.
            if (th1 > mastHeight1) //Height is increasing
            {
                param = "UP";
            }
            else //Height is decreasing
            {
                param = "DN";
            }
            // A difference within stoplimit sends no command and returns at once.
            if (Math.Abs(th1 - mastHeight1) > stoplimit)
            {
                // Set before motion starts so IsMastMoving0 compares readings instead of returning
                // false right away.
                mastMovementStarted = true;
                if (param == "UP")
                {
                    QueryCommand(QueryCommands.DirectionUp, MovingDeviceType.Tower, null);
                }
                else
                {
                    QueryCommand(QueryCommands.DirectionDown, MovingDeviceType.Tower, null);
                }

                bool reachedPos = false;
                do
                {
                    initMastHeight = ReadMastHeight0();
                    // Each poll reports the height to listeners, so they follow the move as it
                    // happens.
                    this.FireHeightChanged(initMastHeight);

                    int mastHeight1ab = Convert.ToInt32(initMastHeight.GetValueInUnit("cm"));
                    if (param == "UP")
                    {
                        if (mastHeight1ab - th1 + stoplimit >= 0)
                            reachedPos = true;
                    }
                    else
                    {
                        if (mastHeight1ab - th1 - stoplimit <= 0)
                            reachedPos = true;
                    }
                    // The loop also ends once IsMastMoving0 has cleared the flag after two equal
                    // readings.
                    if (!mastMovementStarted)
                        reachedPos = true;
                }
                while (!reachedPos);
                QueryCommand(QueryCommands.Stop, MovingDeviceType.Tower, null);
                // IsMastMoving0 takes about 200 ms per call plus this sleep, so each check spans
                // roughly 400 ms until the two readings agree.
                do
                {
                    Thread.Sleep(200);
                }
                while (IsMastMoving0());
            }
        }
        /// <summary>
        /// Always stops the tower axis and leaves mastMovementStarted unchanged.
        /// </summary>
        protected override void Stop0()
        {
            QueryCommand(QueryCommands.Stop, MovingDeviceType.Tower, null);
        }

        protected override bool IsMastMoving0()
        {
            // Without a started move it returns false without querying the device.
            if (mastMovementStarted)
            {
                // Motion is inferred from two readings 200 ms apart; equal values count as stopped
                // and clear the flag.
                decimal? pos0 = this.ReadMastHeight0().ValueInDefaultUnit;
                Thread.Sleep(200);
                decimal? pos1 = this.ReadMastHeight0().ValueInDefaultUnit;
                if (pos0 != pos1) //Mast is moving
                {
                    return true;
                }
                else //Mast has stopped
                {
                    mastMovementStarted = false;
                    return false;
                }
            }
            return false;
        }

        protected override DistanceMagnitude ReadMastHeight0()
        {
            // A reply such as "235 CM" becomes "235", then "235cm", which DistanceMagnitude
            // parses; the empty TrimEnd array trims trailing whitespace.
            return new DistanceMagnitude(QueryCommand(QueryCommands.CurrentPosition, MovingDeviceType.Tower, null).Replace(" CM", "").TrimEnd(new char[] { }).Trim() + DistanceUnit.cm.ToString());
        }
    }
}
