/*
 * Holds a distance sweep as a Start and Stop pair, built from a range string or from two
 * magnitudes, and validates it with Check.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Common.Exceptions;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers.Parameter;

namespace Elvadex.MeasurementLogic.Parameters
{
    [Serializable]
    [DataContract]
    public class DistanceRange : DeviceParameterRange<Elvadex.Hardware.Drivers.Parameter.DistanceRange>
    {
        public DistanceRange(string rangeString):base()
        {
            string[] range = Utils.ParseRange(rangeString);
            // Commas become dots, so "1,5" is read as 1.5; only the first two parsed parts are
            // used.
            Start = new Elvadex.Hardware.Drivers.Parameter.DistanceRange("Start", new DistanceMagnitude(range[0].Trim().Replace(',','.')));
            Stop = new Elvadex.Hardware.Drivers.Parameter.DistanceRange("Stop", 
                new DistanceMagnitude(range[1].Trim().Replace(',', '.')));            
        }

        public DistanceRange(DistanceMagnitude start, DistanceMagnitude stop):base()
        {
            Start = new Elvadex.Hardware.Drivers.Parameter.DistanceRange("Start", start);
            Stop = new Elvadex.Hardware.Drivers.Parameter.DistanceRange("Stop", stop);     
        }

        public void Check()
        {
            if (Start == null || Start.Magnitude == null)
                throw new InvalidParameterException("Start must be set");
            if (Stop == null || Stop.Magnitude == null)
                throw new InvalidParameterException("Stop must be set");

            // Both ends are converted to micrometers so differing units compare correctly; if
            // either value is null the comparison below is false and nothing is thrown.
            decimal? start = Start.Magnitude.GetValue(DistanceUnit.micrometer);
            decimal? stop = Stop.Magnitude.GetValue(DistanceUnit.micrometer);
            // Equal ends also fail: a start and stop of 2000 µm each throws.
            if (start >= stop)
                throw new InvalidParameterException("Start must be less than Stop");
        }
    }
}
