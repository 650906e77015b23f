/*
 * Holds chart view settings and the selected frequency unit as a data contract. Changing the unit
 * remembers the unit it replaced and copies the new unit's name to Globals.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Common.Data;

namespace Elvadex.MeasurementModules.Gui
{
    [Serializable]
    [DataContract]
    public class GuiState
    {
        [DataMember]
        public int ChartViewIndex { get; set; }

        [DataMember]
        public bool XLogChart { get; set; }

        [DataMember]
        public bool YLogChart { get; set; }

        [DataMember]
        public double Orientation { get; set; }

        [DataMember(EmitDefaultValue = true)]
        private FrequencyUnit _frequencyUnit;

        /// <summary>
        /// Not a data member, so a deserialized instance can hold zero (the enum default) here.
        /// </summary>
        private FrequencyUnit _frequencyUnitPrevious;

        public FrequencyUnit FrequencyUnit
        {
            get
            {
                return _frequencyUnit;
            }

            set
            {
                // Keeps the replaced unit. Assigning the same unit twice leaves current and
                // previous equal.
                FrequencyUnitPrevious = _frequencyUnit;
                _frequencyUnit = value;
                Globals.FrequencyUnit = value.ToString();
            }
        }

        public FrequencyUnit FrequencyUnitPrevious
        {
            get
            {
                // A zero field means no previous unit was recorded, so the current unit is
                // reported instead.
                if (_frequencyUnitPrevious == 0)
                {
                    _frequencyUnitPrevious = _frequencyUnit;
                }

                return _frequencyUnitPrevious;
            }

            private set
            {
                _frequencyUnitPrevious = value;
            }
        }

        public GuiState()
        {
            // Both start at MHz, so previous equals current until the first change.
            _frequencyUnit = FrequencyUnit.MHz;
            _frequencyUnitPrevious = FrequencyUnit.MHz;
        }
    }
}
