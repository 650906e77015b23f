/*
 * Stores angle against log-scale level points, with X in degrees and Y in a LogUnit that defaults
 * to dB. The Y unit can only change while the series is empty. Once points exist, switching
 * AmplitudeUnit or setting YUnit text throws instead of rescaling. Reads can still be converted on
 * the fly through GetAmplitude.
 */
using System;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{
    [Serializable]
    [DataContract]
    public class AngleLogMagnitudeSeries : XYDataSeries
    {
        [DataMember]
        private LogUnit _amplitudeUnit;

        public AngleLogMagnitudeSeries(string name) : this(name, LogUnit.dB)
        {
        }

        public AngleLogMagnitudeSeries(string name, LogUnit amplitudeUnit) :
            base(name)
        {
            AmplitudeUnit = amplitudeUnit;
            XUnit = AngleUnit.Degree.ToText();
            XLabel = "Angle";
            YLabel = "Level";
        }

        #region Properties

        /// <summary>
        /// Text is parsed into a LogUnit and routed through AmplitudeUnit, so the same empty-series
        /// rule applies.
        /// </summary>
        public override string YUnit
        {
            set 
            { 
                AmplitudeUnit = value.ToEnumValue<LogUnit>();
            }
        }

        public LogUnit AmplitudeUnit
        {
            get
            {
                return _amplitudeUnit;
            }
            set
            {
                if (_amplitudeUnit == value)
                {
                    return;
                }

                // Stored Y values are not rescaled, so any unit change with points present is
                // refused rather than leaving values labelled with the wrong unit.
                if(Count > 0)
                {
                    throw new NotImplementedException("Automatic log unit conversion is not implemented for series yet.");
                }

                _amplitudeUnit = value;
                base.YUnit = _amplitudeUnit.ToText();
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns the raw Y value when the requested unit matches, skipping a LogMagnitude
        /// conversion; otherwise it wraps the value in a LogMagnitude and converts that, with no
        /// write back to the series.
        /// </summary>
        public decimal GetAmplitude(int i, LogUnit unit)
        {
            if (unit == AmplitudeUnit)
            {
                return GetY(i);
            }

            return new LogMagnitude(GetY(i), AmplitudeUnit).GetValue(unit).Value;
        }

        public LogMagnitude GetAmplitudeMagnitude(int i)
        {
            return new LogMagnitude(GetY(i), AmplitudeUnit);
        }

        public void Add(AngleLogMagnitudeItem item)
        {
            Add(item.Magnitude1.GetValueInUnit(XUnit).Value, item.Magnitude2.GetValueInUnit(YUnit).Value);
        }
        #endregion Methods
    }
}
