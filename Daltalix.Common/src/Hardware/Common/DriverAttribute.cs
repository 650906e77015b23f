using System;

namespace Daltalix.Hardware.Common
{
    /// <summary>
    /// Marks a driver class for the driver loader; subclasses inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class DriverAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a driver class that the driver loader leaves out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class IgnoreDriverAttribute : Attribute
    {
    }
}
