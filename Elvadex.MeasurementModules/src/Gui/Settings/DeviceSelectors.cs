/*
 * Holds the selector entries that DevicesPanel turns into one device panel each when they are
 * assigned.
 */
using System.Collections.Generic;

namespace Elvadex.MeasurementModules.Gui.Settings
{
	public class DeviceSelectors
	{
		private List<DeviceSelectorEntry> deviceEntries;

		public DeviceSelectors(List<DeviceSelectorEntry> deviceEntries)
		{
			this.deviceEntries = deviceEntries;
		}

		public List<DeviceSelectorEntry> DeviceEntries => this.deviceEntries;
	}
}
