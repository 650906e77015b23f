/*
 * Shows a DistanceRange as a titled pair of Start and Stop child controls and re-publishes their
 * value changes to outside listeners. The constructor routes each child's ParameterValueChanged
 * into a private handler, which raises StartFrequencyValueChanged or StopFrequencyValueChanged
 * with the same parameter. Assigning Parameter binds the children to the range's start and stop
 * sub-parameters.
 */
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Parameters;
using System;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Elvadex.MeasurementModules.Gui.Settings
{
	/// <summary>
	/// Interaction logic for DistanceRangeControl.xaml
	/// </summary>
	public partial class DistanceRangeControl : UserControl
	{
		private DistanceRange _parameter;
		
		public DistanceRangeControl()
		{
			InitializeComponent();

			// Wired once, so the forwarding keeps working across any number of later Parameter
			// assignments.
			StartControl.ParameterValueChanged += new DeviceParameterValueChanged(OnStartFrequencyValueChanged);
			StopControl.ParameterValueChanged += new DeviceParameterValueChanged(OnStopFrequencyValueChanged);
		}

		public DistanceRange Parameter
		{
			get { return _parameter; }
			set
			{
				_parameter = value;

				// Assigning null only clears the field; the children keep their previous
				// sub-parameters, labels and enabled state.
				if (_parameter != null)
				{
					StartControl.Parameter = _parameter.StartValueParameter;
					StopControl.Parameter = _parameter.StopValueParameter;

					StartControl.Label = "Start";
					StopControl.Label = "Stop";

					// The lock state is read only at assignment, so a later change to IsLocked
					// shows only after Parameter is assigned again.
					StartControl.IsEnabled = !_parameter.IsLocked;
					StopControl.IsEnabled = !_parameter.IsLocked;
				}
			}
		}
		
		public string Title
		{
			set
			{
				TitleControl.Text = value;
			}
		}

		private DeviceParameterValueChanged _startFrequencyValueChanged;
		public event DeviceParameterValueChanged StartFrequencyValueChanged
		{
			// The accessor retries the combine whenever another thread replaced the delegate
			// between the read and the compare-exchange, so concurrent subscriptions are not lost.
			add { DeviceParameterValueChanged handler, newHandler; do { handler = _startFrequencyValueChanged; newHandler = (DeviceParameterValueChanged)Delegate.Combine(handler, value); } while (handler != Interlocked.CompareExchange(ref _startFrequencyValueChanged, newHandler, handler)); }
			remove { DeviceParameterValueChanged handler, newHandler; do { handler = _startFrequencyValueChanged; newHandler = (DeviceParameterValueChanged)Delegate.Remove(handler, value); } while (handler != Interlocked.CompareExchange(ref _startFrequencyValueChanged, newHandler, handler)); }
		}

		private DeviceParameterValueChanged _stopFrequencyValueChanged;
		public event DeviceParameterValueChanged StopFrequencyValueChanged
		{
			add { DeviceParameterValueChanged handler, newHandler; do { handler = _stopFrequencyValueChanged; newHandler = (DeviceParameterValueChanged)Delegate.Combine(handler, value); } while (handler != Interlocked.CompareExchange(ref _stopFrequencyValueChanged, newHandler, handler)); }
			remove { DeviceParameterValueChanged handler, newHandler; do { handler = _stopFrequencyValueChanged; newHandler = (DeviceParameterValueChanged)Delegate.Remove(handler, value); } while (handler != Interlocked.CompareExchange(ref _stopFrequencyValueChanged, newHandler, handler)); }
		}

		private void OnStartFrequencyValueChanged(IDeviceParameter param)
		{
			// Copying to a local means a concurrent removal that leaves the field null cannot
			// cause a null invocation after the check.
			DeviceParameterValueChanged handler = _startFrequencyValueChanged;
			if (handler != null)
			{
				handler(param);
			}
		}
		private void OnStopFrequencyValueChanged(IDeviceParameter param)
		{
			DeviceParameterValueChanged handler = _stopFrequencyValueChanged;
			if (handler != null)
			{
				handler(param);
			}
		}
	}
}
