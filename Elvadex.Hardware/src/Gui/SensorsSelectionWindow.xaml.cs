/*
 * A WPF dialog in which the user picks one sensor from a combo box, under a caption naming which
 * sensor number is being chosen. Callers assign Sensors to fill the list and select its first
 * entry, may set SensorNumber to renumber the caption, then read SelectedSensor once OK closes the
 * window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Elvadex.Hardware.Gui
{
    /// <summary>
    /// Interaction logic for SensorsSelectionWindow.xaml
    /// </summary>
    public partial class SensorsSelectionWindow : Window
    {
        private int sensorNumber = 1;

        public SensorsSelectionWindow()
        {
            InitializeComponent();
            setCaption();
        }

        private void setCaption()
        {
            lCaption.Content = "Select sensor " + sensorNumber.ToString();
        }

        public List<string> Sensors
        {
            set
            {
                // Items are appended without clearing, so assigning Sensors again adds to the
                // earlier entries.
                foreach (string item in value)
                    cbSensors.Items.Add(item);
                cbSensors.SelectedIndex = 0;
            }
        }

        public int SensorNumber
        {
            set
            {
                sensorNumber = value;
                // The caption is rebuilt here because it is built from sensorNumber only in the
                // constructor and this setter.
                setCaption();
            }
            get { return sensorNumber; }
        }

        public string SelectedSensor
        {
            // Returns null when nothing is selected.
            get { return (string)cbSensors.SelectedItem; }
            set { cbSensors.SelectedItem = value; }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
