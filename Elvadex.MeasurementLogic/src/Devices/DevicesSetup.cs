/*
 * Maps named setup entries to slots in a DevicesCombination's driver array, and maps slots back to
 * names. GetDriverForEntry and GetDeviceTypeIndex both resolve the name through GetSetupEntry, so
 * an unknown name gives null or -1 rather than an exception. Each lookup is a linear scan of
 * Devices in which the first match wins.
 */
using Elvadex.Hardware.Drivers;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Devices
{
    [DataContract]
    public class DevicesSetup
    {
        [DataMember]
        public DevicesSetupEntry[] Devices;


        #region GetSetupEntry


        [MethodImpl(MethodImplOptions.NoInlining)]
        public DevicesSetupEntry GetSetupEntry(String name)
        {
            // With duplicate names, only the earliest entry in the array is ever found.
            foreach (DevicesSetupEntry entry in this.Devices)
            {
                if (entry.Name == name)
                {
                    return entry;
                }
            }
            return null;
        }


        #endregion GetSetupEntry


        #region GetDriverForEntry


        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeviceDriver GetDriverForEntry(String name, DevicesCombination instruments)
        {
            DevicesSetupEntry entry = this.GetSetupEntry(name);
            if (entry != null)
            {
                // DeviceIndex is used unchecked, so it must be a valid index into this
                // combination's DeviceDrivers.
                return instruments.DeviceDrivers[entry.DeviceIndex];
            }
            return null;
        }


        #endregion GetDriverForEntry


        #region GetDeviceTypeIndex


        /// <summary>
        /// Counts the connected drivers of the entry's instrument type up to and including the
        /// entry's own position, less one. The first driver of that type gives 0, and an unknown
        /// name gives -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetDeviceTypeIndex(String name, DevicesCombination instruments)
        {
            DevicesSetupEntry entry = this.GetSetupEntry(name);
            int deviceIndex = -1;
            if ((entry != null))
            {
                DeviceDriver driver = instruments.DeviceDrivers[entry.DeviceIndex];
                DeviceDriver[] deviceDrivers = instruments.DeviceDrivers;
                // Example: driver types [A, B, A] and an entry at index 2 of type A. Index 0
                // raises the count to 0, index 1 is skipped, and index 2 raises it to 1, so the
                // method returns 1.
                for (int i = 0; i <= entry.DeviceIndex; i++)
                {
                    DeviceDriver testDriver = deviceDrivers[i];
                    if (driver.DeviceType == testDriver.DeviceType)
                    {
                        deviceIndex++;
                    }
                }
            }
            return deviceIndex;
        }


        #endregion GetDeviceTypeIndex


        #region GetEntryNameForDeviceIndex


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetEntryNameForDeviceIndex(int deviceIndex)
        {
            // Reverse lookup: returns the name of the first entry holding this driver slot, or
            // null if no entry does.
            for (int i = 0; i < this.Devices.Length; i++)
            {
                DevicesSetupEntry entry = this.Devices[i];
                if (entry.DeviceIndex == deviceIndex)
                {
                    return entry.Name;
                }
            }
            return null;
        }


        #endregion GetEntryNameForDeviceIndex


        #region Constructor

        /// <summary>
        /// Devices stays null here and must be assigned before any lookup is called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DevicesSetup()
        {
        }


        #endregion Constructor
    }
}
