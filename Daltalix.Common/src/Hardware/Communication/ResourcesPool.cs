using System.Collections.Generic;

namespace Daltalix.Hardware.Communication
{
    /// <summary>
    /// The instrument resources found by ICommunication.SearchForResources.
    /// </summary>
    public class ResourcesPool : List<DeviceResource>
    {
    }

    /// <summary>
    /// An instrument resource that ICommunication.OpenConnection can open.
    /// </summary>
    public class DeviceResource
    {
    }
}
