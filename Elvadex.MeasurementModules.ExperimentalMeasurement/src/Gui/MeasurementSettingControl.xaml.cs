/*
 * A WPF user control that binds the experimental measurement module's settings to its editing
 * sub-controls. Assigning MeasurementImpl is the entry point: it clears and refills every
 * frequency segment, factor and limit editor and hooks up their events. Successful antenna or
 * cable factor edits make the module recalculate results. Limit edits raise ParameterValueChanged
 * with null, while device and mast parameter edits raise it with the changed parameter. Choosing a
 * device under test writes its name into the module's measurement info.
 */
using Elvadex.Common;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.Settings;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic;
using System;
using System.Windows;
using System.Windows.Controls;
using Elvadex.MeasurementLogic.Devices;

namespace Elvadex.MeasurementModules.ExperimentalMeasurement.Gui
{
	/// <summary>
	/// Interaction logic for MeasurementSettingPanel.xaml
	/// </summary>
	public partial class MeasurementSettingControl : UserControl
	{
		public MeasurementSettingControl()
		{
			InitializeComponent();
		}

		#region Measurement module

		private ExperimentalMeasurementImpl mMeasurementImpl;

		public ExperimentalMeasurementImpl MeasurementImpl
		{
			get => mMeasurementImpl;
			// The backing field is set first because MeasurementSettings is read through it; the
			// value must be non-null, since the settings are dereferenced right away.
			set
			{
				mMeasurementImpl = value;

				DeviceUnderTestControl.DevicesUnderTest = MeasurementSettings.DevicesUnderTest;
				DeviceUnderTestControl.DeviceUnderTestComboBox.SelectionChanged += ComboBox_SelectionChanged;

				FrequencyRangeControl.Parameter = MeasurementSettings.FrequencyRange;
				Distance.Parameter = MeasurementSettings.Distance;
				HeightScanControl.Parameter = MeasurementSettings.HeightScan;

				// Clearing before adding makes a later reassignment replace the editors rather
				// than append a second set.
				FrequencySegmentsControl.RemoveControls();
				FrequencySegmentsControl.AddControl(new ModuleController.FrequencySegmentsEditingHandler<MeasurementSettings>(mMeasurementImpl.MeasurementLogic, null));

				ReceiveAntennaFactorControl.RemoveControls();
				// Unsubscribing before subscribing keeps one handler attached however often the
				// setter runs.
				ReceiveAntennaFactorControl.EntryEditingFinished -= FactorEntryEditingFinished;
				ReceiveAntennaFactorControl.EntryEditingFinished += FactorEntryEditingFinished;
				ReceiveAntennaFactorControl.AddControl(new ModuleController.FactorDataEditingHandler("Receive antenna factor", null, MeasurementSettings.ReceiveAntennaFactor, null));
				ReceiveAntennaFactorControl.ToolTip = "When Antenna factor is loaded the field strength will be calculated";

				CableLossControl.RemoveControls();
				CableLossControl.EntryEditingFinished -= FactorEntryEditingFinished;
				CableLossControl.EntryEditingFinished += FactorEntryEditingFinished;
				// One editor is added per existing cable loss entry, and the factory lets the
				// context menu create more; that menu is disabled while the settings are locked.
				foreach (FactorData factor in MeasurementSettings.CableLossFactor)
					CableLossControl.AddControl(new ModuleController.FactorDataEditingHandler("Cable loss factor", factor, MeasurementSettings.CableLossFactor, null));
				CableLossControl.ActionHandlerFactory = new ModuleController.FactorDataEditingHandlerFactory("Cable loss factor", MeasurementSettings.CableLossFactor, null);
				CableLossControl.ContextMenuEnabled = !MeasurementSettings.IsLocked;
				CableLossControl.ToolTip = "Loss of receive cable, only used for field strength calculation \nin connection with loaded antenna factor";

				ProtectiveAttenuatorControl.RemoveControls();
				// The cast requires the settings to be FrequencyScanMeasurementSettings and throws
				// InvalidCastException otherwise.
				ProtectiveAttenuatorControl.AddControl(new ModuleController.FactorDataEditingHandler("Protective attenuator factor", null, ((FrequencyScanMeasurementSettings)MeasurementSettings).ProtectiveAttenuatorFactor, null));
				ProtectiveAttenuatorControl.ToolTip = "Considered only for reference measurement \n(direct connection of generator to receiver)";

				ResultLimitsControl.RemoveControls();
				ResultLimitsControl.AddControl(new ModuleController.FactorDataEditingHandler("Result Limits", null, MeasurementSettings.LimitsLevel, null));
				ResultLimitsControl.EntryEditingFinished -= EntryEditingFinished;
				ResultLimitsControl.EntryEditingFinished += EntryEditingFinished;

				FieldStrengthLimitsControl.RemoveControls();
				FieldStrengthLimitsControl.AddControl(new ModuleController.FactorDataEditingHandler("Field Strength Limits", null, MeasurementSettings.LimitsFieldStrength, null));
				FieldStrengthLimitsControl.EntryEditingFinished -= EntryEditingFinished;
				FieldStrengthLimitsControl.EntryEditingFinished += EntryEditingFinished;

				DeviationLimitsControl.RemoveControls();
				DeviationLimitsControl.AddControl(new ModuleController.FactorDataEditingHandler("Deviation Limits", null, MeasurementSettings.LimitsDeviation, null));
				DeviationLimitsControl.EntryEditingFinished -= EntryEditingFinished;
				DeviationLimitsControl.EntryEditingFinished += EntryEditingFinished;

				// Parameters are gathered for the module's instruments and split into two panels:
				// transmitter/receiver devices and mast. Edits in either panel are forwarded
				// through OnParameterValueChanged.
				var deviceParameters = ((Elvadex.MeasurementLogic.Settings.MeasurementSettings)MeasurementSettings).GetDeviceParameters(mMeasurementImpl.Instruments);
				Elvadex.MeasurementModules.Gui.Utils.AddDevicesParameters(deviceParameters, TransmitterReceiverDevicesControl, parameter => { OnParameterValueChanged(parameter); }, null);
				Elvadex.MeasurementModules.Gui.Utils.AddMastParameters(deviceParameters, MastSettingsPanel, parameter => { OnParameterValueChanged(parameter); }, Array.Empty<string>());

				mSilentMode = false;
			}
		}

		/// <summary>
		/// While true, device combo selection changes are ignored.
		/// </summary>
		private bool mSilentMode = false;
		/// <summary>
		/// Copies the selected item's text into the "Device" parameter of the "Device" category; a
		/// null selection, for example after the list is cleared, changes nothing.
		/// </summary>
		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (mSilentMode)
				return;
			var selectedItem = DeviceUnderTestControl.DeviceUnderTestComboBox.SelectedItem;
			if (selectedItem != null)
				mMeasurementImpl.MeasurementInfo.GetCategoryData("Device").SetParameterValue("Device", selectedItem.ToString());
		}

		/// <summary>
		/// Null until MeasurementImpl is assigned.
		/// </summary>
		public MeasurementSettings MeasurementSettings => mMeasurementImpl?.MeasurementLogic.MeasurementSettings;

		public event DeviceParameterValueChanged ParameterValueChanged;

		protected virtual void OnParameterValueChanged(IDeviceParameter parameter)
		{
			// Copying the delegate to a local first keeps the null check and the call on the same
			// instance, even if a subscriber detaches in between.
			var parameterValueChanged = ParameterValueChanged;
			if (parameterValueChanged != null)
				parameterValueChanged(parameter);
		}

		#endregion

		/// <summary>
		/// Only a successful edit triggers recalculation, so a cancelled or rejected factor entry
		/// leaves the results as they were.
		/// </summary>
		private void FactorEntryEditingFinished(EntryActionHandler obj)
		{
			if (obj.isSuccess)
				mMeasurementImpl.RecalculateResults();
		}

		/// <summary>
		/// The null argument tells listeners that limits changed rather than a particular device
		/// parameter.
		/// </summary>
		private void EntryEditingFinished(EntryActionHandler obj)
		{
			var parameterValueChanged = ParameterValueChanged;
			if (parameterValueChanged != null)
				parameterValueChanged(null);
		}
	}
}
