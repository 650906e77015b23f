/*
 * Plain data holder bundling three single readings and one frequency-indexed log-magnitude series,
 * all set by the constructor.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Procedures
{
    public class AnechoicChamberTransferStdFunctionalityCheckResult
    {
        public FrequencyLogMagnitudeSeries P1max { get; set; }
        public LogMagnitude P1pre { get; set; }
        public LogMagnitude P8pre { get; set; }
        public FieldStrengthMagnitude E1pre { get; set; }

        /// <summary>
        /// The argument order differs from the property order: the series comes last, after the
        /// field strength. The setters stay public, so callers can still replace any value later.
        /// </summary>
        public AnechoicChamberTransferStdFunctionalityCheckResult(LogMagnitude p1pre, LogMagnitude p8pre, FieldStrengthMagnitude e1pre, FrequencyLogMagnitudeSeries p1max)
        {
            P1pre = p1pre;
            E1pre = e1pre;
            P8pre = p8pre;
            P1max = p1max;
        }
    }
}
