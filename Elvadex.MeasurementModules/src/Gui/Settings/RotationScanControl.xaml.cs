/*
 * Code-behind for a WPF settings panel that edits a RotationScanParameter by handing each of its
 * sub-parameters to a child editor control. Assigning Parameter binds the editors, picks which
 * setup-correction editors are shown, and disables every editor when the parameter is locked.
 * Picking a movement type in the Movement combo box shows only the fields that scan type uses.
 * Changes to the scan type and to the three setup corrections are re-raised through the single
 * ParameterValueChanged event.
 */
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Parameters;
using System.Windows.Controls;
using System.Windows;
using Elvadex.MeasurementLogic;
using Elvadex.Hardware.Drivers.Parameter;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Interaction logic for RotationScanControl.xaml
    /// </summary>
    public partial class RotationScanControl
    {
        #region public interface

        /// <summary>
        /// This is read only inside the Parameter setter, so it must be set before Parameter is
        /// assigned to take effect.
        /// </summary>
        public bool ShowSetupCorrectionForPlanes { get; set; }

        public RotationScanParameter Parameter
        {
            get { return _parameter; }
            set
            {
                // A null value only clears the field; the child editors keep whatever
                // sub-parameters they were bound to before.
                _parameter = value;                

                // register all subparameter
                if (_parameter != null)
                {
                    this.Start.Parameter = _parameter.Start;
                    this.Stop.Parameter = _parameter.Stop;

                    this.Movement.Parameter = _parameter.ScanType;
                    this.Movement.Label = "Movement";

                    this.Step.Parameter = _parameter.Step;

                    this.SetupCorrection.Parameter = _parameter.SetupCorrection;
                    this.SetupCorrectionHPlane.Parameter = _parameter.SetupCorrectionHPlane;
                    this.SetupCorrectionEPlane.Parameter = _parameter.SetupCorrectionEPlane;

                    this.Interpolation.Parameter = _parameter.Interpolation;

                    // The single combined correction and the per-plane pair are mutually
                    // exclusive; for example, with the flag true, SetupCorrection is collapsed
                    // while the E-plane and H-plane editors are visible.
                    this.SetupCorrection.Visibility = ShowSetupCorrectionForPlanes ? Visibility.Collapsed : Visibility.Visible;
                    this.SetupCorrectionEPlane.Visibility = ShowSetupCorrectionForPlanes ? Visibility.Visible : Visibility.Collapsed;
                    this.SetupCorrectionHPlane.Visibility = ShowSetupCorrectionForPlanes ? Visibility.Visible : Visibility.Collapsed;

                    // The lock state is read once, at assignment; a later change to IsLocked is
                    // not reflected until Parameter is assigned again.
                    this.Start.IsEnabled = !_parameter.IsLocked;
                    this.Stop.IsEnabled = !_parameter.IsLocked;
                    this.Movement.IsEnabled = !_parameter.IsLocked;
                    this.Step.IsEnabled = !_parameter.IsLocked;
                    this.SetupCorrection.IsEnabled = !_parameter.IsLocked;
                    this.SetupCorrectionHPlane.IsEnabled = !_parameter.IsLocked;
                    this.SetupCorrectionEPlane.IsEnabled = !_parameter.IsLocked;
                    this.Interpolation.IsEnabled = !_parameter.IsLocked;
                }
            }
        }

        #endregion

        private Elvadex.MeasurementLogic.Parameters.RotationScanParameter _parameter;

        public event Elvadex.Hardware.Drivers.Parameter.Base.DeviceParameterValueChanged ParameterValueChanged;

        public RotationScanControl()
        {
            this.InitializeComponent();

            // A non-editable combo box only allows choosing from the list, so a selection always
            // yields an index into the list.
            this.Movement.InputControl.IsEditable = false;
            this.Movement.InputControl.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.Movement_SelectionChanged);

            // The per-plane and combined corrections get separate handlers so that each can
            // forward its own sub-parameter.
            this.SetupCorrection.ParameterValueChanged += new Elvadex.Hardware.Drivers.Parameter.Base.DeviceParameterValueChanged(this.SetupCorrection_ParameterValueChanged);
            this.SetupCorrectionHPlane.ParameterValueChanged += new Elvadex.Hardware.Drivers.Parameter.Base.DeviceParameterValueChanged(this.SetupCorrectionHPlane_ParameterValueChanged);
            this.SetupCorrectionEPlane.ParameterValueChanged += new Elvadex.Hardware.Drivers.Parameter.Base.DeviceParameterValueChanged(this.SetupCorrectionEPlane_ParameterValueChanged);
        }

        private void Movement_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox cmb = (ComboBox)sender;

            // Index -1 means nothing is selected, so there is no scan type to map and no event is
            // raised.
            if (cmb.SelectedIndex == -1)
                return;

            // The selected index is mapped to a RotationScanType name by position, so the Movement
            // list must show the enum members in their declared order.
            string selected = System.Enum.GetNames(typeof(RotationScanType))[cmb.SelectedIndex];

            // Comparing against the enum member names keeps this check tied to the same name list
            // used for the index lookup.
            if (RotationScanType.None.ToString().Equals(selected))
            {
                // nothing visible
                this.Start.Visibility = Visibility.Collapsed;
                this.Stop.Visibility = Visibility.Collapsed;
                this.Step.Visibility = Visibility.Collapsed;
                this.Interpolation.Visibility = Visibility.Collapsed;
            }
            else if (RotationScanType.Discrete.ToString().Equals(selected))
            {
                // start, stop & step visible
                this.Start.Visibility = Visibility.Visible;
                this.Stop.Visibility = Visibility.Visible;
                this.Step.Visibility = Visibility.Visible;
                this.Interpolation.Visibility = Visibility.Collapsed;
            }
            else if (RotationScanType.Continuous.ToString().Equals(selected))
            {
                // start, stop & interpolation visible
                this.Start.Visibility = Visibility.Visible;
                this.Stop.Visibility = Visibility.Visible;
                this.Step.Visibility = Visibility.Collapsed;
                this.Interpolation.Visibility = Visibility.Visible;
            }

            // The event is raised for every selection change, even when the selected name matches
            // none of the three branches above.
            if (ParameterValueChanged != null)
            {
                ParameterValueChanged(_parameter.ScanType);
            }
        }

        #region PlaneCorrection

        /// <summary>
        /// The forwarded value is the bound sub-parameter taken from _parameter, not the handler's
        /// argument, so subscribers can identify the source by reference.
        /// </summary>
        private void SetupCorrection_ParameterValueChanged(Elvadex.Hardware.Drivers.Parameter.Base.IDeviceParameter value)
        {
            var handler = ParameterValueChanged;
            if (handler != null)
                handler(_parameter.SetupCorrection);
        }

        private void SetupCorrectionHPlane_ParameterValueChanged(Elvadex.Hardware.Drivers.Parameter.Base.IDeviceParameter value)
        {
            var handler = ParameterValueChanged;
            if (handler != null)
                handler(_parameter.SetupCorrectionHPlane);
        }

        private void SetupCorrectionEPlane_ParameterValueChanged(Elvadex.Hardware.Drivers.Parameter.Base.IDeviceParameter value)
        {
            var handler = ParameterValueChanged;
            if (handler != null)
                handler(_parameter.SetupCorrectionEPlane);
        }

        #endregion
    }
}
