/*
 * Fills a stack panel with device panels, built either from a plain device combination or from
 * selector entries. Both setters clear the stack first, so whichever one is assigned last decides
 * the content, and controls added through Insert are removed. NamesOverride and
 * DeviceParameterGetter are read only while panels are being built, so they must be set before
 * either setter to have any effect.
 */
using Elvadex.Common;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Elvadex.Hardware.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Devices;

namespace Elvadex.MeasurementModules.Gui.Settings
{
	public partial class DevicesPanel : UserControl
	{
		private DevicesCombination instruments;

		private DeviceSelectors devicesSelectors;

		/// <summary>
		/// Raised with the changed entry whenever any panel built from selector entries reports a
		/// change.
		/// </summary>
		public event DataChangedHandler<DevicesSetupEntry> DeviceChanged;

		public DevicesPanel()
		{
			InitializeComponent();
		}

		public Dictionary<string, string> NamesOverride { get; set; }

		public DevicesCombination Instruments
		{
			get
			{
				return this.instruments;
			}
			set
			{
				this.instruments = value;
				this.DevicesStackPanel.Children.Clear();
				if (this.instruments != null)
				{
					DeviceDriverInfo[] array = this.instruments.Devices.DevicesDriverInfo;
					for (int i = 0; i < array.Length; i++)
					{
						DeviceDriverInfo device = array[i];
						// Parameters are requested for type index 0 here, while the selector path
						// passes the selected device's rank instead.
						List<IDeviceParameter> list = (this.DeviceParameterGetter != null) ? this.DeviceParameterGetter.GetDeviceParametersNotSetToParam(device.DeviceTypeName, 0) : null;
						string text = device.DeviceTypeName;
						// A display name from NamesOverride, keyed by device type name, replaces
						// the type name as the panel title.
						if (NamesOverride != null && this.NamesOverride.ContainsKey(device.DeviceTypeName))
						{
							text = this.NamesOverride[device.DeviceTypeName];
						}
						DevicePanel devicePanel = new DevicePanel(text)
						{
							DeviceInfo = device,
							MeasurementSettings = list
						};
						this.DevicesStackPanel.Children.Add(devicePanel);
					}
				}
			}
		}

		public DeviceSelectors DevicesSelectors
		{
			set
			{
				this.DevicesStackPanel.Children.Clear();
				this.devicesSelectors = value;
				if (this.devicesSelectors != null)
				{
					foreach (DeviceSelectorEntry deviceEntry in this.devicesSelectors.DeviceEntries)
					{
						DevicePanel devicePanel = new DevicePanel(deviceEntry);
						DeviceDriverInfo selectedDeviceDriverInfo = deviceEntry.GetSelectedDeviceDriverInfo();
						devicePanel.DeviceInfo = selectedDeviceDriverInfo;
						if (this.DeviceParameterGetter != null && selectedDeviceDriverInfo != null)
						{
							// The entry's same-type rank decides which device of that type the
							// parameters are fetched for.
							devicePanel.MeasurementSettings = this.DeviceParameterGetter.GetDeviceParametersNotSetToParam(selectedDeviceDriverInfo.DeviceTypeName, deviceEntry.GetSelectedDeviceTypeIndex());
						}
						else
						{
							devicePanel.MeasurementSettings = null;
						}
						// Forwards each panel's change to this control's own subscribers.
						devicePanel.DeviceChanged += delegate(DevicesSetupEntry obj)
						{
							if (this.DeviceChanged != null)
							{
								this.DeviceChanged(obj);
							}
						};
						this.DevicesStackPanel.Children.Add(devicePanel);
					}
				}
			}
		}

		public void Insert(int index, UIElement control)
		{
			this.DevicesStackPanel.Children.Insert(index, control);
		}

		public IDeviceParameterGetter DeviceParameterGetter { get; set; }

		public void SetPanelTitle(int panelIndex, string title)
		{
			// Children that are not a DevicePanel, such as controls added by Insert, are left
			// unchanged.
			if (this.DevicesStackPanel.Children[panelIndex] is DevicePanel)
			{
				((DevicePanel)this.DevicesStackPanel.Children[panelIndex]).Title = title;
			}
		}
	}
}
