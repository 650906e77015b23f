/*
 * Lets the user pick a TEM cell configuration from a list and shows its parameters. Assigning
 * TemCellConfig rebuilds the parameter panel and moves the list selection to the entry with the
 * same Name. A user's pick sets the property the same way and raises TEMCellTypeChanged. The
 * constructor must fill the list before any lookup can match.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Settings;
using System.Windows;
using System.Windows.Controls;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Interaction logic for TEMCellControl.xaml
    /// </summary>
    public partial class TEMCellControl : UserControl
    {
        public event DataChangedHandler<TEMCellConfig> TEMCellTypeChanged;

        /// <summary>
        /// While true, UpdateParameters returns at once, so a selection change raised from inside
        /// the setter does not rebuild the panel a second time.
        /// </summary>
        private bool updatingFromTEMCellConfig = false;

        private TEMCellConfig temCellConfig;

        public TEMCellConfig TemCellConfig
        {
            get
            {
                return temCellConfig;
            }
            set
            {
                // The value must not be null, because its members are read here and in the loop
                // below.
                UpdateParameters(value);

                int index = 0;
                updatingFromTEMCellConfig = true;
                foreach (TEMCellConfig c in TEMCellTypeControl.Items)
                {
                    // Entries are matched by Name, not by reference. If no entry matches, the
                    // selection stays as it was, but the panel and the stored field still change.
                    if (c.Name == value.Name)
                    {
                        TEMCellTypeControl.SelectedIndex = index;
                    }
                    index++;
                }
                updatingFromTEMCellConfig = false;

                this.temCellConfig = value;
            }
        }

        private void UpdateParameters(TEMCellConfig o)
        {
            SettingControlTextBox impedanceTextBox;
            // Reassigns the impedance box's parameter so that it shows the current impedance after
            // w, t or b changes.
            void ct(IDeviceParameter parameter)
            {
                impedanceTextBox.Parameter = o.Impedance;
            }
            if (updatingFromTEMCellConfig)
            {
                return;
            }
            ControlsPanel.Children.Clear();

            var frequencyRangeTextBox = new SettingControlTextBox(o.FrequencyRange);
            frequencyRangeTextBox.IsEditable = false;
            ControlsPanel.Children.Add(frequencyRangeTextBox);
            impedanceTextBox = new SettingControlTextBox(o.Impedance);
            impedanceTextBox.IsEditable = false;
            ControlsPanel.Children.Add(impedanceTextBox);
            // The delegate can only be created after impedanceTextBox has been assigned, because
            // ct reads that variable.
            o.w.AddValueChangedListener(new DeviceParameterValueChanged(ct));
            o.t.AddValueChangedListener(new DeviceParameterValueChanged(ct));
            o.b.AddValueChangedListener(new DeviceParameterValueChanged(ct));
            ControlsPanel.Children.Add(new SettingControlTextBox(o.w));
            ControlsPanel.Children.Add(new SettingControlTextBox(o.t));
            ControlsPanel.Children.Add(new SettingControlTextBox(o.b));
        }

        /// <summary>
        /// This also runs when the setter moves the selection, so subscribers are notified of
        /// programmatic changes too.
        /// </summary>
        private void TEMCellTypeControl_SelectionChanged(object o, SelectionChangedEventArgs x)
        {
            TemCellConfig = (TEMCellConfig)TEMCellTypeControl.SelectedItem;
            if (TEMCellTypeChanged != null)
            {
                TEMCellTypeChanged(TemCellConfig);
            }
        }

        public TEMCellControl()
        {
            InitializeComponent();

            foreach (var c in TEMCellConfig.Configurations)
            {
                TEMCellTypeControl.Items.Add(c);
            }
        }
    }
}
