/*
 * A WPF user control edits a rotation scan's start, stop and step values through three child
 * parameter controls. Setting Parameter binds each child to its sub-parameter, labels it, and
 * disables all three while the scan parameter is locked. Value changes from the start and stop
 * children are passed on through this control's own events, but step changes are not.
 */
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Parameters;
using System.Windows.Controls;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Interaction logic for RotationRangeControl.xaml
    /// </summary>
    public partial class RotationRangeControl : UserControl
    {
        #region Members

        private RotationScanParameter _parameter;

        #endregion

        #region Constructors

        public RotationRangeControl()
        {
            InitializeComponent();

            // These handlers are attached once, after InitializeComponent has created the child
            // controls, and are never detached.
            StartControl.ParameterValueChanged += new DeviceParameterValueChanged(OnStartParameterValueChanged);
            StopControl.ParameterValueChanged += new DeviceParameterValueChanged(OnStopParameterValueChanged);
        }

        #endregion

        #region Properties

        public RotationScanParameter Parameter
        {
            get { return _parameter; }
            set
            {
                _parameter = value;
                // A null assignment clears the field but leaves the children bound to the previous
                // values and enabled state.
                if (_parameter != null)
                {
                    StartControl.Parameter = _parameter.StartValueParameter;
                    StopControl.Parameter = _parameter.StopValueParameter;
                    StepControl.Parameter = _parameter.Step;

                    StartControl.Label = "Start";
                    StopControl.Label = "Stop";
                    StepControl.Label = "Step";

                    // IsLocked is read only when the parameter is assigned, so a later lock change
                    // is not shown until Parameter is set again.
                    StartControl.IsEnabled = !_parameter.IsLocked;
                    StopControl.IsEnabled = !_parameter.IsLocked;
                    StepControl.IsEnabled = !_parameter.IsLocked;
                }
            }
        }

        public event DeviceParameterValueChanged StartValueChanged;

        public event DeviceParameterValueChanged StopValueChanged;

        #endregion

        #region Private methods

        private void OnStartParameterValueChanged(IDeviceParameter value)
        {
            // If nothing has subscribed, the change is dropped; otherwise the child's parameter is
            // passed on as received.
            if (StartValueChanged != null)
            {
                StartValueChanged(value);
            }
        }

        private void OnStopParameterValueChanged(IDeviceParameter value)
        {
            if (StopValueChanged != null)
            {
                StopValueChanged(value);
            }
        }

        #endregion
    }
}
