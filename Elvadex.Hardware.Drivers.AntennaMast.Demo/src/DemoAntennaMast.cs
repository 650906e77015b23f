/*
 * Simulates an antenna mast for demo use, with no hardware behind it: the height lives in
 * CurrentHeight, in centimetres, and starts at 90. MoveToHeight0 walks that value toward the
 * target in 1 cm steps every 50 ms and raises a height-changed event after each step. Stop0 and
 * IsMastMoving0 work through two flags, _stop and _isMastMoving, which the move loop reads and
 * writes. Stop0 can end a move only if it is called while MoveToHeight0 is still looping.
 */
#region

using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

#endregion

namespace Elvadex.Hardware.Drivers.AntennaMast.Demo
{
#pragma warning disable 67
    [DeviceDriver]
    public class DemoAntennaMast : AntennaMastDriver
    {
        private bool _isMastMoving;
        private bool _stop;

        #region Constructor/Destructor

        public DemoAntennaMast()
        {
            const int heightMin = 90;
            const int distanceMin = 100;
            const int distanceMax = 800;

            Demo = true;
            // The mast starts at heightMin, so a fresh instance reports 90 cm.
            CurrentHeight = heightMin;

            manufacturer = DeviceDriverPool.DemoDevicesManufacturer;
            models = new StringParameter(new[] { "DemoMast", "DemoMast1" });
            version = 1.0F;

            _deviceParameters = new DeviceParameters(typeof(AntennaMastDriver));
            _deviceParameters.Add(new DistanceRange("DistanceRange", null,
                                                    new DistanceMagnitude(distanceMin, DistanceUnit.cm),
                                                    new DistanceMagnitude(distanceMax, DistanceUnit.cm)));
            // The horizontal and vertical ranges use the same 100–800 cm bounds as the
            // DistanceRange parameter above.
            _horizontalRange = new DistanceRange(HORIZONTAL_RANGE, null, new DistanceMagnitude(distanceMin, DistanceUnit.cm), new DistanceMagnitude(distanceMax, DistanceUnit.cm));
            _verticalRange = new DistanceRange(VERTICAL_RANGE, null, new DistanceMagnitude(distanceMin, DistanceUnit.cm), new DistanceMagnitude(distanceMax, DistanceUnit.cm));
            _deviceParameters.Add(new IntegerParameter("Speed", 1, 1, 2, 3, 4));

            IsPolarizationSupported = true;
        }

        #endregion

        public decimal? CurrentHeight { get; set; }

        #region Implementation of Device

        public override void Init()
        {
        }


        protected override void PreInit1()
        {
        }

        #endregion

        public override void SetSpeed(IDeviceParameter parameter)
        {
        }

        #region Overrides of AntennaMastDriver

        public override void SetPolarization(Polarization parameter)
        {
        }


        protected override void MoveToHeight0(DistanceMagnitude targetHeight)
        {
            // Each tick moves the mast 1 cm, and the sign follows the direction of travel.
            var offset = 1.0M;
            var target = targetHeight.GetValue(DistanceUnit.cm);
            if (target < CurrentHeight)
            {
                offset *= -1.0M;
            }

            _stop = false;
            _isMastMoving = true;
            var currentHeight = CurrentHeight;
            // The loop tests the height read back through ReadMastHeight0, so it ends once the
            // reported height equals the target, or once _stop is set.
            while (currentHeight != target && _stop == false)
            {
                System.Threading.Thread.Sleep(50);
                var remaining = target - CurrentHeight;
                // When less than one step remains, the mast snaps to the target. Example: from 90
                // toward 92.5 it goes 91, 92, then the remaining 0.5 is below 1, so it sets 92.5
                // instead of overshooting to 93.
                if (remaining.HasValue && System.Math.Abs(remaining.Value) < System.Math.Abs(offset))
                {
                    CurrentHeight = target;
                }
                else
                {
                    CurrentHeight += offset;
                }
                DistanceMagnitude temp = ReadMastHeight0();
                FireHeightChanged(temp);
                currentHeight = temp.GetValue(DistanceUnit.cm);
            }

            _isMastMoving = false;
        }


        /// <summary>
        /// Only sets the flags, so the loop still finishes its current tick before it sees _stop
        /// and exits.
        /// </summary>
        protected override void Stop0()
        {
            _stop = true;
            _isMastMoving = false;
        }


        protected override bool IsMastMoving0()
        {
            return _isMastMoving;
        }


        protected override DistanceMagnitude ReadMastHeight0()
        {
            return new DistanceMagnitude(CurrentHeight, DistanceUnit.cm);
        }

        #endregion
    }

    #pragma warning restore 67
}
