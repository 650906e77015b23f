/*
 * Abstract single-frequency spectrum analyzer driver with empty, overridable setters for RBW, span
 * and power, a required zero-span switch, and a tracking generator check. It also builds min and
 * max power limit series from the stored power and frequency-range parameters, filling in defaults
 * for any that are absent.
 */
using Daltalix.Hardware.Common;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers.Parameter;
using System.Collections.Generic;
using System;

namespace Elvadex.Hardware.Drivers
{
    [Serializable]
    public abstract class SpectrumAnalyzerSFDriver : SingleFrequencyReceiverDriver
    {
        public const string Displayname = "Spectrum Analyzer SF";

        protected SpectrumAnalyzerSFDriver() : base() { }
        protected SpectrumAnalyzerSFDriver(Daltalix.Hardware.Common.DeviceDriver driver) : base(driver) { }
        public override string DeviceTypeName
        {
            get { return Displayname; }
        }

        /// <summary>
        /// This setter and the next two are empty by default, so calls do nothing unless a subclass
        /// overrides them.
        /// </summary>
        public virtual void SetRbw(IDeviceParameter magnitude)
        {
        }

        public virtual void SetSpan(IDeviceParameter param)
        {
        }

        public virtual void SetPowerLevel(IDeviceParameter power)
        {
        }

        /// <summary>
        /// Every concrete subclass must implement this.
        /// </summary>
        public abstract void SetToZeroSpan();

        /// <summary>
        /// Returns exactly two series, "Min" then "Max", each spanning the same frequency range at
        /// a constant power bound.
        /// </summary>
        public virtual List<FrequencyLogMagnitudeSeries> GetPowerSeries()
        {
            int minPowerValue = -100;
            // If no parameter exists under the first power key, the second key is tried.
            var powerParameter = DeviceParameters.Get<LogMagnitudeParameter>(POWERLEVEL);
            if(powerParameter == null)
                powerParameter = DeviceParameters.Get<LogMagnitudeParameter>(POWERLEVEL1);

            // These defaults of 0 and 100000 in the default unit apply only when no frequency
            // range parameter exists.
            decimal minfrequncy = 0;
            decimal maxfrequncy = 100000;
             var frequencyRangeParameter=  DeviceParameters.Get<FrequencyRange>(FREQUENCYRANGE);
            if (frequencyRangeParameter != null)
            {
                minfrequncy=frequencyRangeParameter.Min.ValueInDefaultUnit.Value;
                maxfrequncy=frequencyRangeParameter.Max.ValueInDefaultUnit.Value;
            }
            // The null-conditional makes a missing power parameter give null bounds, which the
            // defaults below replace. With neither power parameter present, the series become -100
            // dBm and 0 dBm.
            var minPower = powerParameter?.Min;
            var maxPower = powerParameter?.Max;
            if (maxPower == null)
                maxPower = new LogMagnitude(0, LogUnit.dBm);
            if (minPower == null)
                minPower = new LogMagnitude(minPowerValue, LogUnit.dBm);
            return new List<FrequencyLogMagnitudeSeries>()
            {
                new FrequencyLogMagnitudeSeries("Min",minfrequncy,maxfrequncy,minPower),
                new FrequencyLogMagnitudeSeries("Max",minfrequncy,maxfrequncy,maxPower),
            };
        }

        public bool IsTrackingGeneratorSupported
        {
            get
            {
                // True whenever any parameter is registered under the tracking generator key,
                // whatever its value.
                return this.DeviceParameters.Get(TRACKINGGENERATOR) != null;
            }
        }
    }
}
