/*
 * Holds one angle and dimensionless value as a point for AngleUnitLessSeries.
 */
using System;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{
    [Serializable]
    [DataContract]
    public class AngleUnitLessItem : IMagnitudes
    {
        public AngleUnitLessItem(AngleMagnitude angle, UnitLessMagnitude magnitude)
        {
            Amplitude = magnitude;
            Angle = angle;
        }

        #region Properties

        [DataMember]
        public UnitLessMagnitude Amplitude { get; set; }

        [DataMember]
        public AngleMagnitude Angle { get; set; }

        /// <summary>
        /// Angle comes first and is mapped by AngleUnitLessSeries.Add to the X unit; the unitless
        /// Amplitude is second and mapped to Y.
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
