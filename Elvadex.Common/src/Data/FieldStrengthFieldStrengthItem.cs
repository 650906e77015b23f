/*
 * Holds one field strength reading against a field strength domain value, as a point for
 * FieldStrengthFieldStrengthSeries.
 */
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{
    public class FieldStrengthFieldStrengthItem : IMagnitudes
    {
        public FieldStrengthFieldStrengthItem(FieldStrengthMagnitude domainValue, FieldStrengthMagnitude fieldStrength)
        {
            FieldStrength = fieldStrength;
            DomainValue = domainValue;
        }

        #region Properties

        [DataMember]
        public FieldStrengthMagnitude FieldStrength { get; set; }

        [DataMember]
        public FieldStrengthMagnitude DomainValue { get; set; }
        
        /// <summary>
        /// DomainValue is the first magnitude and goes to the series X unit; FieldStrength is
        /// second and goes to Y, matching the constructor's parameter order.
        /// </summary>
        public IMagnitude Magnitude1
        {
            get
            {
                return DomainValue;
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
