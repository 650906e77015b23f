/*
 * Finds the single supported board behind a Microchip USB controller and reports its version and
 * COM port. findDevice initialises the controller if needed and reads each device's 256-byte
 * EEPROM as a text hardware ID. It keeps the devices whose ID has the expected prefix. It then
 * matches the selected device's info against instance keys of one USB interface in the registry to
 * get a shared instance prefix. That prefix locates the port name under a sibling interface. No
 * match returns null, and other failures throw IOException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SimpleIO;
using Microsoft.Win32;

namespace Elvadex.Hardware.Microchip
{
    public class Microchip
    {
        public bool IsConnected
        { get; private set; } = false;


        /// <summary>
        /// Sets IsConnected and returns that same value. The two arguments are the send and receive
        /// command timeouts in milliseconds.
        /// </summary>
        public bool Init()
        {
            SimpleIO.SimpleIOClass.InitMCP2200(
               /* uint SendCmdTimeOutMs */ 1240,
               /* uint RecvCmdTimeOutMs */ 223);

            IsConnected = SimpleIOClass.IsConnected();

            if (IsConnected)
            {
                return true;
            }
            return false;
        }

        public MicrochipDeviceInfo findDevice()
        {
            // Init is tried only when not yet connected. If it fails, the search returns null
            // instead of throwing.
            if (!IsConnected && !Init())
                return null;

            uint noOfDevices = SimpleIOClass.GetNoOfDevices();
            var DevInfo = new List<(string, string)>();
            RegistryKey subkey1 = null;
            RegistryKey subkey2 = null;
            string comPort = null;
            string comEntry = null;
            string[] subkey1Names;
            string[] subkey2Names;

            for (uint deviceId = 0; deviceId < noOfDevices; deviceId++)
            {
                int selectResult = SimpleIOClass.SelectDevice(deviceId);
                if (selectResult == -1)
                    throw new System.IO.IOException(string.Format(
                        "Microchip USB controller device ID {0} is out of range.", deviceId));
                if (selectResult == -2)
                    throw new System.IO.IOException(string.Format(
                        "Microchip USB controller device ID {0} is inactive.", deviceId));

                // Every address from 0 to 255 is read one byte at a time. Trim strips only
                // surrounding whitespace, so the prefix check needs the ID text at the start of
                // the EEPROM.
                byte[] eepromData = new byte[256];
                for (uint address = 0; address <= 255; address++)
                {
                    eepromData[address] = (byte)SimpleIOClass.ReadEEPROM(address);
                }

                string HardwareID = Encoding.UTF8.GetString(eepromData).Trim();

                /* Ensure the device is a supported model. */
                if (HardwareID.StartsWith("Talvotro Laboratories"))
                {
                    string devInfo = SimpleIOClass.GetSelectedDeviceInfo();
                    DevInfo.Add((HardwareID, devInfo));
                }
            }

            if (DevInfo.Count == 0)
                return null;

            // This throws as soon as a second match exists, so only a single matching device
            // continues.
            if (DevInfo.Count > 1)
                throw new System.IO.IOException(
                    "More than two Talvotro Laboratories devices found on Microchip USB controller");

            string deviceHardwareID = DevInfo[0].Item1;
            string deviceInfo = DevInfo[0].Item2;

            /* Find the USB address for the connected Microchip controller. */
            subkey1 = Registry.LocalMachine.OpenSubKey(
                "SYSTEM\\ControlSet001\\Enum\\USB\\VID_04D8&PID_00DF&MI_02");

            if (subkey1 == null)
                throw new System.IO.IOException(
                    "Microchip subkey1 not found in the registry");

            subkey1Names = subkey1.GetSubKeyNames();

            for (int i = 0; i < subkey1Names.Length; i++)
            {
                string tmp_reg = subkey1Names[i];
                // The first instance whose ParentIdPrefix appears in the device info wins.
                // comEntry keeps that instance name up to and including its last '&'. For example,
                // "6&1A2B&0&0002" gives "6&1A2B&0&".
                string tmp_hardwareID = (string)subkey1.OpenSubKey(tmp_reg ?? "").GetValue("ParentIdPrefix");

                if (deviceInfo.Contains(tmp_hardwareID))
                {
                    comEntry = tmp_reg.Substring(0, tmp_reg.LastIndexOf("&") + 1);
                    break;
                }
            }

            if (comEntry == null)
                throw new System.IO.IOException(
                    "Unable to find USB address of the Microchip connected device.");

            subkey2 = Registry.LocalMachine.OpenSubKey(
                "SYSTEM\\ControlSet001\\Enum\\USB\\VID_04D8&PID_00DF&MI_00");

            if (subkey2 == null)
                throw new System.IO.IOException(
                    "Microchip subkey2 not found in the registry");

            subkey2Names = subkey2.GetSubKeyNames();

            for (int i = 0; i < subkey2Names.Length; i++)
            {
                string tmp_reg2 = subkey2Names[i];

                // The instance under the other interface that shares that prefix holds PortName in
                // its Device Parameters subkey.
                if (tmp_reg2.StartsWith(comEntry))
                {
                    comPort = (string)subkey2.OpenSubKey(tmp_reg2 ?? "").OpenSubKey("Device Parameters").GetValue("PortName");
                    break;
                }
            }

            if (comPort == null)
                throw new System.IO.IOException(
                    "Microchip connected device COM port entry not found in the registry.");

            // The third ';'-separated field becomes the version, so an ID with fewer than three
            // fields throws here. Manufacturer and model are fixed strings.
            string[] hardwareIDParts = deviceHardwareID.Split(new char[] { ';' });

            return new MicrochipDeviceInfo("Talvotro Labor GmbH", "Site VSWR SPA2",
                hardwareIDParts[2], comPort);
        }

        /// <summary>
        /// Result holder whose fields are set once in the constructor.
        /// </summary>
        public class MicrochipDeviceInfo
        {
            public readonly string Manufacturer;
            public readonly string Model;
            public readonly string Version;
            public readonly string ComPort;

            public MicrochipDeviceInfo(string manufacturer, string model, string version, string comPort)
            {
                Manufacturer = manufacturer;
                Model = model;
                Version = version;
                ComPort = comPort;
            }
        }
    }

}
