/*
 * A WPF user control that lets the user pick a device type, then a device of that type, and edit
 * the parameters of the chosen device. Assigning DevicesUnderTestDictionary fills the type combo,
 * and selecting its stored type cascades into the device combo and then into the parameter
 * editors. Choosing a device records it as the list's selection, may carry the serial number over
 * from the previous device, and raises SelectedDeviceChanged. Edits made in any parameter editor
 * are forwarded through ParameterValueChanged. The dictionary must be assigned before
 * DevicesUnderTestList or the device-name handlers are used, since they read it without a null
 * check.
 */
using Elvadex.Common;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Parameters;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using SettingControl = System.Windows.Controls.UserControl;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Interaction logic for DeviceUnderTestWithTypeSelectionControl.xaml
    /// </summary>
    public partial class DeviceUnderTestWithTypeSelectionControl : UserControl
    {
        #region Fields
        /// <summary>
        /// Backing delegate for ParameterValueChanged; every parameter editor built in
        /// _showDeviceParameters reports its changes through it.
        /// </summary>
        private DeviceParameterValueChanged _parameterValueChanged;
        /// <summary>
        /// Backing delegate for SelectedDeviceChanged, raised after a device is chosen or its name
        /// is committed.
        /// </summary>
        private DataChangedHandler<DeviceUnderTest> _dataChanged;
        private DeviceUnderTestListDictionary _dictionaryDUT;
        /// <summary>
        /// True only while the control clears the combo items itself, so both SelectionChanged
        /// handlers ignore the events that clearing raises.
        /// </summary>
        private bool _selectionChanged = false;
        #endregion

        #region Events
        /// <summary>
        /// Add and remove update the backing delegate without a lock: they read it, build the
        /// combined or reduced delegate, and swap it in only if the field still holds what was
        /// read, retrying otherwise.
        /// </summary>
        public event DeviceParameterValueChanged ParameterValueChanged
        {
            add
            {
                DeviceParameterValueChanged saveHandler;
                DeviceParameterValueChanged tempHandler = _parameterValueChanged;

                do
                {
                    saveHandler = tempHandler;
                    // CompareExchange returns the value it found; if another thread changed the
                    // field meanwhile, that differs from saveHandler and the loop retries with the
                    // newer delegate.
                    tempHandler = (DeviceParameterValueChanged)System.Threading.Interlocked.CompareExchange(ref _parameterValueChanged, (DeviceParameterValueChanged) Delegate.Combine(saveHandler, value), saveHandler);
                }
                while (tempHandler != saveHandler);
            }
            remove
            {
                DeviceParameterValueChanged saveHandler;
                DeviceParameterValueChanged tempHandler = _parameterValueChanged;

                do
                {
                    saveHandler = tempHandler;
                    tempHandler = (DeviceParameterValueChanged)System.Threading.Interlocked.CompareExchange(ref _parameterValueChanged, (DeviceParameterValueChanged)Delegate.Remove(saveHandler, value), saveHandler);
                }
                while (tempHandler != saveHandler);
            }
        }
        /// <summary>
        /// Uses the same compare-and-retry scheme as ParameterValueChanged.
        /// </summary>
        public event DataChangedHandler<DeviceUnderTest> SelectedDeviceChanged
        {
            add
            {
                DataChangedHandler<DeviceUnderTest> saveHandler;
                DataChangedHandler<DeviceUnderTest> tempHandler = _dataChanged;

                do
                {
                    saveHandler = tempHandler;
                    tempHandler = (DataChangedHandler<DeviceUnderTest>)System.Threading.Interlocked.CompareExchange(ref _dataChanged, (DataChangedHandler<DeviceUnderTest>)Delegate.Combine(saveHandler, value), saveHandler);
                }
                while (tempHandler != saveHandler);
            }
            remove
            {
                DataChangedHandler<DeviceUnderTest> saveHandler;
                DataChangedHandler<DeviceUnderTest> tempHandler = _dataChanged;

                do
                {
                    saveHandler = tempHandler;
                    tempHandler = (DataChangedHandler<DeviceUnderTest>)System.Threading.Interlocked.CompareExchange(ref _dataChanged, (DataChangedHandler<DeviceUnderTest>)Delegate.Remove(saveHandler, value), saveHandler);
                }
                while (tempHandler != saveHandler);
            }
        }
        #endregion

        #region Constructors
        public DeviceUnderTestWithTypeSelectionControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties
        public string Title
        {
            get
            {
                return TitleControl.Text;
            }
            set
            {
                TitleControl.Text = value;
            }
        }
        public DeviceUnderTestListDictionary DevicesUnderTestDictionary
        {
            get
            {
                return _dictionaryDUT;
            }
            set
            {
                // A null dictionary collapses the control; any other value rebuilds both combos
                // from scratch.
                _dictionaryDUT = value;

                _selectionChanged = true;

                DeviceTypeComboBox.Items.Clear();
                DeviceComboBox.Items.Clear();

                _selectionChanged = false;

                if (_dictionaryDUT == null)
                {
                    Visibility = System.Windows.Visibility.Collapsed;

                    return;
                }

                Visibility = System.Windows.Visibility.Visible;

                // The type combo holds only the type names, the first item of each pair, so
                // SelectedValue on it is a string.
                foreach (Tuple<string, DeviceUnderTestList> pair in _dictionaryDUT)
                    DeviceTypeComboBox.Items.Add(pair.Item1 as object);

                // This selection is made with the flag already false, so
                // DeviceTypeComboBox_SelectionChanged runs and fills the device combo for this
                // type. If the name matches no item, nothing is selected and the device combo
                // stays empty.
                DeviceTypeComboBox.SelectedValue = _dictionaryDUT.SelectedDeviceType;

                // A locked dictionary still shows its selection, but neither combo can be changed.
                DeviceTypeComboBox.IsEnabled = !_dictionaryDUT.IsLocked;
                DeviceComboBox.IsEnabled = !_dictionaryDUT.IsLocked;
            }
        }
        /// <summary>
        /// Reads the dictionary without a null check, so it requires DevicesUnderTestDictionary to
        /// have been set to a non-null value.
        /// </summary>
        public DeviceUnderTestList DevicesUnderTestList
        {
            get
            {
                return _dictionaryDUT.SelectedDeviceUnderTestList;
            }
        }
        #endregion

        #region Private methods
        private void DeviceTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_selectionChanged)
                return;

            DeviceComboBox.Items.Clear();
            // The device list of another type may have no selection, so the previous device's
            // fields are removed here rather than when the device combo loses its selection
            // (typing a new name in the editable combo also does that).
            _showDeviceParameters(null);

            if (_dictionaryDUT == null)
                return;

            // The type is stored first, then SelectedDeviceUnderTestList is read from the
            // dictionary to fill the device combo.
            _dictionaryDUT.SelectedDeviceType = DeviceTypeComboBox.SelectedValue.ToString();

            if (_dictionaryDUT.SelectedDeviceUnderTestList == null)
                return;

            foreach (DeviceUnderTest it in _dictionaryDUT.SelectedDeviceUnderTestList)
                DeviceComboBox.Items.Add(it);
            // Setting the index raises DeviceComboBox_SelectionChanged, which shows that device's
            // parameters; an index of -1 selects nothing and leaves the panel empty.
            DeviceComboBox.SelectedIndex = _dictionaryDUT.SelectedDeviceUnderTestList.SelectedIndex;
        }
        private void DeviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_selectionChanged)
                return;

            // SelectedValue is null when the selection is cleared, for example when a new name is
            // typed, and the handler then changes nothing.
            DeviceUnderTest dut = (DeviceUnderTest)((ComboBox)sender).SelectedValue;
            if (dut == null)
                return;

            DeviceComboBox.ToolTip = dut.Name;

            // The previous device's serial number is read before the selection is replaced.
            DeviceUnderTest previous = _dictionaryDUT.SelectedDeviceUnderTestList.Selected;

            IDeviceParameter previousSn = null;
            if (previous != null)
                previousSn = previous.GetParameter("SN");

            string SN = null;
            if (previousSn != null)
                SN = previousSn.ValueAsString;

            IDeviceParameter sn = dut.GetParameter("SN");

            // The old number is copied only into an empty SN of the new device. If the previous SN
            // is "A12", a new device with an empty SN gets "A12", while one whose SN is "B7" keeps
            // "B7".
            if (!string.IsNullOrEmpty(SN) && (sn != null) && string.IsNullOrEmpty(sn.ValueAsString))
                sn.ValueAsString = SN;

            // Stored before the parameters are shown and the event is raised, so handlers reading
            // Selected see the new device.
            _dictionaryDUT.SelectedDeviceUnderTestList.Selected = dut;

            _showDeviceParameters(dut);

            if (_dataChanged != null)
                _dataChanged(_dictionaryDUT.SelectedDeviceUnderTestList.Selected);
        }
        /// <summary>
        /// Rebuilds the parameter panel: a combo editor for parameters with predefined values, a
        /// text editor for all others. A null device or null Parameters leaves the panel empty.
        /// </summary>
        private void _showDeviceParameters(DeviceUnderTest dut)
        {
            DeviceParameters.Children.Clear();
            if (dut == null)
                return;
            if (dut.Parameters == null)
                return;
            foreach (IDeviceParameter it in dut.Parameters)
            {
                //Контрол для показа параметра
                bool hasPredefinedValues = it.PredefinedValues != null && it.PredefinedValues.Length != 0;
                SettingControl sc = (!hasPredefinedValues ? (SettingControl) new SettingControlTextBox(it) : new SettingControlComboBox(it) );
                // The variable is typed as UserControl, so it is cast back to its concrete type to
                // subscribe to ParameterValueChanged.
                if(hasPredefinedValues)
                    ((SettingControlComboBox)sc).ParameterValueChanged += _parameterValueChanged_Event;
                else
                    ((SettingControlTextBox)sc).ParameterValueChanged += _parameterValueChanged_Event;
                DeviceParameters.Children.Add(sc);
            }
        }
        private void _parameterValueChanged_Event(IDeviceParameter o)
        {
            // Copied to a local so a handler removed on another thread between the check and the
            // call cannot leave a null delegate to invoke.
            DeviceParameterValueChanged handler = _parameterValueChanged;
            if (handler != null)
                handler(o);
        }
        private void DeviceComboBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            _finishInputDeviceName();
        }
        /// <summary>
        /// Commits the text typed in the editable combo as the name of the selected device. With no
        /// selection the text is dropped, but SelectedDeviceChanged is still raised, with null.
        /// </summary>
        private void _finishInputDeviceName()
        {
            if (_dictionaryDUT.SelectedDeviceUnderTestList.Selected != null)
                _dictionaryDUT.SelectedDeviceUnderTestList.Selected.Name = DeviceComboBox.Text;

            if (_dataChanged != null)
                _dataChanged(_dictionaryDUT.SelectedDeviceUnderTestList.Selected);
        }
        private void DeviceComboBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter commits the name the same way as leaving the combo, then moves focus to the
            // title control.
            if (e.Key == Key.Return)
            {
                _finishInputDeviceName();
                TitleControl.Focus();
            }
        }
        #endregion
    }
}
