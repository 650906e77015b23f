/*
 * Carries four values as one result object: two log magnitudes P1pre and P6pre, a field strength
 * E1pre and a frequency series P1max, all set by the constructor and left writable afterwards.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.MeasurementLogic.Devices;
using System.Runtime.CompilerServices;

namespace Elvadex.MeasurementLogic.Procedures
{
    public class GTEMCellFunctionalityCheckResult
    {
        /// <summary>
        /// Arguments map by name to the properties; p1max comes last here though it is the first
        /// property declared.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GTEMCellFunctionalityCheckResult(LogMagnitude p1Pre, LogMagnitude p6Pre,
            FieldStrengthMagnitude e1Pre, FrequencyLogMagnitudeSeries p1max)
        {
            this.P1max = p1max;
            this.P1pre = p1Pre;
            this.P6pre = p6Pre;
            this.E1pre = e1Pre;
        }

        public FrequencyLogMagnitudeSeries P1max { get; set; }

        public LogMagnitude P1pre { get; set; }

        public LogMagnitude P6pre { get; set; }

        public FieldStrengthMagnitude E1pre{ get; set; }
    }
}
