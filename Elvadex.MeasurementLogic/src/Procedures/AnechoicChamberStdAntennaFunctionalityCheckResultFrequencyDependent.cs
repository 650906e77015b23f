using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Procedures
{
    /// <summary>
    /// result container for the functionality check procedure
    /// </summary>
    public class AnechoicChamberStdAntennaFunctionalityCheckResultFrequencyDependent
    {
        /// initializes the container with the measurement results of p1 measured before any antenna movement
        /// and the results of p8 measured just before the anechoic chamber procedure
        public AnechoicChamberStdAntennaFunctionalityCheckResultFrequencyDependent(FrequencyLogMagnitudeSeries p1Pre, FrequencyLogMagnitudeSeries p8Pre,  FrequencyLogMagnitudeSeries p1max)
        {
            // Stores the references as passed, with no null check or copy, so a later change to a
            // passed series shows up here.
            P1pre = p1Pre;
            P8Pre = p8Pre;
            P1max = p1max;
        }

        /// <summary>
        /// Setters are public, so any series can be replaced after construction.
        /// </summary>
        public FrequencyLogMagnitudeSeries P1max { get; set; }
        public FrequencyLogMagnitudeSeries P1pre { get; set; }

        public FrequencyLogMagnitudeSeries P8Pre { get; set; }
    }
}
