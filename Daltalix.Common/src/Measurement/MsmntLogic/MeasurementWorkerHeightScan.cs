namespace Daltalix.Measurement.MsmntLogic
{
    /// <summary>
    /// The height scan of a measurement: per trace of a position, the levels over frequency at
    /// each antenna height, kept in a data table of its own (column x the frequency, one column
    /// per height).
    /// </summary>
    public class MeasurementWorkerHeightScan
    {
        /// <summary>
        /// The name of the height scan table of a position's trace, e.g. HLC_heightscan_2.
        /// </summary>
        public static string CreateHeightScanDataTableName(string positionId, int traceNumber)
        {
            return positionId + "_heightscan_" + traceNumber;
        }
    }
}
