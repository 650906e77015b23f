/*
 * Steps a positioner through a list of discrete distances. After checking the settings, it applies
 * the stored device parameters to the positioner and registers OnDistanceChanged. Then, for each
 * distance from the segments (in centimetres), it moves there, calls BlockTillSuspended, runs the
 * sub-modules and reports progress. The positioner returns to the scan start only when its
 * orientation reads 0, and then the task is marked finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;

namespace Elvadex.MeasurementLogic.Modules
{
    public class DiscreteDistanceScan : DistanceScanModule
    {        
        public override void Start0()
        {
            if (Settings == null) throw new ArgumentNullException("Settings");
            if (Settings.ScanDistance == null) throw new ArgumentNullException("ScanDistance");
            if (Settings.ScanDistanceSegments == null || Settings.ScanDistanceSegments.Count == 0) throw new ArgumentException("Distance Scan Segments are not defined");

            Settings.ScanDistanceSegments.CheckValidity();
            DistanceRange scanDistance = Settings.ScanDistance;
            scanDistance.Check();

            CheckInstruments();
            DeviceDriver.CallParameterValuesSetters(PositionerDriver, Settings.GetDeviceParameters(PositionerDriver.DeviceTypeName, 0));
            PositionerDriver.AddDistanceChangeHandler(new DistanceDataHandler(OnDistanceChanged));

            int iteration = 0;
            List<decimal> distances = Settings.GetDistanceSegments().GetDistances(DistanceUnit.cm);

            foreach (decimal distance in distances)
            {
                MoveToDistance(new DistanceMagnitude(distance, DistanceUnit.cm), true, false);
                BlockTillSuspended();
                StartSubModules();

                // Progress is the share of distances done, truncated to an integer: with 3
                // distances it reports 33, 66 and 100.
                FireTaskProgress((int)((double)(100 * ++iteration) / distances.Count));
            }

            // For any other orientation the positioner stays at the last scanned distance.
            if (PositionerDriver.GetOrientation() == 0)
                MoveToDistance(scanDistance.Start.Magnitude, false, true);

            FireTaskFinished();
        }

        public override void Deinit()
        {
            base.Deinit();
            // Disconnecting is skipped while the positioner is still moving.
            if (PositionerDriver != null && !PositionerDriver.IsMoving())
            {
                PositionerDriver.Disconnect();
            }
        }
    }
}
