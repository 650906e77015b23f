/*
 * Holds the results of a standard antenna functionality check in an anechoic chamber: a frequency
 * log-magnitude series, two log magnitudes and a field-strength value. All four are set by the
 * constructor and stay publicly settable.
 */
using Elvadex.Common.Data;




namespace Elvadex.MeasurementLogic.Procedures
{
    public class AnechoicChamberStdAntennaFunctionalityCheckResult
    {
        /// <summary>
        /// The parameter order differs from the property order, because p1max comes last.
        /// </summary>
        public AnechoicChamberStdAntennaFunctionalityCheckResult(LogMagnitude p1Pre, LogMagnitude p8Pre, FieldStrengthMagnitude e1Pre, FrequencyLogMagnitudeSeries p1max)
        {
            P1max = p1max;
            P1pre = p1Pre;
            P8Pre = p8Pre;
            E1pre = e1Pre;          
        }



        public FrequencyLogMagnitudeSeries P1max
        {
            get;
            set;
        }
        
        public LogMagnitude P1pre
        {
            get;
            set;
        }
        
        public LogMagnitude P8Pre
        {
            get;
            set;
        }
        
        public FieldStrengthMagnitude E1pre
        {
            get;
            set;
        }
    }
}
