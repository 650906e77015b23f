/*
 * Binds a measurement implementation's list of setups to a selection list. Choosing an entry
 * points each settings editor (frequency range, segments, antenna height, height scan, distance,
 * limits, protective attenuator, device and mast parameters) at the selected setup's settings.
 * Setting MeasurementImpl builds the list, and the selection handler does the rest. Edits are
 * reported through ParameterValueChanged and MeasurementSetupChanged. A successful edit in the
 * setup panel makes the implementation recalculate its results.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Elvadex.Common;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.Settings;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Setup;
using MeasurementSettings = Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings.MeasurementSettings;

namespace Elvadex.MeasurementModules.NSA_SAC.Gui
{
    public partial class MeasurementSettingControl : UserControl
    {
        /// <summary>
        /// Holds the implementation behind the MeasurementSettings property and every handler, so
        /// it must be set before any selection or edit handler runs.
        /// </summary>
        NSA_SACImpl _measurementImpl;
        bool _isSelectingSetup;

        public MeasurementSettingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The setter needs a non-null value, because it reads the setups straight away. Each
        /// assignment builds a new selection element with its own handler and puts it in place of
        /// the one already in EnviromentSelectionPanel.
        /// </summary>
        public NSA_SACImpl MeasurementImpl
        {
            get => _measurementImpl;
            set
            {
                _measurementImpl = value;
                _isSelectingSetup = true;
                var schemaElement = new EntrySelectionElement();
                foreach(var setup in _measurementImpl.MeasurementSetups.List)
                    schemaElement.AddEntry(new MeasurementSetupEditingHandler(setup));

                schemaElement.ListControl.SelectionChanged += (sender, args) =>
                {
                    // The handler is taken off while SelectedIndex changes, so switching setups
                    // does not run OnMeasurementSettingsChanged. Removing it before adding it back
                    // keeps a single subscription.
                    MeasurementSettings.SettingsChanged -= OnMeasurementSettingsChanged;
                    _measurementImpl.MeasurementSetups.SelectedIndex = schemaElement.ListControl.SelectedIndex;
                    MeasurementSettings.SettingsChanged += OnMeasurementSettingsChanged;
                    // The setup panel is rebuilt first, from the setup that has just been
                    // selected.
                    RefreshSetupSettingsPanel();

                    FrequencyRangeControl.Parameter = ((FrequencyScanMeasurementSettings)MeasurementSettings).FrequencyRange;
                    FrequencySegmentsControl.RemoveControls();
                    // The segment editor is removed and built again, so that it edits the settings
                    // of the new selection.
                    FrequencySegmentsControl.AddControl(new ModuleController.FrequencySegmentsEditingHandler<MeasurementSettings>(_measurementImpl.MeasurementLogic, null));
                    TransmitAntennaControl.Parameter = MeasurementSettings.TransmitAntennaHeightSettings;
                    HeightScanControl.Parameter = ((HeightScanMeasurementMeasurementSettings)MeasurementSettings).HeightScan;
                    TestDistanceControl.Parameter = ((FrequencyScanMeasurementSettings)MeasurementSettings).Distance;

                    // Copies the selected setup's name into the "Standard" value of the
                    // "Conditions" measurement info.
                    _measurementImpl.MeasurementInfo.GetCategoryData("Conditions").SetParameterValue("Standard", ((MeasurementSetup)_measurementImpl.MeasurementSetups.Selected).Name);
                    Dictionary<string, ICollection<IDeviceParameter>> deviceParameters = MeasurementSettings.GetDeviceParameters(((MeasurementModule)_measurementImpl).Instruments);
                    AddDevicesParameters(deviceParameters);
                    AddMastParameters(deviceParameters);

                    LimitsControl.RemoveControls();
                    LimitsControl.AddControl(new ModuleController.FactorDataEditingHandler("Limits", null, ((FrequencyScanMeasurementSettings)MeasurementSettings).Limits, null));
                    // Removing and then adding the handler stops it from piling up when the same
                    // setup is selected several times.
                    LimitsControl.EntryEditingFinished -= OnLimitsEditingFinished;
                    LimitsControl.EntryEditingFinished += OnLimitsEditingFinished;
                    ProtectiveAttenuatorControl.RemoveControls();
                    ProtectiveAttenuatorControl.AddControl(new ModuleController.FactorDataEditingHandler("Protective attenuator factor", null, ((FrequencyScanMeasurementSettings)MeasurementSettings).ProtectiveAttenuatorFactor, null));
                    ProtectiveAttenuatorControl.ToolTip = "Considered only for reference measurement \n(direct connection of generator to receiver)";

                    // The handler is copied to a local before the null check. Listeners receive
                    // the new selected index.
                    var handler = MeasurementSetupChanged;
                    if(handler == null) return;

                    handler(_measurementImpl.MeasurementSetups.SelectedIndex);
                };

                EnviromentSelectionPanel.Children.Clear();
                EnviromentSelectionPanel.Children.Add(schemaElement);
                // This runs after the SelectionChanged handler is attached, so if setting the
                // index raises that event, the editors are filled for the current setup.
                schemaElement.SelectedEntryIndex = _measurementImpl.MeasurementSetups.SelectedIndex;
                _isSelectingSetup = false;
            }
        }

        public event DataChangedHandler<int> MeasurementSetupChanged;

        public event DeviceParameterValueChanged ParameterValueChanged;

        /// <summary>
        /// Points only the range, antenna, height-scan and distance editors at the current
        /// settings, and leaves the limits and segments alone. Listeners are then raised with null,
        /// which names no single device parameter.
        /// </summary>
        private void OnMeasurementSettingsChanged(object value)
        {
            FrequencyRangeControl.Parameter = ((FrequencyScanMeasurementSettings)MeasurementSettings).FrequencyRange;
            TransmitAntennaControl.Parameter = MeasurementSettings.TransmitAntennaHeightSettings;
            HeightScanControl.Parameter = ((HeightScanMeasurementMeasurementSettings)MeasurementSettings).HeightScan;
            TestDistanceControl.Parameter = ((FrequencyScanMeasurementSettings)MeasurementSettings).Distance;
            var handler = ParameterValueChanged;
            if (handler != null)
                handler(null);
        }

        /// <summary>
        /// Forwards device and mast parameters to shared helpers, each wired to
        /// OnDeviceParameterValueChanged.
        /// </summary>
        private void AddDevicesParameters(Dictionary<string, ICollection<IDeviceParameter>> parameters)
        {
            Utils.AddDevicesParameters(parameters, TransmitterReceiverDevicesControl, OnDeviceParameterValueChanged);
        }

        private void AddMastParameters(Dictionary<string, ICollection<IDeviceParameter>> parameters)
        {
            Utils.AddMastParameters(parameters, MastSettingsPanel, OnDeviceParameterValueChanged);
        }

        /// <summary>
        /// Goes through the virtual raiser, so an override in a subclass also sees device parameter
        /// changes.
        /// </summary>
        private void OnDeviceParameterValueChanged(IDeviceParameter parameter)
        {
            OnParameterValueChanged(parameter);
        }

        /// <summary>
        /// Only elements that are EntryOpenControl get the editing-finished hook; all other
        /// elements are just shown.
        /// </summary>
        private void RefreshSetupSettingsPanel()
        {
            var elements =
                ((MeasurementSetup)_measurementImpl.MeasurementSetups.Selected).GetSettingsUiElements();
            MeasurementSetupSettingsPanel.Children.Clear();
            foreach(var element in elements)
            {
                MeasurementSetupSettingsPanel.Children.Add(element);
                var entryControl = element as EntryOpenControl;
                if(entryControl != null)
                {
                    entryControl.EntryEditingFinished -= OnSetupSettingEditingFinished;
                    entryControl.EntryEditingFinished += OnSetupSettingEditingFinished;
                }
            }
        }

        /// <summary>
        /// A finished limits edit is reported as a general change by passing null.
        /// </summary>
        private void OnLimitsEditingFinished(EntryActionHandler entry)
        {
            var handler = ParameterValueChanged;
            if(handler == null) return;

            handler(null);
        }

        /// <summary>
        /// Results are recalculated only when the edit succeeded.
        /// </summary>
        private void OnSetupSettingEditingFinished(EntryActionHandler entry)
        {
            if(entry.isSuccess)
                _measurementImpl.RecalculateResults();
        }

        public MeasurementSettings MeasurementSettings
        {
            // Returns null until MeasurementImpl is set. Afterwards it reads through the logic
            // every time, so it follows the current selection.
            get => _measurementImpl == null ? null : _measurementImpl.MeasurementLogic.MeasurementSettings;
        }

        /// <summary>
        /// Raises ParameterValueChanged with the changed parameter, or does nothing if no listener
        /// is attached.
        /// </summary>
        protected virtual void OnParameterValueChanged(IDeviceParameter parameter)
        {
            var handler = ParameterValueChanged;
            if (handler == null) return;
            handler(parameter);
        }
    }
}
