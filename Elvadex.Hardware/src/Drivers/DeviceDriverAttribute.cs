/*
 * Declares a data-free marker attribute that can be placed only on classes.
 */
using System;
using System.Runtime.CompilerServices;

namespace Elvadex.Hardware.Drivers;

[AttributeUsage(AttributeTargets.Class)]
public sealed class DeviceDriverAttribute : Attribute
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public DeviceDriverAttribute()
    {
    }
}
