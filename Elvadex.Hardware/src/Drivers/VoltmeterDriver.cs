/*
 * Abstract voltmeter driver that adds only its reported device type name.
 */
namespace Elvadex.Hardware.Drivers
{
    public abstract class VoltmeterDriver : BroadbandSignalReceiverDriver
    {
        public override string DeviceTypeName => "Voltmeter";
    }
}
