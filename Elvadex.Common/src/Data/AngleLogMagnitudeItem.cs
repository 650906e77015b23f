/*
 * Holds one angle and log-scale level reading as a point for AngleLogMagnitudeSeries.
 */
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{
    public class AngleLogMagnitudeItem : IMagnitudes
    {
        public AngleLogMagnitudeItem(AngleMagnitude angle, LogMagnitude amplitude)
        {
            Amplitude = amplitude;
            Angle = angle;
        }

        #region Properties

        [DataMember]
        public LogMagnitude Amplitude { get; set; }

        [DataMember]
        public AngleMagnitude Angle { get; set; }
        
        /// <summary>
        /// Angle is exposed first and Amplitude second; AngleLogMagnitudeSeries.Add converts them
        /// to its X and Y units in that order.
        /// </summary>
        public IMagnitude Magnitude1
        {
            get
            {
                return Angle;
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
