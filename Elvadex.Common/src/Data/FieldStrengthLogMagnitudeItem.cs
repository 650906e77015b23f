/*
 * Holds one field strength and log-scale level reading as a point for
 * FieldStrengthLogMagnitudeSeries, marked for both binary and data contract serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{
    [Serializable]
    [DataContract]
    public class FieldStrengthLogMagnitudeItem : IMagnitudes
    {
        public FieldStrengthLogMagnitudeItem(FieldStrengthMagnitude fieldStrength, LogMagnitude amplitude)
        {
            FieldStrength = fieldStrength;
            Amplitude = amplitude;
        }

        #region Properties

        [DataMember]
        public FieldStrengthMagnitude FieldStrength { get; set; }

        [DataMember]
        public LogMagnitude Amplitude { get; set; }

        /// <summary>
        /// FieldStrength is the first magnitude, mapped to the series X unit; Amplitude is second,
        /// mapped to the Y log unit.
        /// </summary>
        public IMagnitude Magnitude1
        {
            get
            {
                return FieldStrength;
            }
        }
        public IMagnitude Magnitude2
        {
            get
            {
                return Amplitude;
            }
        }

        #endregion Properties
    }
}
