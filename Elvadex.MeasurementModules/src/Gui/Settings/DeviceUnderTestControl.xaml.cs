/*
 * A WPF control that lets the user pick one device from a device list and edit that device's
 * parameters. Assigning DevicesUnderTest refills the combo box and selects the entry whose name
 * matches the list's Selected device. That selection raises the selection handler, which writes
 * the choice back to the list and rebuilds one editor per parameter. Edits from any current editor
 * are passed on through the ParameterValueChanged event.
 */
using System.Windows;
using System.Windows.Controls;

using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Parameters;
using SettingControl = System.Windows.Controls.UserControl;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Interaction logic for DeviceUnderTestControl.xaml
    /// </summary>
    public partial class DeviceUnderTestControl : UserControl
    {
        #region Private fields

        /// <summary>
        /// Backing delegate for ParameterValueChanged, combined and removed by the event accessors.
        /// </summary>
        private DeviceParameterValueChanged _paramValueChanged;

        private DeviceUnderTestList _devices;
        #endregion

        #region Events

        public event DeviceParameterValueChanged ParameterValueChanged
        {
            add => _paramValueChanged = (DeviceParameterValueChanged)System.Delegate.Combine(_paramValueChanged, value);

            remove => _paramValueChanged = (DeviceParameterValueChanged)System.Delegate.Remove(_paramValueChanged, value);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Starts with a Cable and an Attenuator so the control shows devices before a caller
        /// assigns its own list.
        /// </summary>
        public DeviceUnderTestControl()
        {
            InitializeComponent();
            var devices = new DeviceUnderTestList();
            devices.Add(new Cable("Attenuation"));
            devices.Add(new Attenuator("Attenuation"));
            DevicesUnderTest = devices;
        }

        #endregion

        #region Title

        public string Title
        {
            get => TitleControl.Text;
            set => TitleControl.Text = value;
        }

        #endregion

        #region DevicesUnderTest

        public DeviceUnderTestList DevicesUnderTest
        {
            get => _devices;
            set
            {
                _devices = value;

                // Cleared before the null check so a null list leaves no old items behind.
                DeviceUnderTestComboBox.Items.Clear();

                if (_devices == null)
                {
                    // A null list hides the whole control instead of showing an empty picker.
                    Visibility = Visibility.Collapsed;
                    return;
                }

                Visibility = Visibility.Visible;

                int selectedIdx = 0;
                int i = 0;
                foreach (var device in _devices)
                {
                    DeviceUnderTestComboBox.Items.Add(device);

                    // Matching is by Name. When no name matches, index 0 stays selected. When
                    // names repeat, the last match wins: with Cable, Attenuator and Selected named
                    // Attenuator, selectedIdx becomes 1.
                    if (_devices.Selected.Name == device.Name)
                        selectedIdx = i;
                    ++i;
                }

                DeviceUnderTestComboBox.SelectedIndex = selectedIdx;

                // A locked list shows its selection but does not let the user change it.
                DeviceUnderTestComboBox.IsEnabled = !this._devices.IsLocked;
            }
        }

        #endregion

        #region Event Handling

        private void DeviceUnderTestComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Editors are cleared first, so no editors stay on screen when the selection becomes
            // -1.
            DeviceParameters.Children.Clear();

            var cmb = (ComboBox)sender;

            // SelectedIndex is -1 while the items are cleared during a list assignment.
            if (cmb.SelectedIndex == -1)
                return;

            _devices.SelectedIndex = cmb.SelectedIndex;
            _devices.Selected = (DeviceUnderTest)cmb.SelectedValue;

            var dut = (DeviceUnderTest)cmb.SelectedValue;

            var deviceParameters = dut.Parameters;

            if (deviceParameters == null)
                return;

            foreach (var param in deviceParameters)
            {
                SettingControl cr;

                // Parameters with predefined values get a combo box, and all others get a
                // free-text box.
                if (param.PredefinedValues != null && param.PredefinedValues.Length > 0)
                {
                    var comboBox = new SettingControlComboBox(param);
                    comboBox.ParameterValueChanged += CrValueChanged;
                    cr = comboBox;
                }
                else
                {
                    var textbox = new SettingControlTextBox(param);
                    textbox.ParameterValueChanged += CrValueChanged;
                    cr = textbox;
                }

                DeviceParameters.Children.Add(cr);
            }
        }

        /// <summary>
        /// All editors share this handler, and the call is skipped when the event has no
        /// subscribers.
        /// </summary>
        private void CrValueChanged(IDeviceParameter parameter)
        {
            _paramValueChanged?.Invoke(parameter);
        }

        #endregion
    }
}
