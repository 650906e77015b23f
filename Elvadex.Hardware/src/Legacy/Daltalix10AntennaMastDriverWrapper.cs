/*
 * Adapts a legacy mast device driver to the AntennaMastDriver interface by building commands with
 * Daltalix10CommandFactory and passing them to the wrapped driver. Init snapshots the device
 * parameters into readParameters, and MoveToHeight0 reuses that snapshot, so Init has to run
 * before any move. Motion status and height come from the wrapped driver cast to MastDriver, and
 * every polarization change is rejected.
 */
using System;
using System.Collections.Generic;
using Daltalix.Measurement.Settings;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Legacy
{
    [DeviceDriver]
    public class Daltalix10AntennaMastDriverWrapper : AntennaMastDriver
    {
        /// <summary>
        /// Snapshot of the device parameter values taken in Init; it stays null until Init runs.
        /// </summary>
        private List<IDeviceParameter> readParameters;     
        public Daltalix10AntennaMastDriverWrapper(Daltalix.Hardware.Common.DeviceDriver driver) : base(driver) { }

        public override void Init()
        {
            DeviceDescriptionWrapper antennaMastCommand;
            readParameters = new List<IDeviceParameter>(DeviceParameters.Parameters.Values);
            // Passes no target height, unlike MoveToHeight0, which builds its command from the
            // same parameter snapshot plus the requested height.
            antennaMastCommand = Daltalix10CommandFactory.CreateAntennaMastCommand(this.readParameters, null, WrappedDaltalix10Description);
            WrappedDaltalix10Driver.InitDevice(antennaMastCommand);
        }

        protected override void MoveToHeight0(DistanceMagnitude targetHeight)
        {
            DeviceDescriptionWrapper antennaMastCommand = Daltalix10CommandFactory.CreateAntennaMastCommand(readParameters, targetHeight, WrappedDaltalix10Description);
            WrappedDaltalix10Driver.StartMeasurementExported(antennaMastCommand);
        }

        protected override void Stop0()
        {
            // Any exception thrown by Interrupt is discarded, so a stop request never raises one
            // to the caller.
            try
            {
                WrappedDaltalix10Driver.Interrupt();
            }
            catch
            {               
            }            
        }

        protected override bool IsMastMoving0()
        {
            // The cast throws InvalidCastException if the wrapped driver is not a MastDriver;
            // ReadMastHeight0 relies on the same cast.
            return ((Daltalix.Hardware.Common.MastDriver) WrappedDaltalix10Driver).IsMastMovingExported();
        }

        /// <summary>
        /// The older drivers give the height in cm.
        /// </summary>
        protected override DistanceMagnitude ReadMastHeight0()
        {
            return new DistanceMagnitude(((Daltalix.Hardware.Common.MastDriver) WrappedDaltalix10Driver).ReadMastHeightExported(), DistanceUnit.cm);
        }

        public override void SetPolarization(Polarization parameter)
        {
            throw new InvalidOperationException("Mast driver doesn't support polarization change.\nPlease set Polarization settings to \"None\".");
        }
    }
}
