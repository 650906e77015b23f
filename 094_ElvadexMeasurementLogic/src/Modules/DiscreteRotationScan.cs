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
            int lds; decimal? ldq;
            if (Settings == null) throw new ArgumentNullException("Settings");
            if (Settings.RotationScan == null) throw new ArgumentNullException("RotationScan");

            var ldi = Settings.RotationScan;
            ldi.Check();

            CheckInstruments();
            DeviceDriver.CallParameterValuesSetters(_turntableDriver, Settings.GetDeviceParameters(_turntableDriver.DeviceTypeName, 0));
            _turntableDriver.AddPositionChangeHandler(new RotationDataHandler(OnPositionChanged));

            lds = 0;
            ldq = ldi.StartValue;
            // The stop value is included. If the start is greater than the stop, no step is
            // measured.
            while (ldq <= ldi.StopValue)
            {
                MoveToPosition(new AngleMagnitude(ldq.Value, ldi.Step.Magnitude.Unit), true, false);
                BlockTillSuspended();
                StartSubModules();

                decimal? steps = (ldi.StopValue - ldi.StartValue) / ldi.StepValue;
                // Progress counts both endpoints. For example, start 0, stop 90 and step 30 give 3
                // intervals, reported as 25, 50, 75 and 100.
                FireTaskProgress((int)((100 * ++lds) / (1 + steps)).Value);

                ldq += ldi.StepValue;
            }

            // Speed is raised before the return move, so going back to the start is not limited by
            // the scan speed.
            SetSpeedToMax();
            MoveToPosition(ldi.Start.Magnitude, false, true);

            FireTaskFinished();
        }
        public override void Deinit()
        {
            base.Deinit();
            // The driver is disconnected only once it has stopped moving.
            if (_turntableDriver != null && !_turntableDriver.IsMoving())
            {
                _turntableDriver.Disconnect();
            }
        }
    }
}
