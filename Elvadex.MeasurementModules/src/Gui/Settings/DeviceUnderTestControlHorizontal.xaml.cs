/*
 * A WPF control that lists devices under test in a combo box and, for the chosen device, fills the
 * DeviceParameters panel with one setting control per parameter. The constructor builds a default
 * list with one instance of each device type. Assigning DevicesUnderTest refills the combo box and
 * restores the list's stored index, and the selection handler writes the combo box index back to
 * the list and rebuilds the parameter controls.
 */
using System.Windows;
using System.Windows.Controls;

using Daltalix.Common;

using Elvadex.Gui.Charting;

using Elvadex.MeasurementLogic;

using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers.Parameter;

using Elvadex.MeasurementLogic.Parameters;

using Elvadex.MeasurementModules.Gui.Settings;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Interaction logic for DeviceUnderTestControlHorizontal.xaml
    /// </summary>
    public partial class DeviceUnderTestControlHorizontal : UserControl
    {
        /// <summary>
        /// Backing list, read by the property and updated by the selection handler.
        /// </summary>
        private DeviceUnderTestList m_devicesUnderTest;

        public DeviceUnderTestControlHorizontal()
        {
            InitializeComponent();

            DeviceUnderTestList dut = new DeviceUnderTestList() ;

            dut.Add(new Cable("Attenuation"));
            dut.Add(new Attenuator("Attenuation"));
            dut.Add(new Amplifier("Gain"));
            dut.Add(new Antenna("Factor"));
            dut.Add(new FieldProbe(null));
            dut.Add(new Coupler("Attenuation"));
            dut.Add(new CoaxialDevice("Attenuation"));
            dut.Add(new CombGenerator(null));
            dut.Add(new CurrentProbe("Transfer Impedance"));
            dut.Add(new BCIProbe("Insertion Loss"));
            dut.Add(new LISN_Impedance("Impedance"));
            dut.Add(new LISN_Isolation("Isolation"));
            dut.Add(new LISN_VDF("VDF"));
            dut.Add(new Other("Attenuation"));

            DevicesUnderTest = dut;
        }

        public DeviceUnderTestList DevicesUnderTest
        {
            get { return m_devicesUnderTest; }
            set
            {
                m_devicesUnderTest = value;

                // Cleared before the null check so that a null list leaves the control empty as
                // well as collapsed.
                DeviceUnderTestComboBox.Items.Clear();

                if (value == null)
                {
                    Visibility = Visibility.Collapsed;
                    return;
                }
                Visibility = Visibility.Visible;

                foreach (DeviceUnderTest dut in m_devicesUnderTest)
                {
                    DeviceUnderTestComboBox.Items.Add(dut);
                }

                // After Clear the combo box has no selection; restoring the list's index lets the
                // selection handler rebuild the parameter panel for that device.
                DeviceUnderTestComboBox.SelectedIndex = value.SelectedIndex;
            }
        }

        public DeviceUnderTest Selected
        {
            get { return DevicesUnderTest.Selected; }
            // Reassigning the same list reruns the setter so the combo box shows the new
            // selection.
            set { DevicesUnderTest.Selected = value; DevicesUnderTest = m_devicesUnderTest; }
        }

        private void SelectionChanged(object o, SelectionChangedEventArgs x)
        {
            // Cleared first so that an index of -1 or a device without parameters leaves the panel
            // empty.
            DeviceParameters.Children.Clear();

            ComboBox combo = (ComboBox)o;

            if (combo.SelectedIndex == -1)
            {
                return;
            }

            // Keeps the list's index in step so a later reassignment restores this choice.
            m_devicesUnderTest.SelectedIndex = combo.SelectedIndex;

            DeviceUnderTest dut = (DeviceUnderTest) combo.SelectedValue ;

            if (dut.Parameters == null)
            {
                return;
            }

            foreach (IDeviceParameter parameter in dut.Parameters)
            {
                // A parameter with a non-empty PredefinedValues array gets a combo box; a null or
                // empty one gets a text box.
                if (parameter.PredefinedValues != null && parameter.PredefinedValues.Length > 0)
                {
                    DeviceParameters.Children.Add(new SettingControlComboBox(parameter));
                    continue;
                }

                DeviceParameters.Children.Add(new SettingControlTextBoxHorizontal(parameter));
            }
        }
    }
}
