/*
 * Abstract signal generator driver that reports its fixed device type name and reduces the
 * power-with-delay call to a plain power setting.
 */
using Daltalix.Hardware.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers.Parameter;
namespace Elvadex.Hardware.Drivers
{
    public abstract class SignalGeneratorDriver : SingleFrequencyGeneratorDriver
    {
        public const string Displayname = "Signal Generator";
        protected SignalGeneratorDriver() : base() { }
        protected SignalGeneratorDriver(Daltalix.Hardware.Common.DeviceDriver driver) : base(driver) { }
        public override string DeviceTypeName
        {
            get { return Displayname; }
        }

        /// <summary>
        /// The delay argument is dropped, and only the power is passed to the single-argument
        /// overload.
        /// </summary>
        public override void SetPowerLevel(IDeviceParameter power, IDeviceParameter delay)
        {
            SetPowerLevel(power);
        }
    }
}
