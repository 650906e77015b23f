/*
 * Abstract base for comb generator drivers that adds a fixed device type name and an overridable
 * frequency setter to the broadband signal generator driver.
 */
using Daltalix.Hardware.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers.Parameter;
namespace Elvadex.Hardware.Drivers
{
    public abstract class CombGeneratorDriver : BroadbandSignalGeneratorDriver
    {
        protected CombGeneratorDriver() : base() { }
        protected CombGeneratorDriver(Daltalix.Hardware.Common.DeviceDriver driver) : base(driver) { }
        /// <summary>
        /// Empty by default, so the call does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void SetFrequency(FrequencyMagnitude magnitude)
        {
        }
        public override string DeviceTypeName
        {
            get { return "Comb Generator"; }
        }
    }
}
