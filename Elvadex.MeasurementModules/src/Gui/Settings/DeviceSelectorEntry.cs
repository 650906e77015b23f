/*
 * Finds which of a list of driver holders a device setup entry selects, by asking the entry's
 * IsDevice about each holder in list order.
 */
using System.Collections.Generic;
using Elvadex.Hardware.Drivers;
using Elvadex.MeasurementLogic.Devices;

namespace Elvadex.MeasurementModules.Gui.Settings
{
	public class DeviceSelectorEntry
	{
		private DevicesSetupEntry deviceEntry;

		private List<DeviceDriverInfoHolder> devicesList;

		public DeviceSelectorEntry(DevicesSetupEntry deviceEntry, List<DeviceDriverInfoHolder> devicesList)
		{
			this.deviceEntry = deviceEntry;
			this.devicesList = devicesList;
		}

		public DevicesSetupEntry DeviceEntry => this.deviceEntry;

		public List<DeviceDriverInfoHolder> DevicesList => this.devicesList;

		/// <summary>
		/// The first holder the entry accepts wins. Returns null if the entry is null or no holder
		/// matches.
		/// </summary>
		public DeviceDriverInfo GetSelectedDeviceDriverInfo()
		{
			if (this.deviceEntry != null)
			{
				foreach (DeviceDriverInfoHolder device in this.devicesList)
				{
					if (this.deviceEntry.IsDevice(device.DeviceDriverInfo, device.Index))
					{
						return device.DeviceDriverInfo;
					}
				}
				return null;
			}
			return null;
		}

		/// <summary>
		/// Returns the zero-based rank of the selected holder among holders with the same type
		/// name. For types A, B, A with the last one selected, the counter goes 0 then 1, so 1 is
		/// returned. Returns -1 if nothing is selected.
		/// </summary>
		public int GetSelectedDeviceTypeIndex()
		{
			DeviceDriverInfo selectedDeviceDriverInfo = this.GetSelectedDeviceDriverInfo();
			if (selectedDeviceDriverInfo == null)
			{
				return -1;
			}
			string deviceTypeName = selectedDeviceDriverInfo.DeviceTypeName;
			int index = -1;
			foreach (DeviceDriverInfoHolder device in this.devicesList)
			{
				if (device.DeviceDriverInfo.DeviceTypeName == deviceTypeName)
				{
					index++;
				}
				if (deviceEntry.IsDevice(device.DeviceDriverInfo, device.Index))
				{
					return index;
				}
			}
			return index;
		}
	}
}
