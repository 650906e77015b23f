/*
 * Bundles four values, all given to the constructor: the single LogMagnitude readings P1pre and
 * P6pre, the FieldStrengthMagnitude E1pre and the per-frequency series P1max. The setters stay
 * public, so callers can replace any value after construction.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Procedures
{

    public class TEMCellFunctionalityCheckResult
    {
        #region Constructors

        public TEMCellFunctionalityCheckResult(LogMagnitude p1Pre, LogMagnitude p6Pre, FieldStrengthMagnitude e1Pre, FrequencyLogMagnitudeSeries p1max)
        {
            P1pre = p1Pre;
            P6pre = p6Pre;
            E1pre = e1Pre;
            P1max = p1max;
        }

        #endregion
        #region Public Properties

        public FrequencyLogMagnitudeSeries P1max { get; set; }

        public LogMagnitude P1pre { get; set; }

        public LogMagnitude P6pre { get; set; }

        public FieldStrengthMagnitude E1pre { get; set; }
        #endregion
    }
}
