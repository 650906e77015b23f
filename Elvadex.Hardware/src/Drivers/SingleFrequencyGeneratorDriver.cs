/*
 * Abstract base for single-frequency signal generators built on PowerDriver that leaves Init,
 * Start, SetFrequency and both SetPowerLevel overloads to subclasses. The only shared behaviour is
 * SetDelay, which blocks the calling thread for the time the given parameter holds.
 */
using Daltalix.Hardware.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System.Threading;

namespace Elvadex.Hardware.Drivers
{
    public abstract class SingleFrequencyGeneratorDriver : PowerDriver, ISingleFrequencySignalGeneratorDriver
    {
        #region Constructors

        protected SingleFrequencyGeneratorDriver() : base() { }

        protected SingleFrequencyGeneratorDriver(Daltalix.Hardware.Common.DeviceDriver driver) : base(driver) { }


        #endregion Constructors

        #region Abstract

        public abstract void Init();

        public abstract void Start();

        #endregion Abstract

        #region ISingleFrequencySignalGeneratorDriver Members

        public abstract void SetFrequency(FrequencyMagnitude magnitude);

        public abstract void SetPowerLevel(IDeviceParameter power);

        public abstract void SetPowerLevel(IDeviceParameter power, IDeviceParameter delay);

        public virtual void SetDelay(IDeviceParameter power)
        {
            // The argument, despite its name, must be a TimeParameter or the cast throws. Its
            // value is converted to milliseconds and truncated to int before sleeping: 1.5 s waits
            // 1500 ms, and 2.7 ms waits 2 ms.
            Thread.Sleep((int)((TimeParameter)power).Magnitude.GetValue(TimeUnit.ms).Value);
        }
        #endregion ISingleFrequencySignalGeneratorDriver Members
    }
}
