namespace Daltalix.Hardware.Communication
{
    /// <summary>
    /// An instrument's identity (from its *IDN? answer) and where it is connected. Interface holds
    /// the name of an Interfaces member, e.g. "GPIB" or "TCPIP".
    /// </summary>
    public class DeviceInfo
    {
        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public string SerialNo { get; set; }

        public string Version { get; set; }

        public string IDNResponse { get; set; }

        public string Interface { get; set; }

        public string Address { get; set; }

        public string Slot { get; set; }
    }
}
