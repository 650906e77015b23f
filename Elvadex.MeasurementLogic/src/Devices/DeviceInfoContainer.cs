/*
 * Builds one serialized DeviceDriverInfo per given driver, in driver order, and answers lookups by
 * device type over that array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elvadex.Hardware.Drivers;

namespace Elvadex.MeasurementLogic.Devices
{
    [DataContract]
    public class DeviceInfoContainer
    {
        [DataMember]
        private DeviceDriverInfo[] _devicesDriverInfo;

        public DeviceInfoContainer(DeviceDriver[] deviceDrivers)
        {
            List<DeviceDriverInfo> infoList = new List<DeviceDriverInfo>();
            foreach (var driver in deviceDrivers) infoList.Add(new DeviceDriverInfo(driver));
            _devicesDriverInfo = infoList.ToArray();
        }

        public DeviceDriverInfo[] DevicesDriverInfo => _devicesDriverInfo;

        public DeviceDriverInfo GetParameters(Type deviceDriverType)
        {
            // IsAssignableFrom also matches subclasses and implementers, so asking for a base
            // driver type returns the first derived entry in driver order, or null if nothing
            // matches.
            return _devicesDriverInfo.FirstOrDefault(deviceInfo => 
                deviceDriverType.IsAssignableFrom(deviceInfo.DeviceType.Type));
        }

        public int GetDevicesCount(Type deviceType)
        {
            int count = 0;

            foreach (var deviceInfo in _devicesDriverInfo)
            {
                // Unlike GetParameters, only exact type equality counts here, so entries of
                // subclasses of deviceType are not counted.
                if (deviceInfo.DeviceType.Type == deviceType) count++;
            }

            return count;
        }
    }
}
