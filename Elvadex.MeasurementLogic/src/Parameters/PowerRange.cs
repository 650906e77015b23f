/*
 * Defines a power range as two hardware power parameters named "Min" and "Max", built from log
 * magnitudes. Check validates that both are set and in increasing order.
 */
using Elvadex.Common.Data;
using Elvadex.Common.Exceptions;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Parameters
{
    [Serializable]
    [DataContract]
    public class PowerRange : DeviceParameterRange<Hardware.Drivers.Parameter.PowerRange>
    {
        public PowerRange(LogMagnitude start, LogMagnitude stop)
        {
            Start = new Hardware.Drivers.Parameter.PowerRange("Min", start);
            Stop = new Hardware.Drivers.Parameter.PowerRange("Max", stop);
        }

        public void Check()
        {
            // Min is checked first, so when both ends are missing the error names Min.
            if (Start?.Magnitude == null)
            {
                throw new InvalidParameterException("Min must be set");
            }
            else if (Stop?.Magnitude == null)
            {
                throw new InvalidParameterException("Max must be set");
            }

            // Both ends are compared in dB. Equal values count as invalid, so a range from 10 dB
            // to 10 dB throws.
            var min = Start.Magnitude.GetValue(LogUnit.dB);
            var max = Stop.Magnitude.GetValue(LogUnit.dB);

            if (min >= max)
            {
                throw new InvalidParameterException("Min must be less than Max");
            }
        }
    }
}
