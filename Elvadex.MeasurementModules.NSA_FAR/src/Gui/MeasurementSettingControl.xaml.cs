/*
 * A WPF settings panel that, once given the measurement implementation, lists its measurement
 * setups for selection and rebuilds every bound parameter control whenever the selected setup
 * changes. A selection writes the index back to the setups collection. It then moves the
 * settings-change subscription and refills the frequency, antenna, distance, diameter, segment,
 * limit and attenuator controls from the current MeasurementSettings. It also records the setup
 * name and lists the instruments' device parameters. Later edits are reported through
 * ParameterValueChanged, or trigger result recalculation for setup-specific entries. Setup
 * switches are reported through MeasurementSetupChanged with the new index.
 */
using Elvadex.Common;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.Settings;
using Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic.Settings;
using Elvadex.MeasurementModules.NSA_FAR.Measurement_Setup;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Elvadex.MeasurementModules.NSA_FAR.Gui
{
    public partial class MeasurementSettingControl : UserControl
    {
        /// <summary>
        /// Backing field for MeasurementImpl; it stays null until the setter runs, and
        /// MeasurementSettings returns null until then.
        /// </summary>
        private NSA_FARImpl impl;

        public MeasurementSettingControl()
        {
            InitializeComponent();
        }

        public NSA_FARImpl MeasurementImpl
        {
            get
            {
                return this.impl;
            }
            set
            {
                this.impl = value;
                // Entries are added in the order of MeasurementSetups.List, so a list index maps
                // straight onto MeasurementSetups.SelectedIndex in the handler below.
                EntrySelectionElement schemaElement = new EntrySelectionElement();
                foreach (MeasurementSetup measurementSetup in this.impl.MeasurementSetups.List)
                {
                    schemaElement.AddEntry(new MeasurementSetupEditingHandler(measurementSetup));
                }

                schemaElement.ListControl.SelectionChanged += (sender, args) =>
                    {
                        // The handler is removed from the settings object read before the index
                        // changes and added to the one read afterwards. If selecting a setup
                        // yields a different settings object, the subscription follows it; if not,
                        // there is still only one subscription.
                        this.MeasurementSettings.SettingsChanged -= this.measurementSettings_SettingsChanged;
                        this.impl.MeasurementSetups.SelectedIndex = schemaElement.ListControl.SelectedIndex;
                        this.MeasurementSettings.SettingsChanged += this.measurementSettings_SettingsChanged;
                        this.RefreshMeasurementSetupSetting();
                        this.FrequencyRangeControl.Parameter = this.MeasurementSettings.FrequencyRange;
                        this.FrequencySegmentsControl.RemoveControls();
                        // The segment editor is recreated on each selection instead of having a
                        // parameter reassigned like the controls around it.
                        this.FrequencySegmentsControl.AddControl(new ModuleController.FrequencySegmentsEditingHandler<MeasurementSettings>(this.impl.MeasurementLogic, null));
                        this.TransmitAntennaControl.Parameter = this.MeasurementSettings.TransmitAntennaHeightSettings;
                        this.TestDistanceControl.Parameter = this.MeasurementSettings.Distance;
                        this.VolumeDiameterControl.Parameter = this.MeasurementSettings.Diameter;
                        // Writes the selected setup's name as the "Standard" value of the
                        // "Conditions" category in the measurement info.
                        this.MeasurementImpl.MeasurementInfo.GetCategoryData("Conditions").SetParameterValue("Standard", this.impl.MeasurementSetups.Selected.Name);
                        Dictionary<string, ICollection<IDeviceParameter>> parameters = this.MeasurementSettings.GetDeviceParameters(this.impl.Instruments);
                        this.AddParameters(parameters);

                        this.LimitsControl.RemoveControls();
                        this.LimitsControl.AddControl(new ModuleController.FactorDataEditingHandler("Limits",
                            null,
                            this.MeasurementSettings.Limits));
                        // Remove-then-add keeps exactly one subscription however many times a
                        // setup is selected; the same pattern is used in
                        // RefreshMeasurementSetupSetting.
                        this.LimitsControl.EntryEditingFinished -= LimitsControl_EntryEditingFinished;
                        this.LimitsControl.EntryEditingFinished += LimitsControl_EntryEditingFinished;

                        this.ProtectiveAttenuatorControl.RemoveControls();
                        this.ProtectiveAttenuatorControl.AddControl(new ModuleController.FactorDataEditingHandler("Protective attenuator factor",
                             null,
                             this.MeasurementSettings.ProtectiveAttenuatorFactor));
                        this.ProtectiveAttenuatorControl.ToolTip = "Considered only for reference measurement \n(direct connection of generator to receiver)";
                        // Raised last, after all controls reflect the new setup, with the newly
                        // selected index.
                        if (this.measurementChanged != null)
                            this.measurementChanged.Invoke(this.impl.MeasurementSetups.SelectedIndex);
                    };

                this.EnviromentSelectionPanel.Children.Clear();
                this.EnviromentSelectionPanel.Children.Add(schemaElement);
                // The selection handler is attached before the initial index is applied. If
                // setting SelectedEntryIndex changes the list selection, the controls are filled
                // for the starting setup.
                schemaElement.SelectedEntryIndex = this.impl.MeasurementSetups.SelectedIndex;
                this.measurementSettingsAreChanging = false;
            }
        }

        private bool measurementSettingsAreChanging = false;

        /// <summary>
        /// Raised with null because a limit edit is not tied to any single device parameter.
        /// </summary>
        private void LimitsControl_EntryEditingFinished(EntryActionHandler obj)
        {
            var handler = this.ParameterValueChanged;
            if (handler == null) return;
            handler.Invoke(null);
        }

        /// <summary>
        /// Rebuilds the setup-specific panel from the selected setup's own UI elements. Only
        /// elements that are EntryOpenControl get hooked for recalculation; the rest are just
        /// displayed.
        /// </summary>
        private void RefreshMeasurementSetupSetting()
        {
            List<UIElement> elements = this.impl.MeasurementSetups.Selected.GetSettingsUiElements();
            this.MeasurementSetupSettingsPanel.Children.Clear();
            foreach (UIElement element in elements)
            {
                this.MeasurementSetupSettingsPanel.Children.Add(element);
                EntryOpenControl entryOpenControl = element as EntryOpenControl;
                if (entryOpenControl == null)
                    continue;
                entryOpenControl.EntryEditingFinished -= this.entryOpenControl_EntryEditingFinished;
                entryOpenControl.EntryEditingFinished += this.entryOpenControl_EntryEditingFinished;
            }
        }

        /// <summary>
        /// Results are recalculated only when the edit reports success; failed or cancelled edits
        /// leave them unchanged.
        /// </summary>
        private void entryOpenControl_EntryEditingFinished(EntryActionHandler obj)
        {
            if (obj.isSuccess)
                this.MeasurementImpl.RecalculateResults();
        }

        /// <summary>
        /// Reads through MeasurementImpl.MeasurementLogic on every access, so it always reflects
        /// the current logic's settings object and is null before MeasurementImpl is set.
        /// </summary>
        public MeasurementSettings MeasurementSettings
        {
            get
            {
                if (this.MeasurementImpl != null)
                    return this.MeasurementImpl.MeasurementLogic.MeasurementSettings;
                else
                    return null;
            }
        }

        public event DeviceParameterValueChanged ParameterValueChanged;
        private DataChangedHandler<int> measurementChanged;
        /// <summary>
        /// The add and remove accessors read the current delegate and build a combined or reduced
        /// copy. CompareExchange stores the copy only if the field still holds the value that was
        /// read, and retries otherwise, so concurrent subscribers cannot overwrite each other's
        /// changes.
        /// </summary>
        public event DataChangedHandler<int> MeasurementSetupChanged
        {
            add
            {
                DataChangedHandler<int> oldValue, value2;
                do
                {
                    oldValue = this.measurementChanged;
                    value2 = (DataChangedHandler<int>)System.Delegate.Combine(oldValue, value);
                }
                while (System.Threading.Interlocked.CompareExchange<DataChangedHandler<int>>(
                            ref this.measurementChanged, value2, oldValue) != oldValue);
            }
            remove
            {
                DataChangedHandler<int> oldValue, value2;
                do
                {
                    oldValue = this.measurementChanged;
                    value2 = (DataChangedHandler<int>)System.Delegate.Remove(oldValue, value);
                }
                while (System.Threading.Interlocked.CompareExchange<DataChangedHandler<int>>(
                            ref this.measurementChanged, value2, oldValue) != oldValue);
            }
        }
        /// <summary>
        /// Re-points only the four single-value controls at the current settings. Segments, limits
        /// and attenuator are rebuilt on setup selection, not here. It then notifies listeners with
        /// null as the parameter.
        /// </summary>
        private void measurementSettings_SettingsChanged(object settings)
        {
            this.FrequencyRangeControl.Parameter = this.MeasurementSettings.FrequencyRange;
            this.TransmitAntennaControl.Parameter = this.MeasurementSettings.TransmitAntennaHeightSettings;
            this.TestDistanceControl.Parameter = this.MeasurementSettings.Distance;
            this.VolumeDiameterControl.Parameter = this.MeasurementSettings.Diameter;
            var handler = this.ParameterValueChanged;
            if (handler == null) return;
            handler.Invoke(null);
        }

        /// <summary>
        /// Passes parameterValueChanged as the callback, so an edit to any listed device parameter
        /// ends up in OnParameterValueChanged with that parameter.
        /// </summary>
        private void AddParameters(Dictionary<string, ICollection<IDeviceParameter>> parameters)
        {
            Elvadex.MeasurementModules.Gui.Utils.AddDevicesParameters(parameters, this.TransmitterReceiverDevicesControl, this.parameterValueChanged);
        }

        private void parameterValueChanged(IDeviceParameter parameter)
        {
            this.OnParameterValueChanged(parameter);
        }

        /// <summary>
        /// The handler is copied to a local before the null check. A concurrent unsubscribe between
        /// the check and the call therefore cannot cause a null invocation. Derived classes can
        /// override this method to intercept device parameter changes.
        /// </summary>
        protected virtual void OnParameterValueChanged(IDeviceParameter parameter)
        {
            var handler = this.ParameterValueChanged;
            if (handler == null) return;
            handler.Invoke(parameter);
        }
    }
}
