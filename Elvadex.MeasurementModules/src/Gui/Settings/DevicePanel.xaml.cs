/*
 * Shows a device driver's configuration as a WPF settings panel. Assigning DeviceInfo rebuilds
 * every row on the dispatcher: all rows are hidden and the dynamic panels emptied, then interface,
 * address, VISA server, slot, manufacturer, model, special parameters, read-only parameters,
 * driver version and the controller GUI launcher are shown according to what the driver info
 * supplies. The same rebuild runs again when a listened parameter changes, when the controller GUI
 * closes, and when the device selector reports a new device, which also raises DeviceChanged. A
 * set of listened parameters is kept across rebuilds so that no parameter is hooked twice.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    public partial class DevicePanel : UserControl
    {
        /// <summary>
        /// Raised after a device change in the selector, once DeviceInfo has already been rebuilt,
        /// and carries the selector entry's DeviceEntry.
        /// </summary>
        public event DataChangedHandler<DevicesSetupEntry> DeviceChanged;

        /// <summary>
        /// Backing field for DeviceInfo; handlers assign it back to DeviceInfo to force a full
        /// rebuild with the current driver info.
        /// </summary>
        private DeviceDriverInfo mDeviceInfo;

        private string mDeviceName;

        /// <summary>
        /// Passed to the driver when probing for and opening its WPF controller window.
        /// </summary>
        private List<IDeviceParameter> mMeasurementSettings;

        /// <summary>
        /// Parameters that already carry this panel's rebuild listener; nothing here removes
        /// entries, so it keeps growing across device switches.
        /// </summary>
        private readonly HashSet<IDeviceParameter> mListenedParameters = new HashSet<IDeviceParameter>();

        /// <summary>
        /// A null name makes the title fall back to the driver's device type name on each rebuild.
        /// </summary>
        public DevicePanel() : this((string)null)
        {
        }

        /// <summary>
        /// A panel whose device is chosen from the entry's devices.
        /// </summary>
        public DevicePanel(DeviceSelectorEntry selectorEntry) : this((string)null)
        {
            this.DeviceSelectionControl.SelectorEntry = selectorEntry;
        }

        public DevicePanel(string deviceName)
        {
            // Must run before any named control is touched below.
            InitializeComponent();
            this.DeviceName = deviceName;
            // Closing the controller GUI rebuilds the panel so values changed there show up.
            this.OpenGUIElement.GUIClosed += new EventHandler(Gui_GUIClosed);

            // The session is looked up by its type in the application properties; when none is
            // registered the context menu is left in place.
            IApplicationSession session = (IApplicationSession)Application.Current.Properties[typeof(IApplicationSession)];
            if (session != null && session.Mode != SessionMode.Development)
                this.ContextMenu = null; // the driver test menu is only offered in development mode
        }

        /// <summary>
        /// Writes go straight to the label, but any rebuild with non-null info overwrites it.
        /// </summary>
        public string Title
        {
            get
            {
                return this.DeviceTypeLabel.Text;
            }
            set
            {
                this.DeviceTypeLabel.Text = value;
            }
        }

        /// <summary>
        /// Set only through the constructors; when non-null it takes precedence over the device
        /// type name in the label.
        /// </summary>
        public string DeviceName
        {
            get { return mDeviceName; }
            private set
            {
                mDeviceName = value;
            }
        }

        public DeviceDriverInfo DeviceInfo
        {
            get { return mDeviceInfo; }
            set
            {
                // Stored before dispatching so that listeners and handlers later reassign this
                // same info.
                mDeviceInfo = value;

                // Invoke runs the rebuild synchronously on the UI thread, so the setter may also
                // be reached from value-change listeners raised elsewhere.
                if (this.Dispatcher != null)
                    Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate
                    {
                        // Every row starts hidden and the dynamic panels start empty, so a null
                        // value leaves a blank panel and a new device shows no rows left over from
                        // the previous one.
                        this.InterfaceControl.Visibility = Visibility.Collapsed;
                        this.AddressControl.Visibility = Visibility.Collapsed;
                        this.ServerAddressControl.Visibility = Visibility.Collapsed;
                        this.SlotControl.Visibility = Visibility.Collapsed;
                        this.ManufacturerControl.Visibility = Visibility.Collapsed;
                        this.ModelControl.Visibility = Visibility.Collapsed;
                        this.SpecialParamsControl.Children.Clear();
                        this.ReadOnlyParametersPanel.Children.Clear();
                        this.DriverVersionControl.Visibility = Visibility.Collapsed;
                        this.OpenGUIElement.Visibility = Visibility.Collapsed;

                        if (value == null)
                            return;

                        // With DeviceName "Source A" the label reads "Source A" whatever the
                        // driver's type name; with a null DeviceName it reads the type name.
                        this.DeviceTypeLabel.Text = this.DeviceName != null ? this.DeviceName : value.DeviceTypeName;
                        if (value.Interface != null)
                        {
                            this.InterfaceControl.Visibility = Visibility.Visible;
                            this.InterfaceControl.Parameter = value.Interface;
                            // The interface is displayed but cannot be edited here.
                            this.InterfaceControl.IsEditable = false;
                            this.InterfaceControl.Label = "Interface";
                        }

                        if (value.Address != null)
                        {
                            this.AddressControl.Visibility = Visibility.Visible;
                            this.AddressControl.Parameter = value.Address;
                            this.AddressControl.Label = "Address";
                        }

                        // The server row appears when a server address is already set, or when the
                        // interface is TCPIP (VISA over the network) even with an empty address so one
                        // can be entered. The cast assumes Interface is a
                        // DeviceParameter<EnumValue<Interfaces>>; any other type throws here.
                        if ((value.ServerAddress != null && !string.IsNullOrEmpty(value.ServerAddress.ValueAsString))
                            || (value.Interface != null && ((DeviceParameter<EnumValue<Interfaces>>)value.Interface).Magnitude.Value == Interfaces.TCPIP))
                        {
                            this.ServerAddressControl.Visibility = Visibility.Visible;
                            // When the row shows only because the interface is TCPIP,
                            // ServerAddress itself may be null.
                            this.ServerAddressControl.Parameter = value.ServerAddress;
                            this.ServerAddressControl.Label = "VISA Server";
                        }

                        if (value.Slot != null)
                        {
                            this.SlotControl.Visibility = Visibility.Visible;
                            this.SlotControl.Parameter = value.Slot;
                            this.SlotControl.Label = "Slot";
                        }

                        this.ManufacturerControl.Visibility = Visibility.Visible;
                        // Manufacturer is a plain string, so it is wrapped in a new disabled
                        // parameter on each rebuild.
                        this.ManufacturerControl.Parameter = new StringParameter(value.Manufacturer);
                        this.ManufacturerControl.Label = "Manufacturer";
                        this.ManufacturerControl.IsEnabled = false;

                        this.ModelControl.Visibility = Visibility.Visible;
                        this.ModelControl.Parameter = value.Models;
                        this.ModelControl.IsEnabled = false;
                        this.ModelControl.Label = "Model";

                        if (value.SpecialParameters != null)
                            foreach (IDeviceParameter sparam in value.SpecialParameters)
                            {
                                // Parameters with predefined values get a combo box, all others a
                                // text box.
                                if (sparam.PredefinedValues != null)
                                {
                                    SettingControlComboBox scb = new SettingControlComboBox(sparam);
                                    this.SpecialParamsControl.Children.Add(scb);
                                }
                                else
                                {
                                    this.SpecialParamsControl.Children.Add(new SettingControlTextBox(sparam));
                                }

                                // Listeners are added only to parameters already reporting
                                // HasValueChangeListeners. Each one reassigns DeviceInfo, which
                                // rebuilds the whole panel so dependent parameters and rows
                                // refresh together. A parameter receives this listener only once.
                                if (sparam.HasValueChangeListeners == true && mListenedParameters.Add(sparam))
                                    sparam.AddValueChangedListener(new DeviceParameterValueChanged((p) =>
                                    {
                                        // Reads mDeviceInfo when it fires rather than capturing
                                        // value, so a listener on an earlier device's parameter
                                        // rebuilds whatever device is current.
                                        DeviceInfo = mDeviceInfo;
                                    }));
                            }

                        if (value.FrequencySegments != null)
                        {
                            // Frequency segments are edited through a separate handler opened from
                            // this row, so its input field is hidden.
                            EntryOpenElement entry = new EntryOpenElement(new ModuleController.DeviceDriverFrequencySegmentsEditingHandler(value));
                            entry.LabelControl.Content = "Frequency Segments";
                            entry.InputControl.Visibility = Visibility.Collapsed;
                            this.SpecialParamsControl.Children.Add(entry);
                        }

                        foreach (var nameParam in value.DeviceParameters.Parameters)
                        {
                            IDeviceParameter param = nameParam.Value;

                            // A parameter that is both read-only and listed in
                            // ParameterRangesToShow still gets a single row.
                            if (param.IsReadonly || Constants.ParameterRangesToShow.Contains(param.Name))
                                this.ReadOnlyParametersPanel.Children.Add(new SettingControlTextBox(param));

                            // Same one-time rebuild hook as for special parameters above.
                            if (param.HasValueChangeListeners == true && mListenedParameters.Add(param))
                                param.AddValueChangedListener(new DeviceParameterValueChanged((p) =>
                                {
                                    DeviceInfo = mDeviceInfo;
                                }));
                        }

                        this.DriverVersionControl.Visibility = Visibility.Visible;
                        // The text is the two version values joined by " v".
                        this.DriverVersionControl.Parameter = new StringParameter(value.DaltalixVersion.ToString() + " v" + value.DriverVersion.ToString());
                        this.DriverVersionControl.Label = "Driver";
                        this.DriverVersionControl.IsEnabled = false;

                        // Both factories are cleared first so that a previous driver's GUI is not
                        // offered for this one.
                        this.OpenGUIElement.GuiControl = null;
                        this.OpenGUIElement.GuiControlWpf = null;

                        // Assumes the driver instance is a DeviceDriver; any other type throws
                        // here.
                        DeviceDriver driver = (DeviceDriver)value.DriverInstance;
                        if (driver.GetControllerGui() != null)
                        {
                            this.OpenGUIElement.Visibility = Visibility.Visible;
                            this.OpenGUIElement.GuiControl = new CreateGUI(GetControllerGui);
                        }

                        // The window is created only to test whether the driver offers a WPF GUI
                        // and is closed at once; a fresh one is made on demand through
                        // GetControllerGuiWpf.
                        Window controllerWindow = driver.GetControllerGuiWpf(this.MeasurementSettings);
                        if (controllerWindow != null)
                        {
                            controllerWindow.Close();
                            this.OpenGUIElement.Visibility = Visibility.Visible;
                            this.OpenGUIElement.GuiControlWpf = new CreateGUIWpf(GetControllerGuiWpf);
                        }
                    }));
            }
        }

        private void Gui_GUIClosed(object sender, EventArgs e)
        {
            // Reassigning the stored info re-runs the whole rebuild.
            DeviceInfo = mDeviceInfo;
        }

        #region Event Handling

        private void DeviceSelectionControl_DeviceInfoChanged(DevicesSetupEntry DeviceEntry)
        {
            // The panel is rebuilt from the selected driver before listeners are told about the
            // change.
            this.DeviceInfo = this.DeviceSelectionControl.SelectorEntry.GetSelectedDeviceDriverInfo();

            if (this.DeviceChanged != null)
                this.DeviceChanged(this.DeviceSelectionControl.SelectorEntry.DeviceEntry);
        }

        private System.Windows.Forms.Form GetControllerGui()
        {
            // Called by the open element each time the user opens the GUI, so each call asks the
            // driver for its form again.
            return (System.Windows.Forms.Form)((DeviceDriver)mDeviceInfo.DriverInstance).GetControllerGui();
        }

        private Window GetControllerGuiWpf()
        {
            // Reads MeasurementSettings at open time, so changes made after the last rebuild are
            // still passed on.
            return ((DeviceDriver)mDeviceInfo.DriverInstance).GetControllerGuiWpf(this.MeasurementSettings);
        }
        private void RunTestMenuItem_Click(object o, RoutedEventArgs e)
        {
            object control = mDeviceInfo.DriverInstance;

            // Nothing runs when no driver instance is attached.
            if (control == null)
                return;

            ((DeviceDriver)mDeviceInfo.DriverInstance).Test();
        }
        #endregion Event Handling

        #region Properties

        /// <summary>
        /// Read both during the rebuild probe and when the WPF window is opened, so set it before
        /// DeviceInfo for the probe to see it.
        /// </summary>
        public List<IDeviceParameter> MeasurementSettings { get => mMeasurementSettings; set => mMeasurementSettings = value; }
        #endregion
    }
}
