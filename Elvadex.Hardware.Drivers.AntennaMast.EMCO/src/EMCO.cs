/*
 * Drives a motorised antenna mast through short text commands and replies over the base driver's
 * interface. The constructor fills in defaults for model, address, speed and the 100–400 cm
 * ranges. PreInit1 drops the speed setting for older firmware, and SetSpeed then ignores requests.
 * Moves, polarisation changes and range reads each write a command, then block while polling
 * replies until the mast reports the expected state.
 */
using System;
using System.Threading;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.AntennaMast.EMCO
{
    /// <summary>
    /// https://emco.com/en-us/products/turntables-antenna-masts-en-us/2090
    /// </summary>
    [DeviceDriver]
    public class EMCO : AntennaMastDriver
    {
        public EMCO()
        {
            // These two limits seed the DistanceRange parameter and both the horizontal and
            // vertical ranges, until ReadDeviceParameters replaces them with values from the
            // device.
            const int minDistance = 100;
            const int maxDistance = 400;

            manufacturer = "EMCO";
            models = new StringParameter(new[] { "2090-TWR" });
            _interface = CreateInterfaceParameter(false, false, false);
            // Bus address defaults to "8" out of the choices "1" to "10".
            _address = new StringParameter("8", new[] { "1", "2", "3", "4", "5", "6", "7",
                "8", "9", "10" });
            version = 1.1f;

            _deviceParameters = new DeviceParameters(typeof(AntennaMastDriver));
            _deviceParameters.Add(new DistanceRange("DistanceRange",
                null, new DistanceMagnitude(minDistance, DistanceUnit.cm),
                new DistanceMagnitude(maxDistance, DistanceUnit.cm)));
            _horizontalRange = new DistanceRange(HORIZONTAL_RANGE, null, new DistanceMagnitude(minDistance, DistanceUnit.cm), new DistanceMagnitude(maxDistance, DistanceUnit.cm));
            _verticalRange = new DistanceRange(VERTICAL_RANGE, null, new DistanceMagnitude(minDistance, DistanceUnit.cm), new DistanceMagnitude(maxDistance, DistanceUnit.cm));
            // Speed defaults to 250, accepts 1 to 255 and offers six preset values.
            _deviceParameters.Add(new IntegerParameter("Speed", 250, 1, 255,
                new[] { 1, 25, 50, 100, 200, 250 }));

            IsPolarizationSupported = true;
        }

        protected override void PreInit1()
        {
            // Parses the version text from index 4 on; for example, if that text parses to 2.5,
            // then 2.5 < 3 and the speed setting is removed.
            if (Utils.StringToDouble(DeviceInfo.Version.Substring(4)) < 3)
                _deviceParameters.Remove(SPEED);
        }

        public override void Init()
        {

        }

        public override void ReadDeviceParameters()
        {
            try
            {
                // All three queries run before any range is touched, so a failed query leaves the
                // ranges unchanged, while a failed parse further down can leave them partly
                // updated.
                string up = QueryCommand("UV?");
                string ul = QueryCommand("UL?");
                string ll = QueryCommand("LL?");
                HorizontalRange.Min.Value = StringToDecimal(ll);
                HorizontalRange.Min.Unit = DistanceUnit.cm;
                HorizontalRange.Max.Value = StringToDecimal(ul);
                HorizontalRange.Max.Unit = DistanceUnit.cm;
                VerticalRange.Min.Value = StringToDecimal(ll);
                VerticalRange.Min.Unit = DistanceUnit.cm;
                VerticalRange.Max.Value = StringToDecimal(up);
                VerticalRange.Max.Unit = DistanceUnit.cm;
            }
            catch
            {
                Console.Error.WriteLine("Unable to read mast parameters.");
            }
        }

        public override void SetSpeed(IDeviceParameter parameter)
        {
            // The speed entry is absent once PreInit1 has removed it, and then no command is sent.
            if (parameter == null ||
                !_deviceParameters.Parameters.ContainsKey(SPEED))
                return;

            WriteSafe($"SS1 {parameter.ValueAsString}");
        }

        public override void SetPolarization(Polarization parameter)
        {
            if (parameter == Polarization.Horizontal)
                WriteSafe("PH");
            else if (parameter == Polarization.Vertical)
                WriteSafe("PV");

            // Sleeps at least one second, then rechecks each second and returns only once the
            // reported polarisation equals the requested one.
            do Thread.Sleep(1000);
            while (GetPolarization() != parameter);
        }

        public override Polarization GetPolarization()
        {
            string ret = QueryCommand("P?").Trim();

            // A reply of "1" means horizontal and "0" means vertical; any other reply maps to NA.
            return ret == "1" ? Polarization.Horizontal :
                ret == "0" ? Polarization.Vertical : Polarization.NA;
        }

        protected override void MoveToHeight0(DistanceMagnitude targetHeight)
        {
            // The target is sent in centimetres with a dot decimal, and "SK" then starts the move.
            WriteSafe($"TG {targetHeight.GetValue(DistanceUnit.cm).ToDotValueString()}");
            WriteSafe("SK");

            // Reports the height at least once, then every 500 ms until the mast stops.
            do
            {
                var h = ReadMastHeight0();
                FireHeightChanged(h);
                Thread.Sleep(500);
            } while (IsMastMoving0());
        }
        protected override bool IsMastMoving0()
        {
            // The mast counts as moving until the reply is exactly "1".
            return QueryCommand("*OPC?").Trim() != "1";
        }
        protected override DistanceMagnitude ReadMastHeight0()
        {
            // Appends "cm" to the reply, so "150" becomes "150cm".
            return new DistanceMagnitude($"{QueryCommand("CP?").Trim()}cm");
        }
        protected override void Stop0()
        {
            WriteSafe("ST");
        }
    }
}
