namespace Daltalix.Hardware.Communication
{
    /// <summary>
    /// Instrument interfaces, named as the VISA resource prefix and as the Interface values of the
    /// device descriptions.
    /// </summary>
    public enum Interfaces
    {
        GPIB,
        TCPIP,
        USB,
        ASRL
    }
}
