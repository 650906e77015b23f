using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using System;
using Elvadex.Common.Exceptions;
using System.Runtime.Serialization;
namespace Elvadex.MeasurementLogic.Parameters
{
    /// <summary>
    /// Magnetic field strength range data class.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FieldStrengthRange : DeviceParameterRange<Elvadex.Hardware.Drivers.Parameter.FieldStrengthRange>
    {
        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="start">Start.</param>
        /// <param name="stop">Stop.</param>
        public FieldStrengthRange(FieldStrengthMagnitude start, FieldStrengthMagnitude stop)
        {
            // Coverity[fun_call_w_exception]
            base.Start = new Elvadex.Hardware.Drivers.Parameter.FieldStrengthRange("Start", start);
            // Coverity[fun_call_w_exception]
            base.Stop = new Elvadex.Hardware.Drivers.Parameter.FieldStrengthRange("Stop", stop);
        }

        /// <summary>
        /// Check for validity.
        /// </summary>
        public void Check()
        {
            // Coverity[fun_call_w_exception]
            if (this.Start == null)
            {
                // Coverity[fun_call_w_exception]
                throw new InvalidParameterException("Start must be set");
            }
            // Coverity[fun_call_w_exception]
            else if (this.Start.Magnitude == null)
            {
                // Coverity[fun_call_w_exception]
                throw new InvalidParameterException("Start must be set");
            }
            // Coverity[fun_call_w_exception]
            if (this.Stop == null)
            {
                // Coverity[fun_call_w_exception]
                throw new InvalidParameterException("Stop must be set");
            }
            // Coverity[fun_call_w_exception]
            else if (this.Stop.Magnitude == null)
            {
                // Coverity[fun_call_w_exception]
                throw new InvalidParameterException("Stop must be set");
            }
            // Coverity[fun_call_w_exception]
            decimal? value = this.Start.Magnitude.GetValue(FieldStrengthUnit.uT);
            // Coverity[fun_call_w_exception]
            decimal? value2 = this.Stop.Magnitude.GetValue(FieldStrengthUnit.uT);
            // Coverity[fun_call_w_exception]
            if (value.GetValueOrDefault() >= value2.GetValueOrDefault() && value.HasValue && value2.HasValue)
            {
                // Coverity[fun_call_w_exception]
                throw new InvalidParameterException("Start must be less than Stop");
            }
        }
    }
}
