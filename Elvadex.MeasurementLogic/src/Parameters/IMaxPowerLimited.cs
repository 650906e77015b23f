/*
 * Read-only contract that exposes a maximum power value as a PowerMagnitude.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.MeasurementLogic.Parameters
{
    public interface IMaxPowerLimited
    {
        PowerMagnitude MaxPower { get; }
    }
}
