/*
 * Drives an antenna mast through short text commands sent with the inherited WriteSafe and
 * QueryCommand helpers. The constructor sets the driver's identity, its address choices and a 100
 * to 400 cm default range for both axes, and ReadDeviceParameters later replaces those bounds with
 * limits read from the device. A height move sends its target twice, then polls the reported
 * position until it equals the target, raising a height event on each poll. The _isMoving flag is
 * shared by MoveToHeight0, Stop0 and IsMastMoving0. A polarization change blocks until the device
 * reports the requested polarization.
 */
using System;
using System.Threading;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.AntennaMast.HD
{
    /// <summary>
    /// Driver class for the HD Antenna Mast.
    /// </summary>
    [DeviceDriver]
    public class HD : AntennaMastDriver
    {
        // Control variables
        private bool _isMoving;
        /// <summary>
        /// Every height sent or read is converted to or parsed in this unit, matching the "CM" in
        /// move commands and the "cm" suffix added in ReadMastHeight0.
        /// </summary>
        private DistanceUnit _distanceUnit = DistanceUnit.cm;

        /// <summary>
        /// Driver class constructor.
        /// </summary>
        public HD()
        {
            var minLength = 100;
            var maxLength = 400;

            manufacturer = "HD-GmbH";
            models = new StringParameter(new[] { "HD100" });
            _interface = CreateInterfaceParameter(false, false, false);
            // The address defaults to "7", chosen from "1" to "10".
            _address = new StringParameter("7",
                new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
            version = 1.1f;
            _deviceParameters = new DeviceParameters(typeof(AntennaMastDriver));
            _deviceParameters.Add(new DistanceRange("DistanceRange", null,
                new DistanceMagnitude(minLength, _distanceUnit),
                new DistanceMagnitude(maxLength, _distanceUnit)));
            // Both ranges start with the same bounds until ReadDeviceParameters overwrites them.
            _horizontalRange = new DistanceRange(HORIZONTAL_RANGE, null, new DistanceMagnitude(minLength, _distanceUnit), new DistanceMagnitude(maxLength, _distanceUnit));
            _verticalRange = new DistanceRange(VERTICAL_RANGE, null, new DistanceMagnitude(minLength, _distanceUnit), new DistanceMagnitude(maxLength, _distanceUnit));
            IsPolarizationSupported = true;
        }

        /// <summary>
        /// Init().
        /// Initializes the mast to a default condition and makes sure that
        /// the latest parameters are loaded.
        /// </summary>
        public override void Init()
        {
            // Prepare data output in true cm and without approach angle
            WriteSafe("LD 0 DV");
        }

        /// <summary>
        /// ReadDeviceParameters().
        /// Reads all the varaiable parameters of the mast.
        /// </summary>
        public override void ReadDeviceParameters()
        {
            // A failed query or parse is only written to standard error, so the ranges keep their
            // constructor values or are left partly updated.
            try
            {
                // Read min and max height
                var max = QueryCommand("UL");
                // The "UL" reply becomes the maximum and the "LL" reply the minimum of both
                // ranges.
                var min = QueryCommand("LL");

                // Erstelle Range
                HorizontalRange.Min.Value = StringToDecimal(min);
                HorizontalRange.Min.Unit = _distanceUnit;
                HorizontalRange.Max.Value = StringToDecimal(max);
                HorizontalRange.Max.Unit = _distanceUnit;

                VerticalRange.Min.Value = StringToDecimal(min);
                VerticalRange.Min.Unit = _distanceUnit;
                VerticalRange.Max.Value = StringToDecimal(max);
                VerticalRange.Max.Unit = _distanceUnit;
            }
            catch
            {
                Console.Error.WriteLine("Unable to read mast parameters.");
            }
        }

        public override void SetSpeed(IDeviceParameter parameter)
        {
            // Not supported
        }

        public override void SetPolarization(Polarization parameter)
        {
            // For any value other than Horizontal or Vertical no command is sent, and the wait
            // below still runs until GetPolarization returns that value.
            if (parameter == Polarization.Horizontal)
            {
                WriteSafe("PH");
            }

            if (parameter == Polarization.Vertical)
            {
                WriteSafe("PV");
            }

            // The first check comes after at least one second, and the device is then queried once
            // per second until it reports the requested polarization.
            do
            {
                Thread.Sleep(1000);
            }
            while (GetPolarization() != parameter);
        }

        public override Polarization GetPolarization()
        {
            // A reply of "0" maps to Horizontal and "1" to Vertical, and any other reply maps to
            // NA.
            var result = QueryCommand("P?").Trim();
            if (result == "0")
            {
                return Polarization.Horizontal;
            }
            else if (result == "1")
            {
                return Polarization.Vertical;
            }
            else
            {
                return Polarization.NA;
            }
        }

        protected override void MoveToHeight0(DistanceMagnitude targetHeight)
        {
            // The target is converted to cm, so 2 m gives 200 and the first command becomes "LD
            // 200 CM NP BU GO".
            decimal? df = targetHeight.GetValue(_distanceUnit);

            string command = "LD " + df.ToDotValueString() +
              " CM NP BU GO";

            // The same target is sent twice, first with "BU" and then without it after a 500 ms
            // pause.
            QueryCommand(command);
            Thread.Sleep(500);
            command = "LD " + df.ToDotValueString() + " CM NP GO";

            QueryCommand(command);
            _isMoving = true;

            decimal? one;
            decimal? two;
            DistanceMagnitude mag;

            // Each 500 ms poll reads the height and raises HeightChanged. The loop exits only on
            // an exact match, so a target of 200 ends on a reading of 200 and keeps waiting on
            // 199.9.
            do
            {
                Thread.Sleep(500);
                mag = ReadMastHeight0();
                FireHeightChanged(mag);
                decimal? r = mag.GetValue(_distanceUnit);
                one = r;
                two = df;
            }
            while (one != two);

            _isMoving = false;
        }

        protected override void Stop0()
        {
            WriteSafe("ST");
            _isMoving = false;
        }

        /// <summary>
        /// IsMastMoving0().
        /// Determines whether the mast is moving up or down.
        /// </summary>
        protected override bool IsMastMoving0()
        {
            return _isMoving;
        }

        protected override DistanceMagnitude ReadMastHeight0()
        {
            // The reply is trimmed and given a "cm" suffix, so "250" parses as 250 cm.
            var value = QueryCommand("CP").Trim() + "cm";
            var r = new DistanceMagnitude(value);
            return r;
        }
    }
}
