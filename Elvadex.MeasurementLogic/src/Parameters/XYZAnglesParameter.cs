/*
 * Holds one angle range per axis, X, Y and Z, all built from the same whole-degree limits, default
 * value and predefined value list. The properties return the stored AngleRange objects.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using System;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Parameters
{
    [Serializable()]
    [DataContract]
    public class XYZAnglesParameter
    {
        [DataMember]
        private AngleRange _x;
        [DataMember]
        private AngleRange _y;
        [DataMember]
        private AngleRange _z;

        #region Constructors

        /// <summary>
        /// Each integer gets a degree sign, so start -90, stop 90 and default 0 become "-90°",
        /// "90°" and "0°". No check here that start is below stop or that the default lies between
        /// them.
        /// </summary>
        public XYZAnglesParameter(int start, int stop, int defaultValue, string[] predefinedValues)
        {
            _x = new AngleRange("X", defaultValue.ToString() + "°", start.ToString() + "°", stop.ToString() + "°");
            // All three axes are given the same predefinedValues array argument.
            _x.PredefinedValues = predefinedValues;
            _y = new AngleRange("Y", defaultValue.ToString() + "°", start.ToString() + "°", stop.ToString() + "°");
            _y.PredefinedValues = predefinedValues;
            _z = new AngleRange("Z", defaultValue.ToString() + "°", start.ToString() + "°", stop.ToString() + "°");
            _z.PredefinedValues = predefinedValues;
        }

        #endregion

        #region Properties

        public AngleRange X { get { return _x; } }
        public AngleRange Y { get { return _y; } }
        public AngleRange Z { get { return _z; } }

        #endregion
    }
}
