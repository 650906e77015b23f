/*
 * Holds the four distance settings of a transmit antenna: lower and upper limits for the
 * horizontal and vertical cases. The constructor gives each one a default, vertical 100–150 cm and
 * horizontal 100–200 cm. The properties then expose those same stored parameter objects.
 */
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Parameters
{
    [Serializable()]
    [DataContract]
    public class TransmitAntennaHeight
    {
        [DataMember]
        private DistanceParameter _horizontalLower;
        [DataMember]
        private DistanceParameter _horizontalUpper;
        [DataMember]
        private DistanceParameter _verticalLower;
        [DataMember]
        private DistanceParameter _verticalUpper;

        #region Constructors

        public TransmitAntennaHeight()
        {
            _verticalLower = new DistanceParameter("Vl", "100cm");
            _verticalUpper = new DistanceParameter("Vu", "150cm");
            _horizontalLower = new DistanceParameter("HLC", "100cm");
            _horizontalUpper = new DistanceParameter("Hu", "200cm");
        }

        #endregion

        #region Properties

        /// <summary>
        /// There are no setters, so only the constructor or deserialization assigns these fields.
        /// </summary>
        public DistanceParameter HorizontalLower { get { return _horizontalLower; } }
        public DistanceParameter HorizontalUpper { get { return _horizontalUpper; } }
        public DistanceParameter VerticalLower { get { return _verticalLower; } }
        public DistanceParameter VerticalUpper { get { return _verticalUpper; } }

        #endregion
    }
}
