/*
 * Marker attribute that can be applied only to classes and carries no data.
 */
using System;

namespace Elvadex.MeasurementModules
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MeasurementModuleAttribute : Attribute
    {
        public MeasurementModuleAttribute() {}
    }
}
