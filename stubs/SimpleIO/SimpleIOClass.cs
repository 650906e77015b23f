// Stand-in for Microchip's SimpleIO library (SimpleIO-UM.dll, class SimpleIO.SimpleIOClass), the
// managed interface to the MCP2200 USB-to-serial bridge. The real library talks to the USB device;
// this one holds only the members Elvadex.Hardware calls and answers as a computer with no MCP2200
// attached: nothing connected, no devices.

namespace SimpleIO
{
    public static class SimpleIOClass
    {
        public static void InitMCP2200(uint VendorID, uint ProductID)
        {
        }

        public static bool IsConnected()
        {
            return false;
        }

        public static uint GetNoOfDevices()
        {
            return 0;
        }

        /// <summary>
        /// As the real library: 0 on success, -1 when the ID is out of range, -2 when the device is inactive.
        /// </summary>
        public static int SelectDevice(uint uiDeviceNo)
        {
            return uiDeviceNo < GetNoOfDevices() ? 0 : -1;
        }

        /// <summary>
        /// The EEPROM byte, or a negative value on error (no device).
        /// </summary>
        public static int ReadEEPROM(uint uiEEPAddress)
        {
            return -1;
        }

        public static string GetSelectedDeviceInfo()
        {
            return "";
        }
    }
}
