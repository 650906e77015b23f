/*
 * Base for single-frequency network analyzer drivers. It names the device type and makes the
 * S-parameter, sweep time and power setters throw until a driver overrides them, while SetRbw is
 * silently ignored. GetPowerSeries derives default minimum and maximum power limit lines from the
 * driver's own device parameters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers
{
    public abstract class NetworkAnalyzerSFDriver : SingleFrequencyReceiverDriver
    {
        public const string Displayname = "Network Analyzer SF";

        public override string DeviceTypeName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Displayname; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void SetSParameter(IDeviceParameter sParameter)
        {
            // Drivers that can set an S-parameter must override this, because calling the base
            // throws.
            throw new NotImplementedException("Setting S-parameter on devices is not implemented.");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void SetSweepTime(IDeviceParameter parameter)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Unlike the other setters, the base accepts this call and does nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void SetRbw(IDeviceParameter parameter)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void SetPowerLevel(IDeviceParameter power)
        {
            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual List<FrequencyLogMagnitudeSeries> GetPowerSeries()
        {
            // Fallback minimum level, in dBm, used when no power parameter gives a minimum.
            int minPowerValue = -100;

            LogMagnitudeParameter power = DeviceParameters.Get<LogMagnitudeParameter>(POWERLEVEL);

            // A driver may publish its power level under either name; POWERLEVEL is tried first.
            if (power == null)
                power = DeviceParameters.Get<LogMagnitudeParameter>(POWERLEVEL1);

            // These defaults are used as they stand when the driver has no FrequencyRange
            // parameter. A range that is found replaces both, and its Min and Max must then hold
            // values.
            decimal minFrequency = 0, maxFrequency = 100000;

            var frequencyRange = DeviceParameters.Get<FrequencyRange>(FREQUENCYRANGE);

            if (frequencyRange != null)
            {
                minFrequency = frequencyRange.Min.ValueInDefaultUnit.Value;
                maxFrequency = frequencyRange.Max.ValueInDefaultUnit.Value;
            }

            var minPower = power?.Min;
            var maxPower = power?.Max;

            // Each limit falls back on its own. For example, with no power parameter the Min
            // series runs at -100 dBm and the Max series at 0 dBm, both across 0 to 100000.
            if (maxPower == null)
                maxPower = new LogMagnitude(0, LogUnit.dBm);

            if (minPower == null)
                minPower = new LogMagnitude(minPowerValue, LogUnit.dBm);

            List < FrequencyLogMagnitudeSeries> points = new List<FrequencyLogMagnitudeSeries>
            {
                new FrequencyLogMagnitudeSeries("Min", minFrequency, maxFrequency, minPower),
                new FrequencyLogMagnitudeSeries("Max", minFrequency, maxFrequency, maxPower)
            };

            return points;

        }

    }
}
