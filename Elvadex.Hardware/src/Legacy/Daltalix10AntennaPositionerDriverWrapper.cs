/*
 * Adapts a wrapped Daltalix 10 driver to the fixed-position antenna positioner base. Init takes a
 * snapshot of the device parameters and initialises the device with an empty command. Each move
 * then builds a positioner command from that snapshot and starts it as a measurement. Stop
 * interrupts the driver, and the last position is read back from it. Init must run before
 * MoveToPosition0.
 */
using System.Collections.Generic;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Legacy
{
    public class Daltalix10AntennaPositionerDriverWrapper : Drivers.AntennaPositionerDriverFixPositions
    {
        private List<IDeviceParameter> readParameters;

        public Daltalix10AntennaPositionerDriverWrapper(DeviceDriver driver)
            : base(driver)
        {
        }

        public override void Init()
        {
            // The snapshot is taken once here, and every later move command is built from it.
            readParameters = new List<IDeviceParameter>(DeviceParameters.Parameters.Values);
            WrappedDaltalix10Driver.InitDevice(Daltalix10CommandFactory.CreateEmptyCommand(WrappedDaltalix10Description));
        }

        protected override void MoveToPosition0(int position)
        {
            DeviceDescriptionWrapper positionerCommand = Daltalix10CommandFactory.CreateAntennaPositionerCommand(readParameters, position, WrappedDaltalix10Description);
            WrappedDaltalix10Driver.StartMeasurementExported(positionerCommand);
        }

        protected override void Stop0()
        {
            ((DeviceDriver)WrappedDaltalix10Driver).Interrupt();
        }

        public override int GetLastPosition()
        {
            return ((PositionerDriver)WrappedDaltalix10Driver).GetLastPositionExported();
        }
    }
}
