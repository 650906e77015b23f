/*
 * Drives a probe positioner controller over a device connection. It moves the probe horizontally,
 * reads its position and stops it. The constructor sets up the model, address choices, distance
 * ranges in centimetres and the special parameters: device address, distance offset and speed.
 * When the connection is configured, an FCU model is sent an "LD <address> DV" start command. A
 * horizontal move sends the target plus the offset, then polls the position until it matches or
 * stops changing. _isMoving is shared by MoveHorizontal, Stop0 and IsMoving0.
 */
using System.Threading;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;

namespace Elvadex.Hardware.Drivers.ProbePositioner.Maturo
{
    [DeviceDriver]
    public class Maturo : ProbePositionerDriver
    {
        #region DEVICEPARAMETERS

        #endregion

        #region SPECIALPARAMETERS

        private const string DISTOFFSET = "DistanceOffset";
        /// <summary>
        /// Set true for the duration of the MoveHorizontal polling loop and cleared at its end or
        /// by Stop0; IsMoving0 reports only this flag, not a device query.
        /// </summary>
        private bool _isMoving;

        public Maturo()
        {
            // These centimetre bounds seed the device parameter and both axis ranges until
            // ReadDeviceParameters replaces the axis values with what the device reports.
            const int distanceRangeMin = 100;
            const int distanceRangeMax = 250;

            version = 1.0f;
            manufacturer = "Maturo GmbH";

            models = new StringParameter(
                new[]
                {
                    "FCU" //Z250 PPC FCU #1
                });

            _interface = CreateInterfaceParameter(true, false, false);

            _address = new StringParameter(
                "172.16.4.194:200", new[]
                {
                    "172.16.4.194:200", //FCU #1
                    "172.16.1.194:200" //FCU #2
                }
            );

            _deviceParameters = new DeviceParameters(typeof(ProbePositionerDriver));
            _deviceParameters.Add(new DistanceRange("DistanceRange", null,
                    new DistanceMagnitude(distanceRangeMin, DistanceUnit.cm),
                    new DistanceMagnitude(distanceRangeMax, DistanceUnit.cm)));
            _horizontalRange = new DistanceRange(HORIZONTAL_RANGE, null, new DistanceMagnitude(distanceRangeMin, DistanceUnit.cm), new DistanceMagnitude(distanceRangeMax, DistanceUnit.cm));
            _verticalRange = new DistanceRange(VERTICAL_RANGE, null, new DistanceMagnitude(distanceRangeMin, DistanceUnit.cm), new DistanceMagnitude(distanceRangeMax, DistanceUnit.cm));

            // The selected value is inserted into the start command sent by
            // SwitchToDeviceOperation.
            _specialParameters.Add(new IntegerParameter("Deviceaddress", 2, new[] {0, 4, 8, 12}));
            // Added to every move target before it is sent, so with the default 100cm a target of
            // 50cm is commanded as 150.
            _specialParameters.Add(new DistanceParameter(DISTOFFSET, "100cm", "0cm", "400cm"));
            _specialParameters.Add(new IntegerParameter("Speed", 1, new[] {1, 2, 3, 4, 5, 6, 7, 8}));
        }

        #endregion

        #region ABSTRACT METHODS

        protected override void ConfigureConnection(DeviceConnection conn)
        {
            conn.TerminationCharacterEnabledAndAdded = true; //maybe it is not necessary
            conn.TerminationCharacter = 0x00; //maybe it is not necessary//set to 0x0d -> doesnt read any responses

            // Runs after the termination settings above, so the start command is written with them
            // in effect.
            SwitchToDeviceOperation();
        }

        protected override DeviceInfo QueryIDN()
        {
            _connection.Write("*IDN?", true);
            return DeviceDetector.ParseIDNString(_connection.ReadString(true));
        }

        protected override void PreInit1()
        {
            _connection.Close();
        }

        public override void Init()
        {
        }

        private void SwitchToDeviceOperation()
        {
            if (Models.ValueAsString == "FCU")
            {
                var devAdr = GetSpecialParameterValueString("Deviceaddress");

                //start communication
                WriteSafe("LD " + devAdr + " DV");

                //pause after startup, on the other interface waiting makes no difference and should be omitted to increase test speed

                // ReSharper disable once PossibleInvalidOperationException
                if (Interface.Magnitude.Value == Interfaces.RS232)
                {
                    // The delay is applied only on RS232; other interfaces continue at once.
                    Thread.Sleep(500);
                }
            }
        }

        public override void ReadDeviceParameters()
        {
            try
            {
                // All three queries finish before any range is written. A failing query therefore
                // leaves the ranges untouched, but a failing conversion can leave earlier
                // assignments in place. LL is the minimum for both axes, UL is the horizontal
                // maximum and UV is the vertical maximum.
                var upperVertical = QueryCommand("UV").Trim();
                var upperLimit = QueryCommand("UL").Trim();
                var lowerLimit = QueryCommand("LL").Trim();

                HorizontalRange.Min.Value = StringToDecimal(lowerLimit);
                HorizontalRange.Min.Unit = DistanceUnit.cm;
                HorizontalRange.Max.Value = StringToDecimal(upperLimit);
                HorizontalRange.Max.Unit = DistanceUnit.cm;

                VerticalRange.Min.Value = StringToDecimal(lowerLimit);
                VerticalRange.Min.Unit = DistanceUnit.cm;
                VerticalRange.Max.Value = StringToDecimal(upperVertical);
                VerticalRange.Max.Unit = DistanceUnit.cm;
            }
            catch
            {
                System.Console.Error.WriteLine("Unable to read probe positioner parameters.");
            }
        }

        /// <summary>
        /// Sends whatever value the passed parameter holds, as "LD &lt;value&gt; SP".
        /// </summary>
        public virtual void SetSpeed(IDeviceParameter parameter)
        {
            WriteSafe("LD " + parameter.ValueAsString + " SP");
        }

        protected override void MoveHorizontal(DistanceMagnitude targetDistance)
        {
            // int.MinValue acts as a sentinel, so the stall check cannot match on the first passes
            // unless the device really reports that value.
            const int maxError = int.MinValue;
            var offset = GetSpecialParameter<DistanceParameter>(DISTOFFSET).Magnitude.GetValue(DistanceUnit.cm);
            // The offset and the target are both taken in centimetres before they are added.
            var currentWithOffset = targetDistance.GetValue(DistanceUnit.cm) + offset;

            WriteSafe("LD " + (currentWithOffset).ToDotValueString() + " NP GO");
            _isMoving = true;

            decimal? oldposition = maxError;
            decimal? position = maxError;
            do
            {
                Thread.Sleep(800);

                var posDistance = ReadHorizontalDistance0();
                FireHorizontalDistanceChanged(posDistance);
                var currentMotPosition = posDistance.GetValue(DistanceUnit.cm);

                // After each read, position holds the previous reading and oldposition the one
                // before it. Readings of 120, 130, 130, 130 therefore trigger this branch on the
                // last 130: the move is resent once, followed by a 1.5 s wait, and polling ends
                // without reaching the target.
                if (position == oldposition && currentMotPosition == position)
                {
                    //Wave #2
                    WriteSafe($"LD {currentWithOffset.ToDotValueString()} NP GO");
                    Thread.Sleep(1500);
                    break;
                }

                oldposition = position;
                position = currentMotPosition;
            } while (position != currentWithOffset);


            _isMoving = false;
        }

        protected override DistanceMagnitude ReadHorizontalDistance0()
        {
            // An exact "E - V\n" reply is queried once more, and the second reply is used whatever
            // it contains.
            var result = QueryCommand("RP");
            if (result.Equals("E - V\n"))
            {
                result = QueryCommand("RP"); //Maturo support for error state 'passing by'
            }

            // The trimmed reply is given a "cm" suffix so it parses as a centimetre distance that
            // includes the offset.
            return new DistanceMagnitude(result.Trim() + "cm");
        }

        protected override int GetOrientation0()
        {
            // Orientation is fixed at 0 for this device.
            return 0;
        }

        protected override void Stop0()
        {
            // Sends ST and clears the flag.
            WriteSafe("ST");
            _isMoving = false;
        }

        protected override bool IsMoving0()
        {
            return _isMoving;
        }

        #endregion
    }
}
