/*
 * Edits a start/stop field strength range by passing its two sub-parameters to two child controls
 * and relaying each child's change notification outward as a separate start or stop event. The
 * relaying works once the constructor has run, whether or not Parameter has been set.
 */
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Parameters;
using System.Windows.Controls;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Interaction logic for FieldStrengthRangeControl.xaml
    /// </summary>
    public partial class FieldStrengthRangeControl : UserControl
    {
        FieldStrengthRange parameter;
        public event DeviceParameterValueChanged StartValueChanged;
        public event DeviceParameterValueChanged StopValueChanged;

        public FieldStrengthRangeControl()
        {
            this.InitializeComponent();
            // Handlers are attached after InitializeComponent, which creates the named child
            // controls; attaching earlier would hit null fields.
            this.StopControl.ParameterValueChanged += this.StopControl_ParameterValueChanged;
            this.StartControl.ParameterValueChanged += this.StartControl_ParameterValueChanged;
        }
        public FieldStrengthRange Parameter
        {
            get { return parameter; }
            set
            {
                parameter = value;
                // Null still clears the stored range, but the children keep their previous
                // parameters and enabled state.
                if (parameter == null)
                    return;
                this.StartControl.Parameter = parameter.StartValueParameter;
                this.StopControl.Parameter = parameter.StopValueParameter;
                this.StartControl.Label = "Start";
                this.StopControl.Label = "Stop";
                // A locked range disables both ends together.
                this.StartControl.IsEnabled = !value.IsLocked;
                this.StopControl.IsEnabled = !value.IsLocked;
            }
        }
        private void StartControl_ParameterValueChanged(IDeviceParameter parameter)
        {
            // Copying to a local first keeps an unsubscribe between check and call from invoking
            // null.
            DeviceParameterValueChanged startValueChanged = this.StartValueChanged;
            if (startValueChanged == null)
                return;
            startValueChanged(parameter);
        }
        private void StopControl_ParameterValueChanged(IDeviceParameter parameter)
        {
            DeviceParameterValueChanged parameterValueChanged = this.StopValueChanged;
            if (parameterValueChanged == null)
                return;
            parameterValueChanged(parameter);
        }
    }
}
