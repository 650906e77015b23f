/*
 * Averages several traces point by point: each output Y is the mean of the Y values at that index
 * across all traces, and each X is taken from the first trace. The trace numbers are appended,
 * comma-separated, to the comment of the new trace. Null is returned for a null or empty list, or
 * when the first trace has no series.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Data;

namespace Elvadex.Common.Algo
{
    public class Averaging
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MeasurementPositionTraceData<XYDataSeries> Compute(List<MeasurementPositionTraceData<XYDataSeries>> data)
        {
            if (data != null && data.Count > 0) {
                // Only the first trace's series is checked; every other trace must have a series
                // with at least as many points as the first one.
                if (data[0].DataSeries == null)
                    return null;
                
                MeasurementPositionTraceData<XYDataSeries> result = new MeasurementPositionTraceData<XYDataSeries>(0, "Averaged ");
                char del = ',';
                foreach (MeasurementPositionTraceData<XYDataSeries> d in data) {
                    result.Comment += d.Number.ToString();
                    result.Comment += del.ToString();
                }
                // For traces numbered 4 and 7 the loop appends "4,7,", and TrimEnd removes the
                // trailing comma.
                result.Comment = result.Comment.TrimEnd(del);

                result.DataSeries = data[0].DataSeries.Clone();
                // The copy of the first series is emptied so that only the averaged points end up
                // in it.
                result.DataSeries.Clear();
                for (int i = 0; i < data[0].DataSeries.Count; i++) {
                    decimal y = 0;
                    foreach (MeasurementPositionTraceData<XYDataSeries> d in data)
                        y += d.DataSeries.GetY(i);
                    // Example: Y values 1, 2 and 6 at one index sum to 9, and 9 / 3 gives 3.
                    decimal yAv = y / data.Count;
                    result.DataSeries.Add(data[0].DataSeries.GetX(i), yAv);
                }
                return result;
            }
            return null;
        }
    }
}
