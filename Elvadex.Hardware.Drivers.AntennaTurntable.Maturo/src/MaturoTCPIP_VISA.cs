namespace Elvadex.Hardware.Drivers.AntennaTurntable.Maturo
{
    using Elvadex.Hardware.Comunication;
    using Elvadex.Hardware.Drivers.Parameter;
    using Elvadex.Hardware.Drivers.Parameter.Base;

    /// <summary>
    /// Antenna turntable Maturo with network interface, LAN or WLAN
    /// </summary>
    /// <seealso cref="Maturo" />
    [DeviceDriver]
    public class MaturoTCPIP_VISA : Maturo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MaturoTCPIP_VISA"/> class.
        /// </summary>
        public MaturoTCPIP_VISA()
            : base()
        {
            // Both model values here match a check in ConfigureConnection, so the connection
            // always ends commands with a zero termination character and sends the turntable
            // switch command.
            models = new StringParameter(new[] { Maturo.FCU_TT_ID, "NCD" });
            _interface = new EnumParameter<Interfaces>(Interfaces.TCPIP, Interfaces.TCPIP.ToString());
            // The first value is the default address, and it carries a port after the colon.
            _address = new StringParameter("172.16.0.8:200", new[] { "172.16.0.8:200", "172.16.0.8" });
            version = 1F;
        }

        /// <summary>
        /// Gets the type of the device.
        /// </summary>
        /// <value>
        /// The type of the device.
        /// </value>
        public override System.Type DeviceType
        {
            get { return typeof(AntennaTurntableDriver); }
        }
    }
}
