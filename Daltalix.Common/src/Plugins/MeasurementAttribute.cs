using System;

namespace Daltalix.Plugins
{
    /// <summary>
    /// Marks the measurement class (IMeasurement) of a plug-in library; subclasses inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class MeasurementAttribute : Attribute
    {
    }
}
