/*
 * Lets the user pick a field probe for a parameter and then shows one editor per visible device
 * parameter of that probe's specification. Assigning SensorParameter fills the combo box and
 * selects the current value, which raises SelectionChanged. That handler writes the choice back to
 * the parameter and rebuilds the DeviceParameters panel. A null parameter hides the control.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers;



namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Interaction logic for FieldProbeSensorControl.xaml
    /// </summary>
    public partial class FieldProbeSensorControl : UserControl
    {
        private FieldProbeSpecsValueParameter param;

        public FieldProbeSensorControl()
        {
            InitializeComponent();
        }

        public FieldProbeSpecsValueParameter SensorParameter
        {
            get => param;
            set
            {
                param = value;
                // Clearing can raise SelectionChanged with index -1, which only empties the panel.
                ProbeComboBox.Items.Clear();
                if (param != null)
                {
                    Visibility = Visibility.Visible;
                    string[] probeFileNames = param.PredefinedValues;
                    foreach (string probeFileName in probeFileNames)
                        ProbeComboBox.Items.Add(probeFileName);

                    // If the current value is not among the predefined names, nothing is selected
                    // and the panel stays empty.
                    ProbeComboBox.SelectedItem = param.ValueAsString;
                }
                else
                {
                    Visibility = Visibility.Collapsed;
                }
            }
        }

        private void ProbeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DeviceParameters.Children.Clear();
            ComboBox combobox = (ComboBox)sender;
            // Returning here keeps param untouched when nothing is selected, including when param
            // is null.
            if (combobox.SelectedIndex == -1)
                return;

            param.ValueAsString = (string)combobox.SelectedItem;
            // The value is read after writing the chosen name, so it reflects the newly picked
            // probe.
            FieldProbeSpecification probespec = (FieldProbeSpecification)param.Magnitude.Value;
            if (probespec.DeviceParameters == null)
                return;

            foreach (KeyValuePair<string, IDeviceParameter> item in ((Elvadex.Hardware.Drivers.Parameter.Base.DeviceParameters)probespec.DeviceParameters).Parameters)
            {
                IDeviceParameter parameter = item.Value;

                if (!parameter.IsVisible)
                    continue;

                // Read-only parameters get a text box and editable ones a combo box.
                if (parameter.IsReadonly)
                    DeviceParameters.Children.Add(new SettingControlTextBox(parameter));
                else
                    DeviceParameters.Children.Add(new SettingControlComboBox(parameter));
            }
        }
    }
}
