/*
 * Holds a start and a stop angle as two named AngleRange parameters. Check validates them, so run
 * it before anything uses the pair.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Common.Exceptions;
using Elvadex.Hardware.Drivers.Parameter;

namespace Elvadex.MeasurementLogic.Parameters
{
    [Serializable]
    [DataContract]
    public class RotationRange : DeviceParameterRange<AngleRange>
    {
        public RotationRange(AngleMagnitude start, AngleMagnitude stop) : base()
        {
            // Registers ExpandableObjectConverter on this instance only, so property grids can
            // expand Start and Stop into their own editable entries.
            TypeDescriptor.AddAttributes(this, new TypeConverterAttribute(typeof(ExpandableObjectConverter)));
            Start = new AngleRange("Start", start);
            // This assignment is necessary to restore the default converter
            Stop = new AngleRange("Stop", stop);
        }

        public void Check()
        {
            if (Start == null || Start.Magnitude == null)
                throw new InvalidParameterException("Start must be set");
            
            if (Stop == null || Stop.Magnitude == null)
                throw new InvalidParameterException("Stop must be set");

            var start = Start.Magnitude.GetValue(AngleUnit.Degree);
            var stop = Stop.Magnitude.GetValue(AngleUnit.Degree);

            // Both values are compared in degrees and must be strictly increasing: start 10° with
            // stop 10° throws, start 0° with stop 90° passes.
            if (start >= stop)
            {
                throw new InvalidParameterException("Start must be less than Stop");
            }
        }
    }
}
