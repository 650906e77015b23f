/*
 * Shows a frequency range as two child parameter editors, start and stop, and passes their
 * value-change notifications on to outside subscribers. Assigning Parameter binds the range's
 * start and stop parameters to the child controls and enables them only when the range is
 * unlocked. UpdateUI reapplies the stored range to refresh them. The constructor wires the child
 * controls' events to private handlers. Those handlers forward to the StartFrequencyValueChanged
 * and StopFrequencyValueChanged subscriber lists, kept in two delegate fields that are updated
 * without locks.
 */
namespace Elvadex.MeasurementModules.Gui.Settings
{
    #region Using Directives

    using System;
    using System.Windows;
    using System.Windows.Controls;

    using Elvadex.Hardware.Drivers.Parameter.Base;
    using Elvadex.MeasurementLogic;
    using Elvadex.MeasurementLogic.Parameters;

    #endregion

    /// <summary>
    /// Interaction logic for FrequencyRangeControl.xaml
    /// </summary>
    public partial class FrequencyRangeControl
    {
        #region Properties

        /// <summary>
        /// The range last assigned through Parameter. It may be null, in which case the child
        /// controls keep their previous bindings.
        /// </summary>
        private FrequencyRange range;

        /// <summary>
        /// Backing delegates for the two public events. Each is null while nobody is subscribed.
        /// </summary>
        private DeviceParameterValueChanged startFrequencyValueChanged;
        private DeviceParameterValueChanged stopFrequencyValueChanged;

        #endregion

        #region Constructor
        
        public FrequencyRangeControl()
        {
            this.InitializeComponent();

            // Wired once for the control's lifetime. The handlers read the current subscriber list
            // on each call.
            this.StopControl.ParameterValueChanged += new DeviceParameterValueChanged(this.StopValueParameterValueChanged);
            this.StartControl.ParameterValueChanged += new DeviceParameterValueChanged(this.StartValueParameterValueChanged);
        }

        #endregion

        #region Methods

        public FrequencyRange Parameter
        {
            get
            {
                return this.range;
            }

            set
            {
                this.range = value;

                // On null, only the field is cleared, so the child controls still show the
                // previous range.
                if (value != null)
                {
                    this.StartControl.Parameter = value.StartValueParameter;
                    this.StopControl.Parameter = value.StopValueParameter;

                    this.StartControl.Label = "Start";
                    this.StopControl.Label = "Stop";
                    // IsLocked is read only at assignment, so a later change to it shows only
                    // after Parameter or UpdateUI runs again.
                    this.StartControl.IsEnabled = !value.IsLocked;
                    this.StopControl.IsEnabled = !value.IsLocked;
                }
            }
        }

        public void UpdateUI()
        {
            // Reassigning the same range reruns the setter, which rebinds the child parameters and
            // re-reads IsLocked.
            this.Parameter = this.range;
        }

        private void StartValueParameterValueChanged(IDeviceParameter parameter)
        {
            // Copying to a local before the null check means an unsubscribe on another thread
            // between the check and the call cannot leave a null delegate to invoke.
            DeviceParameterValueChanged temp = this.startFrequencyValueChanged;
            if (temp == null)
            {
                return;
            }

            temp(parameter);
        }

        private void StopValueParameterValueChanged(IDeviceParameter parameter)
        {
            // Same forwarding as the start path, for changes from the stop control.
            DeviceParameterValueChanged temp = this.stopFrequencyValueChanged;
            if (temp == null)
            {
                return;
            }

            temp(parameter);
        }

        /// <summary>
        /// Write-only property that sets the text shown in TitleControl.
        /// </summary>
        public string Title
        {
            set { this.TitleControl.Text = value; }
        }

        public event DeviceParameterValueChanged StartFrequencyValueChanged
        {
            add
            {
                DeviceParameterValueChanged initialValue;
                DeviceParameterValueChanged combinedValue;
                // Reads the current list, builds the combined one, and stores it only if the field
                // still holds what was read. Otherwise the loop retries, so no concurrent add or
                // remove is lost. Example: two threads both read null, one stores A, the other's
                // compare fails, it rereads A and stores A+B.
                do
                {
                    initialValue = this.startFrequencyValueChanged;
                    combinedValue = (DeviceParameterValueChanged)Delegate.Combine(initialValue, value);
                }
                while (initialValue != System.Threading.Interlocked.CompareExchange(ref this.startFrequencyValueChanged, combinedValue, initialValue));
            }
            remove
            {
                DeviceParameterValueChanged initialValue;
                DeviceParameterValueChanged removedValue;
                do
                {
                    initialValue = this.startFrequencyValueChanged;
                    // Delegate.Remove returns null once the last handler goes, and returns the
                    // list unchanged if value is not in it.
                    removedValue = (DeviceParameterValueChanged)Delegate.Remove(initialValue, value);
                }
                while (initialValue != System.Threading.Interlocked.CompareExchange(ref this.startFrequencyValueChanged, removedValue, initialValue));
            }
        }

        /// <summary>
        /// Same compare-and-swap accessors as StartFrequencyValueChanged, applied to
        /// stopFrequencyValueChanged.
        /// </summary>
        public event DeviceParameterValueChanged StopFrequencyValueChanged
        {
            add
            {
                DeviceParameterValueChanged initialValue;
                DeviceParameterValueChanged combinedValue;
                do
                {
                    initialValue = this.stopFrequencyValueChanged;
                    combinedValue = (DeviceParameterValueChanged)Delegate.Combine(initialValue, value);
                }
                while (initialValue != System.Threading.Interlocked.CompareExchange(ref this.stopFrequencyValueChanged, combinedValue, initialValue));
            }
            remove
            {
                DeviceParameterValueChanged initialValue;
                DeviceParameterValueChanged removedValue;
                do
                {
                    initialValue = this.stopFrequencyValueChanged;
                    removedValue = (DeviceParameterValueChanged)Delegate.Remove(initialValue, value);
                }
                while (initialValue != System.Threading.Interlocked.CompareExchange(ref this.stopFrequencyValueChanged, removedValue, initialValue));
            }
        }

        #endregion
    }
}
