/*
 * Binds one device parameter to a labelled text box that shows its name, and its value or range,
 * and writes edited text back into the parameter when the box loses focus or Return is released.
 * ValidateInput hands the text to the parameter's ValueAsString setter and turns any thrown
 * argument exception into a message in ErrorLabel. On success it re-reads the stored value and
 * raises ParameterValueChanged. Parameter must be set before input is validated, because
 * ValidateInput uses it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.MeasurementModules.Gui.Settings
{
	public partial class SettingControlTextBoxHorizontal
	{
		private IDeviceParameter _parameter;
		public IDeviceParameter Parameter
		{
			set
			{
				_parameter = value;
				// A null value clears the stored parameter but leaves the label, text and tooltip
				// showing whatever they held before.
				if (value == null)
				{
					return;
				}
				LabelControl.Content = _parameter.Name;
				// A read-only parameter that has a range shows the range text in the box instead
				// of its value.
				if (value.IsReadonly && !string.IsNullOrEmpty(_parameter.RangeString))
				{
					InputControl.Text = _parameter.RangeString;
				}
				else
				{
					InputControl.Text = _parameter.ValueAsString;
				}
				if (!string.IsNullOrEmpty(_parameter.RangeString))
				{
					InputControl.ToolTip = _parameter.Name + @": " + _parameter.RangeString;
				}
				// These assignments only apply while the box is enabled.
				if (IsEditable)
				{
					// IsEditable reads InputControl.IsEnabled, so a box already disabled stays
					// disabled whatever the parameter allows.
					InputControl.IsEnabled = value.CanHaveCustomValue && !value.IsLocked && !value.IsReadonly;
				}
			}
			get
			{
				return _parameter;
			}
		}

		public string LabelText
		{
			get { return LabelControl.Content?.ToString(); }
			set
			{
				// The old content is kept when hiding, so LabelText still returns it.
				if (string.IsNullOrEmpty(value))
				{
					LabelControl.Visibility = Visibility.Collapsed;
					return;
				}
				LabelControl.Visibility = Visibility.Visible;
				LabelControl.Content = value;
			}
		}

		public Label Label
		{
			get { return LabelControl; }
		}

		/// <summary>
		/// IsEditable and IsEnabled both read and write the same InputControl.IsEnabled, so setting
		/// one changes the other.
		/// </summary>
		public bool IsEditable
		{
			get { return InputControl.IsEnabled; }
			set { InputControl.IsEnabled = value; }
		}

		public bool IsEnabled
		{
			get { return InputControl.IsEnabled; }
			set { InputControl.IsEnabled = value; }
		}

		public SettingControlTextBoxHorizontal()
		{
			InitializeComponent();
		}

		public SettingControlTextBoxHorizontal(IDeviceParameter parameter) : this()
		{
			Parameter = parameter;
		}

		private DeviceParameterValueChanged _parameterValueChanged;
		public event DeviceParameterValueChanged ParameterValueChanged
		{
			add
			{
				DeviceParameterValueChanged eventHandler;
				DeviceParameterValueChanged eventHandlerPrev;
				// ReSharper disable once JoinDeclarationAndInitializer
				DeviceParameterValueChanged eventHandlerNext;
				// The new delegate is published only if the field still holds the snapshot it was
				// built from; otherwise another thread changed the field first, and the loop
				// retries with the new value.
				do
				{
					eventHandler = _parameterValueChanged;
					eventHandlerPrev = eventHandler;
					var newEventHandler = (DeviceParameterValueChanged) Delegate.Combine(eventHandler, value);
					eventHandlerNext = Interlocked.CompareExchange(ref _parameterValueChanged, newEventHandler, eventHandler);
				}
				while (eventHandlerNext != eventHandlerPrev);
			}
			remove
			{
				DeviceParameterValueChanged eventHandler;
				DeviceParameterValueChanged eventHandlerPrev;
				// ReSharper disable once JoinDeclarationAndInitializer
				DeviceParameterValueChanged eventHandlerNext;
				do
				{
					eventHandler = _parameterValueChanged;
					eventHandlerPrev = eventHandler;
					// Same retry scheme as add; removing a handler that was never added leaves the
					// list as it was.
					var newEventHandler = (DeviceParameterValueChanged) Delegate.Remove(eventHandler, value);
					eventHandlerNext = Interlocked.CompareExchange(ref _parameterValueChanged, newEventHandler, eventHandler);
				}
				while (eventHandlerNext != eventHandlerPrev);
			}
		}

		public void ValidateInput()
		{
			// Empty text is rejected before the parameter is touched.
			if (string.IsNullOrEmpty(InputControl.Text))
			{
				ErrorLabel.Content = @"Enter value";
				ErrorLabel.Visibility = Visibility.Visible;
				return;
			}
			ErrorLabel.Visibility = Visibility.Collapsed;

			try
			{
				_parameter.ValueAsString = InputControl.Text;
				// Writing the parameter's own string back shows the form it actually stored.
				InputControl.Text =	_parameter.ValueAsString;
				OnParameterValueChanged(_parameter);
			}
			catch (ArgumentOutOfRangeException)
			{
				// This handler comes before the ArgumentException one because
				// ArgumentOutOfRangeException derives from it; other exception types propagate.
				ErrorLabel.Content = @"Out of range";
				ErrorLabel.Visibility= Visibility.Visible;
			}
			catch (ArgumentException)
			{
				ErrorLabel.Content = @"Invalid value";
				ErrorLabel.Visibility = Visibility.Visible;
			}
		}

		#region Events Handlers

		void SettingControl_LostFocus(object sender, RoutedEventArgs e)
		{
				ValidateInput();
		}

		private void TextBoxSettingControl_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				ValidateInput();
				LabelControl.Focus();
			}
		}

		#endregion

		protected virtual void OnParameterValueChanged(IDeviceParameter parameter)
		{
			// The local copy keeps a concurrent unsubscribe from nulling the delegate between the
			// check and the call.
			DeviceParameterValueChanged eventHandler = _parameterValueChanged;
			eventHandler?.Invoke(parameter);
		}
	}
}
