/*
 * Callback receiving a Polarization value from the hardware driver parameters namespace.
 */
using Elvadex.Hardware.Drivers.Parameter;

namespace Elvadex.MeasurementLogic
{
    public delegate void PolarizationChangeHandler(Polarization polarization);
}
