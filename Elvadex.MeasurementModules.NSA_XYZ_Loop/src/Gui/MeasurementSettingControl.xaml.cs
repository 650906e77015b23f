/*
 * Lets the user pick one of a measurement's setups and edit that setup's settings. Assigning
 * Measurement builds the setup selection list, and each selection change reconnects every settings
 * panel to the newly selected setup's settings. Successful edits in the setup-specific panel
 * trigger a recalculation of results. Edits to devices, limits and settings are passed on through
 * ParameterValueChanged. MeasurementSettings is read through the current measurement's logic, so
 * it is null until Measurement has been set.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Elvadex.Common;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.Gui.Settings;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Setup;

namespace Elvadex.MeasurementModules.NSA_XYZ_Loop.Gui
{
    /// <summary>
    /// Interaction logic for MeasurementSettingPanel.xaml
    /// </summary>
    public partial class MeasurementSettingControl : UserControl
    {
        private Site_Insertion_Loss_Loop _measurement;
        private bool _measurementUpdating;
        /// <summary>
        /// Raised with the new selected setup index, after all panels have been rebuilt for that
        /// setup.
        /// </summary>
        public event Elvadex.Common.DataChangedHandler<int> MeasurementSetupChanged;

        public MeasurementSettingControl() : base()
        {
            InitializeComponent();
        }

        public Site_Insertion_Loss_Loop Measurement
        {
            get { return _measurement; }
            set
            {
                _measurement = value;

                EntrySelectionElement schemaElement = new EntrySelectionElement();

                foreach (Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Setup.MeasurementSetup measurementSetup in _measurement.MeasurementSetups.List)
                {
                    schemaElement.AddEntry(new MeasurementSetupEditingHandler(measurementSetup));
                }

                schemaElement.ListControl.SelectionChanged += (sender, args) =>
                {
                    // The unsubscribe runs before the index change and the subscribe runs after
                    // it, so the handler comes off the settings object returned before the switch
                    // and goes onto the one returned after it.
                    MeasurementSettings.SettingsChanged -= MeasurementSettings_SettingsChanged;
                    _measurement.MeasurementSetups.SelectedIndex = schemaElement.ListControl.SelectedIndex;
                    MeasurementSettings.SettingsChanged += MeasurementSettings_SettingsChanged;

                    // Replaces the setup-specific panel content before the shared controls below
                    // are pointed at the new settings.
                    UpdateParametersEditingHandlers();

                    FrequencyRangeControl.Parameter = MeasurementSettings.FrequencyRange;
                    // Segment, limit and attenuator handlers are created anew for each selection,
                    // so old controls are removed first to stop them from piling up.
                    FrequencySegmentsControl.RemoveControls();
                    FrequencySegmentsControl.AddControl(new ModuleController.FrequencySegmentsEditingHandler<Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings.MeasurementSettings>(_measurement.MeasurementLogic, null));
                    TestDistanceControl.Parameter = MeasurementSettings.Distance;
                    VolumeDiameterControl.Parameter = MeasurementSettings.Diameter;
                    AntennaHeightControl.Parameter = MeasurementSettings.AntennaHeightSettings;
                    // Stores the selected setup's name as the "Standard" value in the "Conditions"
                    // category of the measurement info.
                    _measurement.MeasurementInfo.GetCategoryData("Conditions").SetParameterValue("Standard", _measurement.MeasurementSetups.Selected.Name);

                    Dictionary<string, ICollection<IDeviceParameter>> instruments;

                    // Device parameters are derived from the current settings and the
                    // measurement's instruments, grouped under string keys.
                    instruments = MeasurementSettings.GetDeviceParameters(_measurement.Instruments);

                    AddDevicesParameters(instruments);

                    LimitsControl.RemoveControls();
                    LimitsControl.AddControl(new ModuleController.FactorDataEditingHandler("Limits", null, MeasurementSettings.Limits, null));
                    // Removing before adding keeps one subscription, even when the selection
                    // changes many times.
                    LimitsControl.EntryEditingFinished -= DeviceParameter_EditingFinished;
                    LimitsControl.EntryEditingFinished += DeviceParameter_EditingFinished;

                    ProtectiveAttenuatorControl.RemoveControls();
                    ProtectiveAttenuatorControl.AddControl(new ModuleController.FactorDataEditingHandler("Protective attenuator factor", null, MeasurementSettings.ProtectiveAttenuatorFactor, null));
                    ProtectiveAttenuatorControl.ToolTip = "Considered only for reference measurement \n(direct connection of generator to receiver)";

                    MeasurementSetupChanged?.Invoke(_measurement.MeasurementSetups.SelectedIndex);
                };

                // Any selection element from an earlier Measurement assignment is replaced.
                EnviromentSelectionPanel.Children.Clear();
                EnviromentSelectionPanel.Children.Add(schemaElement);

                // Set after the handler is attached and the element is added, so any selection
                // change this causes runs the handler.
                schemaElement.SelectedEntryIndex = _measurement.MeasurementSetups.SelectedIndex;
                _measurementUpdating = false;
            }
        }

        /// <summary>
        /// Passes null because limit edits are not tied to one device parameter.
        /// </summary>
        private void DeviceParameter_EditingFinished(EntryActionHandler o)
        {
            if (ParameterValueChanged != null)
                ParameterValueChanged(null);
        }

        /// <summary>
        /// Only the frequency range and distance controls are refreshed; other panels keep their
        /// current bindings until the next setup selection.
        /// </summary>
        private void MeasurementSettings_SettingsChanged(object o)
        {
            FrequencyRangeControl.Parameter = MeasurementSettings.FrequencyRange;
            TestDistanceControl.Parameter = MeasurementSettings.Distance;

            if (ParameterValueChanged != null)
                ParameterValueChanged(null);
        }

        private void UpdateParametersEditingHandlers()
        {
            // Casts to this module's MeasurementSetup to get its settings UI elements.
            List<UIElement> entryItems = ((Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Setup.MeasurementSetup)Measurement.MeasurementSetups.Selected).GetSettingsUiElements();

            MeasurementSetupSettingsPanel.Children.Clear();

            foreach (UIElement entryItem in entryItems)
            {
                MeasurementSetupSettingsPanel.Children.Add(entryItem);

                EntryOpenControl entryControl = entryItem as EntryOpenControl;
                // Elements that are not EntryOpenControl are shown but raise no editing events
                // here.
                if (entryControl == null) continue;

                // Unsubscribing first prevents duplicate handlers if the setup returns the same
                // element instances again.
                entryControl.EntryEditingFinished -= MeasurementSetupSettingsPanel_EditingFinished;
                entryControl.EntryEditingFinished += MeasurementSetupSettingsPanel_EditingFinished;
            }
        }

        private void MeasurementSetupSettingsPanel_EditingFinished(EntryActionHandler o)
        {
            // Failed or cancelled edits leave the results as they are.
            if (o.isSuccess)
                Measurement.RecalculateResults();
        }

        public Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings.MeasurementSettings MeasurementSettings
        {
            get { if (_measurement != null) return _measurement.MeasurementLogic.MeasurementSettings; return null; }
        }

        public event DeviceParameterValueChanged ParameterValueChanged;

        private void AddDevicesParameters(Dictionary<string, ICollection<IDeviceParameter>> instruments)
        {
            // OnParameterValueChanged is given as the callback, so device edits are passed on with
            // the parameter that was edited.
            Elvadex.MeasurementModules.Gui.Utils.AddDevicesParameters(instruments, TransmitterReceiverDevicesControl, OnParameterValueChanged, (Dictionary<string, string>)null);
        }

        /// <summary>
        /// Virtual so derived controls can intercept device parameter changes before subscribers
        /// see them.
        /// </summary>
        protected virtual void OnParameterValueChanged(IDeviceParameter parameter)
        {
            if (ParameterValueChanged != null)
                ParameterValueChanged(parameter);
        }
    }
}
