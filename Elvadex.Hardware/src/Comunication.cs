/*
 * Enumerates interface kinds: a plain GPIB entry, GPIB0 through GPIB9, TCPIP, USB, ASRL, RS232 and
 * None.
 */
namespace Elvadex.Hardware.Comunication
{
    public enum Interfaces
    {
        GPIB,
        GPIB0,
        GPIB1,
        GPIB2,
        GPIB3,
        GPIB4,
        GPIB5,
        GPIB6,
        GPIB7,
        GPIB8,
        GPIB9,
        TCPIP,
        USB,
        ASRL,
        RS232,
        None
    }
}
