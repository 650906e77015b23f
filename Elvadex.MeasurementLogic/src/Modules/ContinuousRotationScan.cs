using System;
using System.Threading;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware;
using Elvadex.Hardware.Drivers;

namespace Elvadex.MeasurementLogic.Modules
{
    /// <summary>
    /// Turns the table from the scan start to its stop in one movement and repeats the sweep
    /// submodules while it turns; the sweeps are placed at their angles afterwards by time.
    /// </summary>
    public class ContinuousRotationScan : RotationScanModule
    {
        private bool _movementFinished;

        /// <summary>
        /// True while the table turns from start to stop, when the reached angles are recorded.
        /// </summary>
        public bool IsMeasurementRunning { get; private set; }

        public int ScansCount { get; private set; }

        /// <summary>
        /// Called if the antenna is in calibration mode.
        /// </summary>
        public event DataChangedHandler<bool> CalibrationListener;

        public override void Start0()
        {
            Exception turntableException = null;
            _movementFinished = false;

            if (Settings == null)
                throw new ArgumentNullException("Settings");
            if (Settings.RotationScan == null)
                throw new ArgumentNullException("RotationScan");

            var scan = Settings.RotationScan;
            scan.Check();

            CheckInstruments();
            DeviceDriver.CallParameterValuesSetters(_turntableDriver, Settings.GetDeviceParameters(_turntableDriver.DeviceTypeName, 0));
            _turntableDriver.AddPositionChangeHandler(OnPositionChanged1);

            // The table starts before the scan start and ends after its stop by the movement
            // offsets, so the sweeps cover the whole range at full speed.
            var start = new AngleMagnitude(scan.StartValue.Value - scan.MovementStartOffset.Magnitude.GetValue(AngleUnit.Degree).Value, AngleUnit.Degree);
            var stop = new AngleMagnitude(scan.StopValue.Value + scan.MovementEndOffset.Magnitude.GetValue(AngleUnit.Degree).Value, AngleUnit.Degree);

            MoveToPosition(start, true, false);

            _turntableDriver.AddMovementFinishedHandler((e) => { turntableException = e; _movementFinished = true; });
            _movementFinished = false;
            IsMeasurementRunning = true;

            // now turn to stop and while turning record measurements
            MoveToPosition(stop, false, false);

            ScansCount = 0;
            // waits until the sub modules have finished, then triggers them again until the table
            // has reached the stop position
            while (!_movementFinished)
            {
                BlockTillSuspended();
                try
                {
                    StartSubModules();
                }
                catch (Exception ex)
                {
                    _turntableDriver.Stop();
                    IsMeasurementRunning = false;
                    throw new Exception(ex.Message, ex);
                }
                ScansCount++;
            }
            IsMeasurementRunning = false;

            // A ThreadAbortException from the movement handler is not reported as a device error.
            if (turntableException != null && !(turntableException is ThreadAbortException))
            {
                _turntableDriver.Stop();
                throw new DeviceErrorException(turntableException.Message, turntableException);
            }

            // The return trip records nothing, so it runs at full speed.
            SetSpeedToMax();
            MoveToPosition(scan.Start.Magnitude, false, true);

            FireTaskFinished();
        }

        private void OnPositionChanged1(AngleMagnitude angleReached)
        {
            OnPositionChanged(angleReached);

            if (!IsMeasurementRunning)
                return;

            // Progress is the turned share of the range, e.g. start 0°, stop 360°, angle 90° gives 25 %.
            var scan = Settings.RotationScan;
            decimal? turned = angleReached.GetValue(AngleUnit.Degree) - scan.StartValue;
            decimal? range = scan.StopValue - scan.StartValue;
            FireTaskProgress((int)Math.Max(0, Math.Min(100, (100 * turned / range).Value)));
        }

        public override void Resume()
        {
            IsSuspended = false;
            // resend move command so as to resume movement
            MoveToPosition(angleRequest, waitforstopRequest, false);
            ResumeSubModules();
        }

        public override void Deinit()
        {
            base.Deinit();
            // disconnect driver resources only when the table is not moving
            if (_turntableDriver != null && !_turntableDriver.IsMoving())
                _turntableDriver.Disconnect();
        }
    }
}
