/*
 * Lets the user pick one device from a combo box and writes the choice back into a selector entry.
 * Assigning SelectorEntry fills the box from the entry's device list and preselects the item whose
 * driver info and index match the entry's current device. A later selection stores that driver
 * info and index on the entry and raises DeviceChanged with the entry's device entry.
 */
using Elvadex.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using Elvadex.Hardware.Drivers;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Devices;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    public partial class DeviceSelectionControl
    {
        /// <summary>
        /// Null until SelectorEntry is assigned, which the parameterless constructor does not do.
        /// </summary>
        private DeviceSelectorEntry mSelectorEntry;

        //--------------------------------------------------------------------------------------------------------
        // Constructor
        //--------------------------------------------------------------------------------------------------------
        public DeviceSelectionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent has created the combo box
        /// before it is filled.
        /// </summary>
        public DeviceSelectionControl(DeviceSelectorEntry selectorEntry) : this()
        {
            SelectorEntry = selectorEntry;
        }

        // Data changed event
        public event DataChangedHandler<DevicesSetupEntry> DeviceChanged;

        //--------------------------------------------------------------------------------------------------------
        // Selector entry to define data to be edited: list of devices and selected device
        //--------------------------------------------------------------------------------------------------------
        public DeviceSelectorEntry SelectorEntry
        {
            get => mSelectorEntry;
            set
            {
                // The value must not be null, since its DevicesList and DeviceEntry are read below
                // without a check.
                mSelectorEntry = value;
                DeviceSelectionComboBox.Items.Clear();
                DeviceDriverInfoHolder selectedDeviceDriverInfoHolder = null;
                // If several holders match, the last one wins. If none match, the selection stays
                // null and nothing is preselected.
                foreach (DeviceDriverInfoHolder deviceDriverInfoHolder in mSelectorEntry.DevicesList)
                {
                    DeviceSelectionComboBox.Items.Add(deviceDriverInfoHolder);
                    if (mSelectorEntry.DeviceEntry.IsDevice(deviceDriverInfoHolder.DeviceDriverInfo, deviceDriverInfoHolder.Index))
                        selectedDeviceDriverInfoHolder = deviceDriverInfoHolder;
                }
                DeviceSelectionComboBox.SelectedItem = selectedDeviceDriverInfoHolder;
            }
        }

        //--------------------------------------------------------------------------------------------------------
        // New device has been selected from list: call event handler if present
        //--------------------------------------------------------------------------------------------------------
        private void DeviceSelectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DeviceDriverInfoHolder selectedDeviceDriverInfoHolder = (DeviceDriverInfoHolder)DeviceSelectionComboBox.SelectedItem;
            // With no entry assigned or no item selected, nothing is written back, but
            // DeviceChanged below is still raised, possibly with null.
            if (mSelectorEntry != null && selectedDeviceDriverInfoHolder != null)
                mSelectorEntry.DeviceEntry.SetDevice(selectedDeviceDriverInfoHolder.DeviceDriverInfo, selectedDeviceDriverInfoHolder.Index);
            if (DeviceChanged == null)
                return;
            DeviceChanged(mSelectorEntry?.DeviceEntry);
        }
    }
}
