/*
 * Drives a TCPIP-connected antenna mast that is controlled by text commands to set height and
 * polarization. The constructor fixes the model and interface, declares a 100–400 cm travel range
 * for both polarizations, and adds a speed parameter. ConfigureConnection ends each message with a
 * line feed. Height and polarization changes write a command and then block the calling thread,
 * polling the mast once a second until the reading settles. Each height reading during a move is
 * reported through FireHeightChanged, and a flag tracks motion for IsMastMoving0.
 */
using System;
using System.Threading;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;

namespace Elvadex.Hardware.Drivers.AntennaMast.TA
{
    [DeviceDriver]
    public class TA : AntennaMastDriver
    {
        private const string CURRENTHEIGHT = "CurrentHeight";

        /// <summary>
        /// Set only while MoveToHeight0 polls, and cleared when that loop exits or Stop0 runs; the
        /// mast itself is never asked whether it moves.
        /// </summary>
        private bool _isMoving = false;
        private readonly int offset;

        public TA() : base()
        {
            int minHeight = 100; //cm
            int maxHeight = 400; //cm
            manufacturer = "TA Engineering";
            models = new StringParameter(new string[] { "TA-4A-001" });
            _interface = new EnumParameter<Comunication.Interfaces>(Comunication.Interfaces.TCPIP, new string[] { Comunication.Interfaces.TCPIP.ToString() });
            _address = new StringParameter("192.168.48.230:5025", new string[] { "192.168.48.230:5025" });
            version = 1.00F;
            _deviceParameters = new DeviceParameters(typeof(AntennaMastDriver));
            _deviceParameters.Add(new DistanceParameter(CURRENTHEIGHT, "100cm", null, null, null));
            _deviceParameters.Add(new DistanceRange("DistanceRange", null, new DistanceMagnitude(minHeight, DistanceUnit.cm), new DistanceMagnitude(maxHeight, DistanceUnit.cm)));
            _horizontalRange = new DistanceRange(HORIZONTAL_RANGE, null, new DistanceMagnitude(minHeight, DistanceUnit.cm), new DistanceMagnitude(maxHeight, DistanceUnit.cm));
            _verticalRange = new DistanceRange(VERTICAL_RANGE, null, new DistanceMagnitude(minHeight, DistanceUnit.cm), new DistanceMagnitude(maxHeight, DistanceUnit.cm));
            _deviceParameters.Add(new IntegerParameter("Speed", 1, 1, 2, 3, 4, 5, 6, 7, 8));
            IsPolarizationSupported = true;
        }

        protected override void ConfigureConnection(DeviceConnection conn)
        {
            conn.TerminationCharacterEnabledAndAdded = true;
            // 0x0A is the ASCII line feed.
            conn.TerminationCharacter = 0x0A;
        }

        public override void Init()
        {
        }


        public override void SetSpeed(IDeviceParameter parameter)
        {
            // The parameter's string value is placed between LD and SP in a single command.
            WriteSafe("LD " + parameter.ValueAsString + " SP");
        }

        public override void SetPolarization(Polarization parameter)
        {
            if (parameter == Polarization.Horizontal)
            {
                WriteSafe("PH");
            }
            else if (parameter == Polarization.Vertical)
            {
                WriteSafe("PV");
            }
            // Runs at least once and waits a second before each query. It returns only when the
            // reported polarization equals the requested one. For NA no command is written, so it
            // waits for a reply other than "0" or "1".
            do
            {
                Thread.Sleep(1000);
            } while (GetPolarization() != parameter);
        }

        public override Polarization GetPolarization()
        {
            // The mast answers "0" for horizontal and "1" for vertical; any other reply maps to
            // NA.
            string retVal = QueryCommand("P?").Trim();
            if (retVal == "0")
                return Polarization.Horizontal;
            else if (retVal == "1")
                return Polarization.Vertical;
            return Polarization.NA;
        }


        protected override void MoveToHeight0(DistanceMagnitude targetHeight)
        {
            decimal? target = targetHeight.GetValue(DistanceUnit.cm) - offset;
            WriteSafe("LD " + target.ToDotValueString() + " CM NP GO");

            _isMoving = true;
            decimal? currentHeight = null;
            decimal? oldHeight = null, oldOldHeight = null;
            // Polls once a second and reports each reading; the loop ends when the reported
            // height equals the target exactly, or when three readings in a row are equal, so a
            // mast that settles off target ends it too.
            do
            {
                Thread.Sleep(1000);
                DistanceMagnitude currentHeightMag = ReadMastHeight0();
                FireHeightChanged(currentHeightMag);
                currentHeight = currentHeightMag.GetValue(DistanceUnit.cm);
                // Readings of 180, 180, 180 end the loop on the third poll even if the target is
                // 250. A non-null first reading cannot break here, because both older values start
                // null.
                if (currentHeight == oldHeight && oldHeight == oldOldHeight)
                    break;
                oldOldHeight = oldHeight;
                oldHeight = currentHeight;
            } while (currentHeight != target);
            _isMoving = false;
        }

        protected override void Stop0()
        {
            WriteSafe("ST");
            _isMoving = false;
        }

        protected override bool IsMastMoving0()
        {
            return _isMoving;
        }

        protected override DistanceMagnitude ReadMastHeight0()
        {
            string retVal = QueryCommand("CP").Trim();
            // A reply of "0" is queried once more, and the second reply is used as it is. The text
            // with "cm" appended is then parsed into the returned magnitude.
            if (retVal == "0")
            {
                retVal = QueryCommand("CP").Trim();
            }

            return new DistanceMagnitude(retVal + "cm");
        }
    }
}
