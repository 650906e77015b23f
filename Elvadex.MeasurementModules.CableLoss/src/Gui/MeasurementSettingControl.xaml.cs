/*
 * A WPF control that shows and edits the settings of a cable-loss measurement. Assigning
 * MeasurementImpl fills the child editors: the device-under-test selector, the frequency range and
 * segments, the protective attenuator factor and the device parameter panel. An initialization
 * flag makes selection handling ignore changes while that happens. Picking a device under test
 * afterwards updates the measurement info, renames the second position's data and raises
 * DeviceUnderTestChanged. Edits in the device parameter panel are passed on through
 * ParameterValueChanged.
 */
namespace Elvadex.MeasurementModules.CableLoss.Gui
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Elvadex.Common;
    using Elvadex.Hardware.Drivers.Parameter.Base;
    using Elvadex.MeasurementLogic.Devices;
    using Elvadex.MeasurementLogic.Parameters;

    /// <summary>
    /// Interaction logic for MeasurementSettingPanel.xaml
    /// </summary>
    public partial class MeasurementSettingControl : UserControl
    {
        #region Instance variables and properties

        /// <summary>
        /// Null until the MeasurementImpl setter runs, and MeasurementSettings returns null while
        /// it is.
        /// </summary>
        private CableLossImpl measurementImpl;
        /// <summary>
        /// True only while the MeasurementImpl setter fills the editors, so
        /// DeviceUnderTestControlSelectionChanged ignores selection changes raised during that
        /// setup.
        /// </summary>
        private bool initialization;

        public CableLossImpl MeasurementImpl
        {
            get { return measurementImpl; }
            set
            {
                measurementImpl = value;
                initialization = true;
                DeviceUnderTestControl.DevicesUnderTest = this.MeasurementSettings.DevicesUnderTest;
                DeviceUnderTestControl.DeviceUnderTestComboBox.SelectionChanged += DeviceUnderTestControlSelectionChanged;

                FrequencyRangeControl.Parameter = measurementImpl.MeasurementLogic.MeasurementSettings.FrequencyRange;
                // Existing editors are removed before the new one is added, so assigning
                // MeasurementImpl again replaces the editors instead of stacking them.
                FrequencySegmentsControl.RemoveControls();
                FrequencySegmentsControl.AddControl(new ModuleController.FrequencySegmentsEditingHandler<MeasurementSettings>(measurementImpl.MeasurementLogic, null));

                ProtectiveAttenuatorControl.RemoveControls();
                ProtectiveAttenuatorControl.AddControl(new ModuleController.FactorDataEditingHandler("Protective attenuator factor", (Elvadex.MeasurementLogic.Data.FactorData)null, this.MeasurementSettings.ProtectiveAttenuatorFactor, (string)null));
                ProtectiveAttenuatorControl.ToolTip = "Considered only for reference measurement \n(direct connection of generator to receiver)";

                // Parameters come back grouped by a string key per device, and AddParameters lays
                // them out in DeviceSettingsPanel.
                var parameters = this.MeasurementSettings.GetDeviceParameters((DevicesCombination)measurementImpl.Instruments);
                AddParameters(parameters);
                // Cleared last, so only selections made after setup update the measurement and
                // raise DeviceUnderTestChanged.
                initialization = false;
            }
        }

        public MeasurementSettings MeasurementSettings
        {
            get { return measurementImpl == null ? null : measurementImpl.MeasurementLogic.MeasurementSettings; }
        }

        public event DataChangedHandler<DeviceUnderTest> DeviceUnderTestChanged;

        public event DeviceParameterValueChanged ParameterValueChanged;

        #endregion

        #region Constructors

        public MeasurementSettingControl()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Instance Methods

        private void UpdateMeasurementInfo()
        {
            DeviceUnderTest deviceUnderTest = (DeviceUnderTest)DeviceUnderTestControl.DeviceUnderTestComboBox.SelectedItem;
            measurementImpl.UpdateMeasurementInfoAccordingDeviceUnderTest(deviceUnderTest);
        }

        private void DeviceUnderTestControlParameterValueChanged(IDeviceParameter parameter)
        {
            UpdateMeasurementInfo();
        }

        private void DeviceUnderTestControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.initialization)
            {
                // SelectedItem can be null, for example when the selection is cleared, and that
                // case is skipped.
                DeviceUnderTest deviceUnderTest = (DeviceUnderTest)DeviceUnderTestControl.DeviceUnderTestComboBox.SelectedItem;
                if (deviceUnderTest != null)
                {
                    measurementImpl.UpdateMeasurementInfoAccordingDeviceUnderTest(deviceUnderTest);
                    // Index 1 is the second position, whose name follows the device's ResultName,
                    // and the count check leaves data with one or no positions alone.
                    if (measurementImpl.MeasurementData.PositionsData.Count > 1)
                    {
                        measurementImpl.MeasurementData.PositionsData[1].Name = deviceUnderTest.ResultName;
                    }
                    OnDeviceUnderTestChanged(deviceUnderTest);
                }
            }
        }

        private void OnDeviceUnderTestChanged(DeviceUnderTest deviceUnderTest)
        {
            if (DeviceUnderTestChanged != null)
            {
                DeviceUnderTestChanged(deviceUnderTest);
            }
        }

        private void GeneratorParameterValueChanged(IDeviceParameter parameter)
        {
            OnParameterValueChanged(parameter);
        }

        private void AddParameters(Dictionary<string, ICollection<IDeviceParameter>> deviceParameters)
        {
            // GeneratorParameterValueChanged is passed as the callback for the parameter editors
            // built here, so their edits reach ParameterValueChanged.
            Elvadex.MeasurementModules.Gui.Utils.AddDevicesParameters(deviceParameters, this.DeviceSettingsPanel, GeneratorParameterValueChanged, null);
        }

        protected virtual void OnParameterValueChanged(IDeviceParameter parameter)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var handler = this.ParameterValueChanged;
            if (handler != null) handler(parameter);
        }

        #endregion
    }
}
