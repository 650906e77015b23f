/*
 * Steps a turntable through angles from StartValue up to and including StopValue in StepValue
 * increments, using the unit of the scan's Step. Each angle goes through the same sequence of
 * move, BlockTillSuspended, sub-modules and progress report. Afterwards the speed is set to
 * maximum, and the turntable always returns to the start angle.
 */
using System;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Settings;

namespace Elvadex.MeasurementLogic.Modules
{
    public class DiscreteRotationScan : RotationScanModule
    {
        public override void Start0()
        {
            if (Settings == null) throw new ArgumentNullException("Settings");
            if (Settings.RotationScan == null) throw new ArgumentNullException("RotationScan");

            var scan = Settings.RotationScan;
            scan.Check();

            CheckInstruments();
            DeviceDriver.CallParameterValuesSetters(_turntableDriver, Settings.GetDeviceParameters(_turntableDriver.DeviceTypeName, 0));
            _turntableDriver.AddPositionChangeHandler(new RotationDataHandler(OnPositionChanged));

            int iteration = 0;
            decimal? angle = scan.StartValue;
            // If StartValue or StopValue is null, the lifted comparison is false and no angle is
            // visited.
            while (angle <= scan.StopValue)
            {
                MoveToPosition(new AngleMagnitude(angle.Value, scan.Step.Magnitude.Unit), true, false);
                BlockTillSuspended();
                StartSubModules();

                // Progress divides by the number of angles: start 0, stop 90 and step 30 give
                // steps 3, so it reports 25, 50, 75 and 100.
                decimal? steps = (scan.StopValue - scan.StartValue) / scan.StepValue;
                FireTaskProgress((int)((100 * ++iteration) / (1 + steps)).Value);

                angle += scan.StepValue;
            }

            SetSpeedToMax();
            MoveToPosition(scan.Start.Magnitude, false, true);

            FireTaskFinished();
        }
        public override void Deinit()
        {
            base.Deinit();
            if (_turntableDriver != null && !_turntableDriver.IsMoving())
            {
                _turntableDriver.Disconnect();
            }
        }
    }
}
