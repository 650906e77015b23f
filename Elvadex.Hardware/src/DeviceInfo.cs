using Elvadex;
using Elvadex.Hardware.Drivers;
using System;

namespace Elvadex.Hardware
{
    /// <summary>
    /// Wraps information about device
    /// </summary>
    [Serializable]
    public class DeviceInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceInfo()
        {
            // Manufacturer and Model start empty rather than null; the setters store them
            // upper-cased, so comparisons against these values should use upper case.
            Manufacturer = string.Empty;
            Model = string.Empty;
        }

        public DeviceInfo(Comunication.Interfaces deviceInterface, string address, string manufacturer, string model)
        {
            Interface = deviceInterface;
            Address = address;
            Manufacturer = manufacturer;
            Model = model;
        }

        private string manufacturer;
        /// <summary>
        /// Device manufacturer
        /// </summary>
        public string Manufacturer
        {
            get { return manufacturer; }
            set
            {
                // Null is kept as null; any other value is stored in upper case, so reading back
                // returns a different casing than was assigned.
                manufacturer = value?.ToUpper();
            }
        }

        private string model;
        /// <summary>
        /// Device model
        /// </summary>
        public string Model
        {
            get { return model; }
            set
            {
                // Same rule as Manufacturer: null stays null, anything else is upper-cased on
                // assignment.
                model = value?.ToUpper();
            }
        }

        private string idnResponse;

        /// <summary>
        /// IDN response from the device
        /// </summary>
        public string IDNResponse
        {
            get { return idnResponse; }
            set { idnResponse = value; }
        }

        private string serialNo;
        /// <summary>
        /// Device serial number
        /// </summary>
        public string SerialNo
        {
            get { return serialNo; }
            set { serialNo = value; }
        }

        private string version;
        /// <summary>
        /// Device firmware version
        /// </summary>
        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// Unlike Manufacturer and Model, the remaining fields are stored exactly as given and
        /// default to null or the enum's zero value.
        /// </summary>
        private Comunication.Interfaces deviceInterface;
        /// <summary>
        /// Device port interface (i.e. COM, LPT, USB, ETHERNET, GPIB).
        /// </summary>
        public Comunication.Interfaces Interface
        {
            get { return deviceInterface; }
            set { deviceInterface = value; }
        }

        private string deviceAddress;
        /// <summary>
        /// Address on the port (i.e. COM1/2, GPIBXX, etc)
        /// </summary>
        public string Address
        {
            get { return deviceAddress; }
            set { deviceAddress = value; }
        }

        private string serverAddress;
        /// <summary>
        /// For devices connected by ethernet or usb, this represents the server to communicate with
        /// </summary>
        public string ServerAddress
        {
            get { return serverAddress; }
            set { serverAddress = value; }
        }

        private string alias;
        /// <summary>
        /// Device alias
        /// </summary>
        public string Alias
        {
            get { return alias; }
            set { alias = value; }
        }

        private string slot;
        /// <summary>
        /// Device slot
        /// </summary>
        public string Slot
        {
            get { return slot; }
            set { slot = value; }
        }

        /// <summary>
        /// Candidate drivers for this device; SelectedDeviceDriver is set independently and is not
        /// checked against this array.
        /// </summary>
        private DeviceDriver[] deviceDrivers;
        /// <summary>
        /// Available device drivers
        /// </summary>
        public DeviceDriver[] DeviceDrivers
        {
            get { return deviceDrivers; }
            set { deviceDrivers = value; }
        }

        private DeviceDriver selectedDeviceDriver;


        /// <summary>
        /// Currently used device driver
        /// </summary>
        public DeviceDriver SelectedDeviceDriver
        {
            get { return selectedDeviceDriver; }
            set { selectedDeviceDriver = value; }
        }


    }
}
