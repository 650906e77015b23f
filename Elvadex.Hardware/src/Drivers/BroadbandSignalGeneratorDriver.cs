/*
 * Abstract base for broadband signal generator drivers that adds a fixed display name as the
 * device type to PowerDriver. Both constructors only pass through to the base, and PowerOff does
 * nothing unless a subclass overrides it.
 */
using Daltalix.Hardware.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers
{
    public abstract class BroadbandSignalGeneratorDriver : PowerDriver
    {
        public const string Displayname = "Broadband Signal Generator";

        #region Constructors

        protected BroadbandSignalGeneratorDriver() : base() { }

        protected BroadbandSignalGeneratorDriver(Daltalix.Hardware.Common.DeviceDriver driver) : base(driver) { }

        #endregion Constructors

        #region Properties

        public override string DeviceTypeName
        {
            get { return Displayname; }
        }

        #endregion Properties

        public virtual void PowerOff()
        {
        }
    }
}
