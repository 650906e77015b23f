/*
 * Shows one device parameter as a labelled combo box and writes edited text back into it.
 * Assigning Parameter fills the label, items, text, tooltip, editability and enabled state. A flag
 * set during that assignment stops SelectionChanged from writing back while the list is rebuilt.
 * Leaving the box, pressing Return or picking an item runs UpdateDevice, which stores the text in
 * the parameter and raises ParameterValueChanged; rejected values are shown in the error label
 * instead. An optional entry handler adds a button that runs its EditEntry and puts the returned
 * entry name in the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common;
using Elvadex.Common.IO;

namespace Elvadex.MeasurementModules.Gui.Settings
{
	/// <summary>
	/// Interaction logic for SettingControlComboBox.xaml
	/// </summary>
	public partial class SettingControlComboBox
	{
		#region private fields
		private IDeviceParameter device;
		/// <summary>
		/// True only while the Parameter setter runs, so that clearing and refilling Items does not
		/// send a half-built selection back into the parameter.
		/// </summary>
		private bool needRefreshInputValue;
		#endregion

		#region constructor
		public SettingControlComboBox()
			: this(null)
		{ }

		public SettingControlComboBox(IDeviceParameter parameter)
			: this(parameter, null)
		{ }

		public SettingControlComboBox(IDeviceParameter parameter, EntryActionHandler actionHandler)
		{
			EntryHandler = actionHandler;

			InitializeComponent();
			Parameter = parameter;

			// Without a handler the button has nothing to do, so it is collapsed and takes no
			// layout space.
			OpenButton.Visibility = (actionHandler == null) ? Visibility.Collapsed : Visibility.Visible;
		}
		#endregion

		public EntryActionHandler EntryHandler { get; private set; }

		public void Refresh()
		{
			// Assigning the same parameter again re-reads its name, values and lock flags, which
			// picks up changes made elsewhere.
			Parameter = device;
		}

		#region properties
		public IDeviceParameter Parameter
		{
			set
			{
				needRefreshInputValue = true;

				device = value;

				if (device != null)
				{
					LabelControl.Content = device.Name;

					InputControl.Items.Clear();

					if (device.PredefinedValues != null)
					{
						string[] list = (string[])device.PredefinedValues;
						foreach (string item in list)
							InputControl.Items.Add(item);
					}
					else
						InputControl.Items.Add(device.ValueAsString);

					// The text is taken from the parameter's current value whether or not that
					// value is among the listed items.
					InputControl.Text = device.ValueAsString;

					if (!string.IsNullOrEmpty(device.RangeString))
						InputControl.ToolTip = device.Name + ": " + device.RangeString;
					InputControl.IsEditable = value.CanHaveCustomValue;

					InputControl.IsEnabled = !value.IsLocked && !value.IsReadonly;
				}

				needRefreshInputValue = false;
			}
			get
			{
				return device;
			}
		}

		public string Label
		{
			get { return (LabelControl.Content == null) ? null : LabelControl.Content.ToString(); }
			set { LabelControl.Content = value; }
		}

		public bool IsEditable
		{
			get { return InputControl.IsEditable; }
			set { InputControl.IsEditable = value; }
		}

		public bool IsEnabled
		{
			get { return InputControl.IsEnabled; }
			set { InputControl.IsEnabled = value; }
		}
		#endregion

		#region events
		public event DeviceParameterValueChanged ParameterValueChanged;

		protected virtual void OnParameterValueChanged(IDeviceParameter parameter)
		{
			DeviceParameterValueChanged handler = ParameterValueChanged;

			if (handler == null)
				return;

			handler(parameter);
		}
		#endregion

		#region private methods
		private void UpdateDevice()
		{
			if (string.IsNullOrEmpty(InputControl.Text))
			{
				ErrorLabel.Content = "Enter value";
				ErrorLabel.Visibility = Visibility.Visible;
				return;
			}
			else
				ErrorLabel.Visibility = Visibility.Collapsed;

			try
			{
				// Unchanged text returns early, so no event is raised when focus merely passes
				// through the box.
				if (InputControl.Text == device.ValueAsString)
					return;

				device.ValueAsString = InputControl.Text;
				// Reading the value back shows the string the parameter actually stored rather
				// than the raw input.
				InputControl.Text = device.ValueAsString;

				OnParameterValueChanged(device);
			}
			catch (ArgumentOutOfRangeException)
			{
				// ArgumentOutOfRangeException derives from ArgumentException, so it has to be
				// caught first to get its own message.
				ErrorLabel.Content = "Out of range";
				ErrorLabel.Visibility = Visibility.Visible;
			}
			catch (ArgumentException)
			{
				ErrorLabel.Content = (string.IsNullOrEmpty(InputControl.Text)) ? "Enter value" : "Invalid value";
				ErrorLabel.Visibility = Visibility.Visible;
			}
		}

		private void InputControl_LeaveControl(object sender, RoutedEventArgs e)
		{
			UpdateDevice();
		}

		private void InputControl_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				UpdateDevice();
				LabelControl.Focus();
			}
		}

		private void OpenButton_Click(object sender, RoutedEventArgs e)
		{
			if (EntryHandler != null)
			{
				try
				{
					EntryHandler.EditEntry();
					InputControl.Text = EntryHandler.GetEntryName();
				}
				catch (Exception ex)
				{
					ApplicationMessageHandler.ShowMessage(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.None);
					Log.Error("Entry editing error", ex);
				}
			}
		}

		private void InputControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Ignores selection changes caused by the Parameter setter refilling the list.
			if (needRefreshInputValue)
				return;

			if (device == null)
				return;

			if (InputControl.SelectedValue == null)
				return;

			try
			{
				// The selected item is copied into Text first, because UpdateDevice reads only
				// Text.
				InputControl.Text = InputControl.SelectedValue.ToString();
				UpdateDevice();
			}
			catch (Exception)
			{ }
		}
		#endregion
	}
}
