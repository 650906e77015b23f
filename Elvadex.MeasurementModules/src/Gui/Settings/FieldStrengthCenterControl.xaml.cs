/*
 * Lets a user edit a field strength setting made of center, variation and step values through
 * three child editors, and shows the range derived from them as a read-only fourth control.
 * Assigning Parameter hands each part to its editor and builds the range display. Any later edit
 * in a child rebuilds that range and re-raises the child's event to this control's subscribers.
 */
using System.Windows.Controls;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Parameters;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    public partial class FieldStrengthCenterControl : UserControl
    {
        /// <summary>
        /// Composite being edited; the child editors work on its parts directly.
        /// </summary>
        private FieldStrengthCenter parameterValue;

        public FieldStrengthCenterControl()
        {
            this.InitializeComponent();
            // All three editors share one handler, so any part edit refreshes the range and is
            // passed on.
            this.CenterControl.ParameterValueChanged += new DeviceParameterValueChanged(this.OnPartValueChanged);
            this.VarControl.ParameterValueChanged += new DeviceParameterValueChanged(this.OnPartValueChanged);
            this.StepControl.ParameterValueChanged += new DeviceParameterValueChanged(this.OnPartValueChanged);
        }

        public FieldStrengthCenter Parameter
        {
            get
            {
                return this.parameterValue;
            }
            set
            {
                this.parameterValue = value;
                // On null the children keep their previous parameters and enabled state.
                if (this.parameterValue == null)
                {
                    return;
                }
                this.CenterControl.Parameter = ((IDeviceParameter)this.parameterValue.Center);
                this.VarControl.Parameter = ((IDeviceParameter)this.parameterValue.Variation);
                this.StepControl.Parameter = ((IDeviceParameter)this.parameterValue.Step);
                // The range comes from the composite's GetRange and is wrapped in a new read-only
                // parameter built from its start and stop magnitudes.
                FieldStrengthRange fieldStrengthRange = (FieldStrengthRange)this.parameterValue.GetRange();
                FieldStrengthParameter parameter2 = new FieldStrengthParameter("Field Strength Range", (Elvadex.Common.Data.FieldStrengthMagnitude)null, ((DeviceParameter<Elvadex.Common.Data.FieldStrengthMagnitude>)fieldStrengthRange.Start).Magnitude, ((DeviceParameter<Elvadex.Common.Data.FieldStrengthMagnitude>)fieldStrengthRange.Stop).Magnitude);
                ((DeviceParameter<Elvadex.Common.Data.FieldStrengthMagnitude>)parameter2).IsReadonly = true;
                this.RangeControl.Parameter = parameter2;
                // A locked composite disables the three editors; the range control is always
                // disabled because it only displays.
                this.CenterControl.IsEnabled = !value.IsLocked;
                this.VarControl.IsEnabled = !value.IsLocked;
                this.StepControl.IsEnabled = !value.IsLocked;
                this.RangeControl.IsEnabled = false;
            }
        }

        public event DeviceParameterValueChanged ParameterValueChanged;

        private void OnPartValueChanged(IDeviceParameter o)
        {
            // Rebuilt on every edit, the same way as in the setter, so the shown range follows the
            // changed parts.
            FieldStrengthRange fieldStrengthRange = (FieldStrengthRange)this.parameterValue.GetRange();
            FieldStrengthParameter parameter = new FieldStrengthParameter("Field Strength Range", (Elvadex.Common.Data.FieldStrengthMagnitude)null, ((DeviceParameter<Elvadex.Common.Data.FieldStrengthMagnitude>)fieldStrengthRange.Start).Magnitude, ((DeviceParameter<Elvadex.Common.Data.FieldStrengthMagnitude>)fieldStrengthRange.Stop).Magnitude);
            ((DeviceParameter<Elvadex.Common.Data.FieldStrengthMagnitude>)parameter).IsReadonly = true;
            this.RangeControl.Parameter = parameter;
            // The handler is copied first so it cannot turn null between the check and the call;
            // the child's parameter is forwarded, not the composite.
            DeviceParameterValueChanged handler = this.ParameterValueChanged;
            if (handler != null)
            {
                handler(o);
            }
        }
    }
}
