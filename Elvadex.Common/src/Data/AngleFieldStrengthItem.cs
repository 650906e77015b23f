/*
 * Holds one angle and field strength reading as a point for AngleFieldStrengthSeries.
 */
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{
    public class AngleFieldStrengthItem : IMagnitudes
    {
        public AngleFieldStrengthItem(AngleMagnitude angle, FieldStrengthMagnitude fieldStrength)
        {
            FieldStrength = fieldStrength;
            Angle = angle;
        }

        #region Properties

        [DataMember]
        public FieldStrengthMagnitude FieldStrength { get; set; }

        [DataMember]
        public AngleMagnitude Angle { get; set; }
        
        /// <summary>
        /// The angle is the first magnitude, which AngleFieldStrengthSeries.Add converts to the
        /// series X unit; Magnitude2, the field strength, goes to Y.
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
                return FieldStrength;
            }
        }

        #endregion Properties
    }
}
