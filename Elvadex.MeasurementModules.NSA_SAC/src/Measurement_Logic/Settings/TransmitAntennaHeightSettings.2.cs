/*
 * Keeps four serializable distance parameters, a lower and an upper height for each of the
 * horizontal and vertical cases, and locks or unlocks them together through one flag.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings
{
    [Serializable]
    [DataContract]
    public class TransmitAntennaHeightSettings
    {
        /// <summary>
        /// Each field is a data member, so the parameters, including their values and lock state,
        /// are what gets stored and restored.
        /// </summary>
        [DataMember] private DistanceParameter _horizontalLower;
        [DataMember] private DistanceParameter _horizontalUpper;
        [DataMember] private DistanceParameter _verticalLower;
        [DataMember] private DistanceParameter _verticalUpper;

        public TransmitAntennaHeightSettings()
        {
            // New instances start at 100cm–200cm horizontally and 100cm–150cm vertically, so each
            // lower default lies below its upper one.
            _horizontalLower = new DistanceParameter("Hl", "100cm", null, null, null);
            _horizontalUpper = new DistanceParameter("Hu", "200cm", null, null, null);
            _verticalLower = new DistanceParameter("Vl", "100cm", null, null, null);
            _verticalUpper = new DistanceParameter("Vu", "150cm", null, null, null);
        }

        public DistanceParameter HorizontalLower
        {
            get { return _horizontalLower; }
        }

        public DistanceParameter HorizontalUpper
        {
            get { return _horizontalUpper; }
        }

        public DistanceParameter VerticalLower
        {
            get { return _verticalLower; }
        }

        public DistanceParameter VerticalUpper
        {
            get { return _verticalUpper; }
        }

        public bool IsLocked
        {
            get
            {
                // Only the horizontal lower parameter is read, so this reports the shared state
                // only while all four were last set through this property.
                return _horizontalLower.IsLocked;
            }
            set
            {
                // Writes the same value to all four parameters so they lock or unlock as one
                // group.
                _horizontalLower.IsLocked = value;
                _horizontalUpper.IsLocked = value;

                _verticalLower.IsLocked = value;
                _verticalUpper.IsLocked = value;
            }
        }
    }
}
