/*
 * A WPF user control that lists the measurement setups of a SiteVSWRImpl. When a setup is picked,
 * it rebinds the frequency, distance, test-geometry, limits, transmitter/receiver and mast editors
 * to the current measurement settings. Assigning MeasurementImpl builds the selection list and
 * attaches the SelectionChanged handler that does this rebinding and then raises
 * MeasurementSetupChanged. Edits flow back out through ParameterValueChanged from device-parameter
 * callbacks, the limits editor and SettingsChanged. Finished edits in a setup's own settings
 * controls trigger RecalculateResults instead. MeasurementSettings is null until MeasurementImpl
 * has been set.
 */
namespace Elvadex.MeasurementModules.SiteVSWR.Gui
{
    using System.Windows.Controls;
    using Elvadex.Hardware.Drivers.Parameter.Base;
    using Elvadex.MeasurementModules.Gui;
    using Elvadex.MeasurementModules.Gui.Settings;
    using Elvadex.MeasurementLogic.Settings;
    using Elvadex.MeasurementLogic.Parameters;
    using Measurement_Setup;
    using System.CodeDom.Compiler;
    using System.Windows.Markup;
    using System.Windows;
    using System.Collections.Generic;
    using MeasurementSettings = Measurement_Logic.Settings.MeasurementSettings;
   
    public partial class MeasurementSettingControl
        : UserControl, IComponentConnector
    {
        /// <summary>
        /// Raised as the last step of each selection change, carrying the setup index just stored
        /// on MeasurementSetups.
        /// </summary>
        public event Common.DataChangedHandler<int> 
            MeasurementSetupChanged = null!;

        /// <summary>
        /// Assigned only by the MeasurementImpl setter; it is null before then, which is what
        /// MeasurementSettings checks.
        /// </summary>
        private SiteVSWRImpl _measurementImpl = null!;

        private bool _needsSettingsUpdate = false;

        public MeasurementSettingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each assignment builds a new selection element with one entry per setup, in list order.
        /// It then replaces whatever EnviromentSelectionPanel held before.
        /// </summary>
        public SiteVSWRImpl MeasurementImpl
        {
            get => _measurementImpl;
            set
            {
                _measurementImpl = value;

                EntrySelectionElement schemaElement =
                    new ();

                foreach (MeasurementSetup setup in _measurementImpl.MeasurementSetups.List)
                {
                    schemaElement.AddEntry(new MeasurementSetupEditingHandler(setup));
                }

                // SettingsChanged is detached before SelectedIndex changes and reattached
                // afterwards. Both reads of MeasurementSettings go through MeasurementLogic, so
                // the handler ends up on the settings object current after the switch. If that
                // object is unchanged, it is still subscribed only once.
                schemaElement.ListControl.SelectionChanged += (sender, args) =>
                {
                    ((MeasurementSettings?)MeasurementSettings)!.SettingsChanged -= SettingsChanged;

                    _measurementImpl.MeasurementSetups.SelectedIndex =
                        schemaElement.ListControl.SelectedIndex;

                    ((MeasurementSettings?)MeasurementSettings!).SettingsChanged += SettingsChanged;

                    UpdateMeasurementSetupSettings();

                    // The casts here and below require the current settings to be
                    // FrequencyScanMeasurementSettings and DistanceScanMeasurementSettings. A
                    // plain cast of another type throws InvalidCastException.
                    FrequencyRangeControl.Parameter =
                        (FrequencyRange)((MeasurementSettings?)MeasurementSettings)!.FrequencyRange;

                    // Clearing first leaves exactly one segment handler in each segments control
                    // per selection.
                    FrequencySegmentsControl.RemoveControls();

                    FrequencySegmentsControl.AddControl(new
                        ModuleController.FrequencySegmentsEditingHandler<MeasurementSettings>(_measurementImpl.MeasurementLogic, null));

                    DistanceRangeControl.Parameter = ((DistanceScanMeasurementSettings?) MeasurementSettings)!.ScanDistance;

                    ScanDistanceSegmentsControl.RemoveControls();

                    ScanDistanceSegmentsControl.
                        AddControl(new ScanDistanceSegmentsEditingHandler(MeasurementSettings));

                    TestDistanceControl.Parameter =
                        (IDeviceParameter)((MeasurementSettings?)MeasurementSettings)!.Distance;

                    TestDiameterControl.Parameter =
                        (IDeviceParameter)((MeasurementSettings?)MeasurementSettings)!.Diameter;

                    TestHeightControl.Parameter = (IDeviceParameter)((MeasurementSettings?)MeasurementSettings)!.Height;

                    // Records the selected setup's name as the "Standard" value of the
                    // "Conditions" category, which is assumed to exist.
                    MeasurementInfoCategoryData infoCategoryData =
                        _measurementImpl.MeasurementInfo.GetCategoryData("Conditions")!;

                    infoCategoryData.
                        SetParameterValue("Standard", _measurementImpl.MeasurementSetups.Selected!.Name);

                    // One parameter dictionary feeds both the transmitter/receiver and the mast
                    // panels, and each reports edits through OnParameterValueChanged.
                    Dictionary<string, ICollection<IDeviceParameter>> parameters =
                        ((FrequencyScanMeasurementSettings?) MeasurementSettings)!.GetDeviceParameters(_measurementImpl.Instruments);

                    AddTransmitterReceiverDeviceParameters(parameters);

                    AddMastSettings(parameters);

                    LimitsControl.RemoveControls();

                    LimitsControl.AddControl(new
                        ModuleController.FactorDataEditingHandler("Limits", null, ((FrequencyScanMeasurementSettings)MeasurementSettings).Limits, null));

                    // This handler is attached on every selection change, so removing it first
                    // keeps a single subscription.
                    LimitsControl.EntryEditingFinished -= RaiseParameterValueChanged;

                    LimitsControl.EntryEditingFinished += RaiseParameterValueChanged;

                    MeasurementSetupChanged?.Invoke(_measurementImpl.MeasurementSetups.SelectedIndex);
                };

                EnviromentSelectionPanel.Children.Clear();

                EnviromentSelectionPanel.Children.Add(schemaElement);

                // The SelectionChanged handler is attached before this index is applied to the
                // freshly built list.
                schemaElement.SelectedEntryIndex =
                    _measurementImpl.MeasurementSetups.SelectedIndex;

                _needsSettingsUpdate = false;
            }
        }

        /// <summary>
        /// Forwards every finished limits edit, successful or not, as ParameterValueChanged with a
        /// null parameter.
        /// </summary>
        private void RaiseParameterValueChanged(Common.EntryActionHandler args)
        {        
            ParameterValueChanged?.Invoke(null!);
        }

        /// <summary>
        /// Re-points only the range and test-geometry editors at the current settings values;
        /// segment, limit and device editors are left as they are.
        /// </summary>
        private void SettingsChanged(object? o)
        {
            FrequencyRangeControl.
                Parameter = (FrequencyRange)MeasurementSettings!.FrequencyRange;

            TestDistanceControl.
                Parameter = (IDeviceParameter)MeasurementSettings.Distance;

            TestDiameterControl.
                Parameter = (IDeviceParameter)MeasurementSettings.Diameter;

            TestHeightControl.
                Parameter = (IDeviceParameter)MeasurementSettings.Height;

            ParameterValueChanged?.Invoke(null!);
        }

        /// <summary>
        /// Replaces the panel contents with the selected setup's own UI elements and wires any
        /// EntryOpenControl among them.
        /// </summary>
        private void UpdateMeasurementSetupSettings()
        {
            List<UIElement> settingsList =
                _measurementImpl.MeasurementSetups
                    .Selected!.GetSettingsUiElements();

            MeasurementSetupSettingsPanel.Children.Clear();

            foreach (UIElement control in settingsList)
            {
                MeasurementSetupSettingsPanel.Children.Add(control);

                if (control is EntryOpenControl entryOpenControl)
                {
                    // Remove-then-add means a control added again on a later selection is not
                    // subscribed twice.
                    entryOpenControl.EntryEditingFinished -=
                        RaiseEntryControlFinished;

                    entryOpenControl.EntryEditingFinished +=
                        RaiseEntryControlFinished;
                }
            }
        }

        /// <summary>
        /// Only successful edits recalculate results; failed or cancelled ones are ignored.
        /// </summary>
        private void RaiseEntryControlFinished(Common.EntryActionHandler args)
        {
            if (args.isSuccess)
            {
                _measurementImpl.RecalculateResults();
            }
        }

        /// <summary>
        /// Not cached; each access reads through MeasurementLogic, so it follows whatever that
        /// object currently holds.
        /// </summary>
        public MeasurementSettings? MeasurementSettings =>
            _measurementImpl == null ?
                null : _measurementImpl.MeasurementLogic!.MeasurementSettings;

        public event DeviceParameterValueChanged? ParameterValueChanged;

        private void AddTransmitterReceiverDeviceParameters(
            Dictionary<string, ICollection<IDeviceParameter>> parameters)
        {
            Utils.AddDevicesParameters(
                parameters, TransmitterReceiverDevicesControl, OnParameterValueChanged);
        }

        private void AddMastSettings(
            Dictionary<string, ICollection<IDeviceParameter>> parameters)
        {
            Utils.AddMastParameters(parameters, MastSettingsPanel, OnParameterValueChanged);
        }

        /// <summary>
        /// Callback handed to the device and mast helpers; it forwards the edited parameter
        /// unchanged to ParameterValueChanged listeners.
        /// </summary>
        protected virtual void OnParameterValueChanged(IDeviceParameter parameter)
        {
            ParameterValueChanged?.Invoke(parameter);
        }

        /// <summary>
        /// List entry that opens a modal editor for the scan distance segments of the settings it
        /// was built with.
        /// </summary>
        public class ScanDistanceSegmentsEditingHandler
            : Common.EntryActionHandler
        {
            private readonly MeasurementSettings _measurementSettings;

            public ScanDistanceSegmentsEditingHandler(
                MeasurementSettings measurementSettings) : base()
            {
                _measurementSettings = 
                    measurementSettings;
            }

            public override void EditEntry()
            {
                DistanceSegmentsEditorWindow distanceSegmentEditorWindow =
                    new();

                distanceSegmentEditorWindow.Title = "Scan Distance Segments";

                distanceSegmentEditorWindow.Segments =
                    _measurementSettings.ScanDistanceSegments;

                // Setting Owner to the main window keeps the dialog in front of it while
                // ShowDialog blocks.
                distanceSegmentEditorWindow.Owner =
                    Application.Current.MainWindow;

                distanceSegmentEditorWindow.ShowDialog();

                // The segments are written back to the settings only when the dialog was not
                // cancelled.
                if (!distanceSegmentEditorWindow.IsCanceled)
                {
                    _measurementSettings.ScanDistanceSegments =
                        distanceSegmentEditorWindow.Segments;
                }
            }

            /// <summary>
            /// The entry is labelled with the Name of the current segments, so the label reflects
            /// any segments written back by EditEntry.
            /// </summary>
            public override string GetEntryName() =>
                _measurementSettings.ScanDistanceSegments.Name;
        }
    }
}
