/*
 * Builds WPF settings panels from a map of device name to parameter collection, and picks the
 * magnitude name and unit for measurement results. The three panel builders share one pattern:
 * clear the StackPanel, add a SettingControlTitle per matching device, then add a
 * SettingControlComboBox per visible parameter, wiring the optional change listener to each row.
 * They choose devices by key: the general builder skips names starting with "Antenna Mast", the
 * mast builder takes only those, and the turntable builder takes only the exact key "Antenna
 * Turntable".
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Elvadex.MeasurementModules.Gui.Settings;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Settings;


namespace Elvadex.MeasurementModules.Gui
{
	public class Utils
	{
		public static void AddDevicesParameters(Dictionary<string, ICollection<IDeviceParameter>> devicesParameters,
												StackPanel panel,DeviceParameterValueChanged valueChangeListener, Dictionary<string, string> namesOverride = null)
		{
			// Clearing first means a repeated call rebuilds the panel instead of appending
			// duplicate rows.
			panel.Children.Clear();
			foreach (KeyValuePair<string, ICollection<IDeviceParameter>> pair  in devicesParameters)
			{
				if (pair.Value.Count == 0) continue;
				
				var deviceName = pair.Key;
				// Mast devices are left to AddMastParameters.
				if (deviceName.StartsWith("Antenna Mast")) continue;

				var dName = deviceName;

				// Override name
				if (namesOverride != null && namesOverride.ContainsKey(deviceName))
				{
					dName = namesOverride[deviceName];
				}
				var parameterGroup = new SettingControlTitle(dName);
				panel.Children.Add(parameterGroup);

				// Counts the rows added so that a title with nothing under it can be removed
				// again.
				int rowsAdded = 0;
				foreach (IDeviceParameter parameter in pair.Value)
				{
					if (!parameter.IsVisible) continue;
					// Unlike the mast and turntable builders, this one drops readonly parameters
					// entirely instead of showing them without a listener.
					if (parameter.IsReadonly) continue;
					var parameterView = new SettingControlComboBox(parameter);
					if (valueChangeListener != null) parameterView.ParameterValueChanged += valueChangeListener;
					panel.Children.Add(parameterView);
					rowsAdded++;

					if (parameter.HasValueChangeListeners)
					{
						parameter.AddValueChangedListener(obj => { });
						// A change to this parameter refreshes every combo box in the same panel,
						// so rows whose values depend on it show current values.
						parameter.AddValueChangedListener((changedParameter) =>
						{
							System.Windows.Forms.MethodInvoker method = delegate
							{
								foreach (var itm in panel.Children)
								{
									if (itm is SettingControlComboBox) ((SettingControlComboBox)itm).Refresh();
								}
							};
							// The listener may fire off the UI thread, and WPF controls may only
							// be touched on their dispatcher thread, so the refresh is marshalled
							// there with a blocking Invoke.
							if (System.Threading.Thread.CurrentThread != Application.Current.Dispatcher.Thread)
							{

								System.Windows.Forms.MethodInvoker invoker = method;
								Application.Current.Dispatcher.Invoke(invoker, new object[0]);
							}
							else method();
						});
					}
				}
				// For example, a device whose parameters are all readonly gets its title added and
				// then removed here.
				if (rowsAdded == 0) panel.Children.Remove(parameterGroup);
			}
		}
		public static void AddMastParameters(Dictionary<string, ICollection<IDeviceParameter>> devicesParameters,
										StackPanel panel,DeviceParameterValueChanged valueChangeListener, params string[] panelNames)
		{
			panel.Children.Clear();
			// The nth mast device in dictionary enumeration order gets the nth entry of panelNames
			// as its title; with two masts and one name, the second keeps its device key.
			int mastIndex = 0;
			foreach (KeyValuePair<string, ICollection<IDeviceParameter>> pair in devicesParameters)
			{
				var deviceName = pair.Key;
				if (!deviceName.StartsWith("Antenna Mast")) continue;

				var parameterGroup = new SettingControlTitle(deviceName);
				panel.Children.Add(parameterGroup);
				if (mastIndex < panelNames.Length) parameterGroup.Text = panelNames[mastIndex];
				foreach (IDeviceParameter parameter in pair.Value)
				{
					if (!parameter.IsVisible) continue;
					var parameterView = new SettingControlComboBox(parameter);
					// Readonly parameters are still shown but get no change listener.
					if (parameter.IsReadonly == false && valueChangeListener != null) parameterView.ParameterValueChanged += valueChangeListener;
					panel.Children.Add(parameterView);
				}
				mastIndex++;
			}
		}
		public static void AddTurntableParameters(Dictionary<string, ICollection<IDeviceParameter>> devicesParameters,
										StackPanel panel, DeviceParameterValueChanged valueChangeListener)
		{
			panel.Children.Clear();
			foreach (var pair in devicesParameters)
			{
				var deviceName = pair.Key;
				if (deviceName!="Antenna Turntable") continue;
				
				var parameterGroup = new SettingControlTitle(deviceName);
				panel.Children.Add(parameterGroup);
				foreach (var parameter in pair.Value)
				{
					if (!parameter.IsVisible) continue;
					var parameterView = new SettingControlComboBox(parameter);
					if (!parameter.IsReadonly && valueChangeListener != null) parameterView.ParameterValueChanged += valueChangeListener;
					panel.Children.Add(parameterView);
				}
			}
		}
		/// <summary>
		/// The network analyzer takes precedence over the field probe. S11 or S22 gives unitless
		/// VSWR, S12 or S21 gives Loss in dB, and any other S-parameter value falls through to
		/// Level in dBm, as does having neither device.
		/// </summary>
		public static KeyValuePair<string, string> GetMagnitudeNameAndUnit(DevicesCombination instruments, MeasurementSettings measurementSettings)
		{
			var nwa = instruments.GetNetworkAnalyzerDriver(false);
			if (nwa != null)
			{
				var sparameter = measurementSettings.GetDeviceParameter(nwa.DeviceTypeName, "S-Parameter", 0);
				if (sparameter.ValueAsString == "S11" ||
					sparameter.ValueAsString == "S22")
				{
					return new KeyValuePair<string, string>("VSWR", ((Enum)LogUnit.None).ToText());
				}
				else if (sparameter.ValueAsString == "S12" ||
					  sparameter.ValueAsString == "S21")
				{
					return new KeyValuePair<string, string>("Loss", ((Enum)LogUnit.dB).ToText());
				}
			}
			else  if (instruments.GetFieldProbeDriver(false) != null)
			{
				return new KeyValuePair<string, string>("Field strength", ((Enum)FieldStrengthUnit.Vperm).ToText());
			}
			return new KeyValuePair<string, string>("Level", ((Enum)LogUnit.dBm).ToText());
		}
	}
}
