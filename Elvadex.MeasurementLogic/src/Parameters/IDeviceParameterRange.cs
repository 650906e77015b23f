using Elvadex.Hardware.Drivers.Parameter.Base;
using System;

namespace Elvadex.MeasurementLogic.Parameters
{
    /// <summary>
    /// Holds a start and a stop parameter that together describe one range.
    /// </summary>
    public interface IDeviceParameterRange
    {
        IDeviceParameter StartValueParameter { get; }
        IDeviceParameter StopValueParameter { get; }
        Type ParameterType { get; }
        /// <summary>
        /// While locked, change events are internal, for example from intersecting, so handlers can
        /// ignore them.
        /// </summary>
        bool IsLocked { get; set; } // needed to differentiate change events occuring internally like intersecting.
        void SynchronizeRange(IDeviceParameter param); // sync a parameter with the range
        /// <summary>
        /// Trims the range so it lies within param again.
        /// </summary>
        void IntersectRange(IDeviceParameter param); // make the range valid again.
    }
}
