/*
 * Provides a test window for a field probe driver. The init handler connects, pre-initializes and
 * initializes the driver, then applies the given measurement settings and enables the Read button.
 * Reading optionally sets a frequency, fetches one output and shows X, Y, Z, total and range. The
 * initialized flag links the init and deinit handlers, so Deinit runs only after a complete init.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System.Collections.Generic;
using System.Windows;

namespace Elvadex.Hardware.Gui
{
    /// <summary>
    /// Interaction logic for FieldProbeTestingWindow.xaml
    /// </summary>
    public partial class FieldProbeTestingWindow : Window
    {
        private FieldProbeDriver fieldProbeDriver;

        private List<IDeviceParameter> parameters;

        /// <summary>
        /// Becomes true only after every init step and settings call succeeds.
        /// </summary>
        private bool initialized;

        public FieldProbeTestingWindow(FieldProbeDriver driver, List<IDeviceParameter> measurementSettings)
        {
            InitializeComponent();

            this.fieldProbeDriver = driver;
            this.parameters = measurementSettings;

            this.Title = "Field probe: " + this.fieldProbeDriver.Models.ValueAsString;
        }

        private void Read_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A blank frequency box keeps the driver's current frequency. A parse or set
                // failure jumps to the catch, so no read happens.
                if (!string.IsNullOrWhiteSpace(txtFrequency.Text))
                {
                    FrequencyMagnitude fm = new FrequencyMagnitude(this.txtFrequency.Text);
                    this.fieldProbeDriver.SetFrequency(fm);
                }

                FieldProbeOutput output = fieldProbeDriver.ReadData();
                // A null output leaves the previously shown values in place.
                if (output == null)
                    return;

                // A missing component clears its box instead of keeping a stale value.
                this.txtX.Text = output.X != null ? Format.FormatNumber(output.X.Value, 3, false) + " " + output.X.UnitString : "";
                this.txtY.Text = output.Y != null ? Format.FormatNumber(output.Y.Value, 3, false) + " " + output.Y.UnitString : "";
                this.txtZ.Text = output.Z != null ? Format.FormatNumber(output.Z.Value, 3, false) + " " + output.Z.UnitString : "";
                this.txtTotal.Text = output.Total != null ? Format.FormatNumber(output.Total.Value, 3, false) + " " + output.Total.UnitString : "";
                this.txtRange.Text = output.Range ?? "";
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void SetInitializing(bool flag)
        {
            // Read is enabled exactly when flag is true.
            this.bRead.IsEnabled = flag;
        }

        private void InitDriver(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failure in any step skips the rest, leaving initialized false and Read
                // untouched.
                this.fieldProbeDriver.Connect();
                this.fieldProbeDriver.PreInit();
                this.fieldProbeDriver.Init();

                if (parameters != null)
                {
                    // Settings are applied only after Init has completed.
                    DeviceDriver.CallParameterValuesSetters(this.fieldProbeDriver, parameters);
                }

                initialized = true;

                SetInitializing(initialized);
            }
            catch (System.Exception exc)
            {
                ApplicationMessageHandler.ShowError(this.fieldProbeDriver.Models.ValueAsString + " initialization failed.", exc);
            }
        }

        private void DeinitDriver(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any exception from Deinit is swallowed, and initialized then stays true.
            try
            {
                if (initialized)
                {
                    this.fieldProbeDriver.Deinit();
                    initialized = false;

                    SetInitializing(initialized);
                }
            }
            catch
            {
            }
        }
    }
}
