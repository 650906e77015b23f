/*
 * Adapts the generic device range to frequencies. It can be built empty, from one text range, or
 * from two magnitudes. Check validates a range before use, and ToDeviceParameter turns both ends
 * into the single min/max parameter used by the hardware layer.
 */
using Elvadex.Common.Data;
using Elvadex.Common.Exceptions;
using Elvadex.Common.IO;
using System;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Parameters
{
    [Serializable()]
    [DataContract]
    public class FrequencyRange : DeviceParameterRange<Hardware.Drivers.Parameter.FrequencyRange>
    {
        /// <summary>
        /// A range with neither end set yet.
        /// </summary>
        public FrequencyRange()
        {
        }

        public FrequencyRange(String rangeString)
        {
            // Only the first two pieces from ParseRange are used, as start and stop.
            var range = Utils.ParseRange(rangeString);

            // Commas become dots so that a decimal comma parses, e.g. " 1,5 GHz" becomes "1.5
            // GHz".
            var startStr = range[0].Trim().Replace(',', '.');
            Start = new Hardware.Drivers.Parameter.FrequencyRange("Start", startStr);

            var stopStr = range[1].Trim().Replace(',', '.');
            Stop = new Hardware.Drivers.Parameter.FrequencyRange("Stop", stopStr);
        }

        public FrequencyRange(FrequencyMagnitude start, FrequencyMagnitude stop)
        {
            Start = new Hardware.Drivers.Parameter.FrequencyRange("Start", start);

            Stop = new Hardware.Drivers.Parameter.FrequencyRange("Stop", stop);
        }

        public Hardware.Drivers.Parameter.FrequencyRange ToDeviceParameter()
        {
            // The ends pass as text, Start as min and Stop as max, in a parameter named
            // "FrequencyRange".
            return new Hardware.Drivers.Parameter.FrequencyRange("FrequencyRange",
                max: Stop.ValueAsString, min: Start.ValueAsString);
        }

        public void Check()
        {
            // The null checks run before any Magnitude access, so an unset end gives an
            // InvalidParameterException rather than a NullReferenceException.
            if (Start == null)
                throw new InvalidParameterException("Start must be set");

            if (Start.Magnitude == null)
                throw new InvalidParameterException("Start must be set");

            if (Stop == null || Stop.Magnitude == null)
                throw new InvalidParameterException("Stop must be set");

            // Both ends are converted to Hz, so differing units compare correctly: 900 MHz against
            // 1 GHz compares 900000000 with 1000000000. If either value is null, the lifted >= is
            // false and no exception is thrown.
            decimal? cmpStart = Start.Magnitude.GetValue(FrequencyUnit.Hz);
            decimal? cmpStop = Stop.Magnitude.GetValue(FrequencyUnit.Hz);

            // Equal ends are rejected, so the range must be non-empty.
            if (cmpStart >= cmpStop)
                throw new InvalidParameterException("Start must be less than Stop");
        }
    }
}
