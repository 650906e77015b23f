/*
 * Builds minimum and maximum power and gain envelopes from the driver's device parameters. Each
 * method looks up a log-magnitude parameter and an optional frequency range, fills in any missing
 * bounds with defaults, and returns a "Min" series and a "Max" series over the same frequency
 * span. Both methods are virtual, so subclasses can replace them.
 */
using System;
using System.Collections.Generic;
using Daltalix.Hardware.Common;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers
{
	public abstract class PowerDriver : DeviceDriver, IPowerDriver
	{
        /// <summary>
		/// Default Constructor
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected PowerDriver()
		{
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected PowerDriver(Daltalix.Hardware.Common.DeviceDriver driver) : base(driver)
		{
		}

		#region IPowerDriver Members

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public virtual List<Elvadex.Common.Data.FrequencyLogMagnitudeSeries> GetPowerSeries()
		{
			decimal minPower = -100;
			// If the POWERLEVEL key is absent, the POWERLEVEL1 key is tried next; an exception is
			// thrown only when neither key is present.
			LogMagnitudeParameter parameter = this.DeviceParameters.Get<LogMagnitudeParameter>(PowerDriver.POWERLEVEL);
			if (parameter == null)
			{
				parameter = this.DeviceParameters.Get<LogMagnitudeParameter>(PowerDriver.POWERLEVEL1);
				if (parameter == null)
				{
					throw new Exception("PowerLevel parameter is missing");
				}
			}
			// These defaults, 0 to 100000 in whatever unit the series expects, apply only when no
			// FREQUENCYRANGE parameter is present.
			decimal minFreq = 0;
			decimal maxFreq = 100000;
			FrequencyRange range = this.DeviceParameters.Get<FrequencyRange>(PowerDriver.FREQUENCYRANGE);
			if (range != null)
			{
				minFreq = range.Min.ValueInDefaultUnit.Value;
				maxFreq = range.Max.ValueInDefaultUnit.Value;
			}

			Elvadex.Common.Data.LogMagnitude minAll = parameter.Min;
			Elvadex.Common.Data.LogMagnitude maxAll = parameter.Max;
			// A missing maximum becomes 0 dBm and a missing minimum becomes -100 dBm, so a
			// parameter with Max 20 dBm and no Min yields Min at -100 dBm and Max at 20 dBm.
			if (maxAll == null)
				maxAll = new Elvadex.Common.Data.LogMagnitude(0, Elvadex.Common.Data.LogUnit.dBm);
			if (minAll == null)
				minAll = new Elvadex.Common.Data.LogMagnitude(minPower, Elvadex.Common.Data.LogUnit.dBm);


			// The list always holds two entries, "Min" first, and each carries a single level
			// across minFreq to maxFreq.
			return new List<Elvadex.Common.Data.FrequencyLogMagnitudeSeries>() {
					new Elvadex.Common.Data.FrequencyLogMagnitudeSeries("Min",
                            minFreq, maxFreq,
                            minAll),
					new Elvadex.Common.Data.FrequencyLogMagnitudeSeries("Max",
                            minFreq, maxFreq,
                            maxAll)
			};
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public virtual List<Elvadex.Common.Data.FrequencyLogMagnitudeSeries> GetGainSeries()
		{
			// The gain floor defaults to -1000 and uses dB rather than dBm, because gain is a
			// ratio rather than an absolute power.
			decimal minPower = -1000;
			LogMagnitudeParameter parameter = this.DeviceParameters.Get<LogMagnitudeParameter>(PowerDriver.POWERGAIN);
			// Unlike power level, gain has no fallback key.
			if (parameter == null)
			{
				throw new Exception("PowerGain parameter is missing");
			}
			decimal minFreq = 0;
			decimal maxFreq = 100000;
			FrequencyRange range = this.DeviceParameters.Get<FrequencyRange>(PowerDriver.FREQUENCYRANGE);
			if (range != null)
			{
				minFreq = range.Min.ValueInDefaultUnit.Value;
				maxFreq = range.Max.ValueInDefaultUnit.Value;
			}

			Elvadex.Common.Data.LogMagnitude minAll = parameter.Min;
			Elvadex.Common.Data.LogMagnitude maxAll = parameter.Max;
			if (maxAll == null)
				maxAll = new Elvadex.Common.Data.LogMagnitude(0, Elvadex.Common.Data.LogUnit.dB);
			if (minAll == null)
				minAll = new Elvadex.Common.Data.LogMagnitude(minPower, Elvadex.Common.Data.LogUnit.dB);


			return new List<Elvadex.Common.Data.FrequencyLogMagnitudeSeries>() {
					new Elvadex.Common.Data.FrequencyLogMagnitudeSeries("Min",
                            minFreq, maxFreq,
                            minAll),
					new Elvadex.Common.Data.FrequencyLogMagnitudeSeries("Max",
                            minFreq, maxFreq,
                            maxAll)
			};
		}

		#endregion
	}
}
