using System;

namespace Elvadex.MeasurementLogic.Modules
{
    using Elvadex.Common.Data;
    using Elvadex.Hardware.Drivers;
    using MeasurementLogic.Parameters;

    /// <summary>
    /// Defines logic module of antenna mast discrete height profile measurement.
    /// </summary>
    public class DiscreteHeightScan : HeightScanModule
    {
        /// <summary>
        /// Starts the height scan.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">
        /// Settings
        /// or
        /// HeightScan
        /// </exception>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public override void Start0()
        {
            if (Settings == null)
                throw new ArgumentNullException("Settings");
            var scanSettings = (Elvadex.MeasurementLogic.Settings.HeightScanMeasurementMeasurementSettings)Settings;
            if (scanSettings.HeightScan == null)
                throw new ArgumentNullException("HeightScan");
            var heightScan = (Elvadex.MeasurementLogic.Parameters.HeightScan)scanSettings.HeightScan;
            // Check validity of the specified parameters:
            heightScan.Check();

            // Verify that all needed hardware instruments are present:
            CheckInstruments();

            // Set parameters of mast driver:
            DeviceDriver.CallParameterValuesSetters(_mastDriver, Settings.GetDeviceParameters(_mastDriver.DeviceTypeName, _mastDriverIndex));

            // Set handler for height change event:
            _mastDriver.AddHeightChangeHandler(OnHeightChanged);

            int iter = 0;

            // Enter into processing loop...
            decimal? height = heightScan.StartValue;
            decimal? numStep = null, passed = null;
            // With nullable operands a null start or stop makes the comparison false, so the loop
            // body never runs and the mast only returns to start.
            while (height <= heightScan.StopValue)
            {
                // Move antenna head to the current height:
                MoveToHeight(new DistanceMagnitude(height, DistanceUnit.cm), true, false);

                // Block execution if process is suspended:
                BlockTillSuspended();

                // Sub-measurements run only after the move and after any pause has been released,
                // so they always see the settled current height.
                StartSubModules();

                // Estimate current progress value:
                decimal iteration = (iter = iter + 1) * 100;
                decimal smallIteration = 1;

                // Step count is inclusive of both ends: start 0, stop 2, step 0.5 gives 1 + 4 = 5
                // heights, so each height adds 20 percent.
                numStep = smallIteration + (heightScan.StopValue - heightScan.StartValue) / heightScan.StepValue;
                // iter is already incremented, so the last height yields exactly 100; a step that
                // does not divide the range evenly leaves the final value below 100.
                passed = iteration / numStep;
                // The cast truncates toward zero, so 100 / 3 reports 33 rather than rounding.
                FireTaskProgress((int)passed.Value); // округление каждый раз

                // Estimate the next height:
                height = height + heightScan.StepValue;
            }

            // Set maximal speed for rotator and mast drivers:
            SetSpeedToMax();

            // Move antenna back to the start position of height scan:
            MoveToHeight(heightScan.Start.Magnitude, false, true);

            // Completion is reported only after the mast has been sent back to the start height.
            FireTaskFinished();
        }

        /// <summary>
        /// Deinitializes this data acquisition logic module.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public override void Deinit()
        {
            // Call base method:
            base.Deinit();
            // clean-up operations:
            if (_mastDriver != null && !_mastDriver.IsMastMoving())
            {
                // Disconnect device:
                _mastDriver.Disconnect();
            }
        }
    }
}
