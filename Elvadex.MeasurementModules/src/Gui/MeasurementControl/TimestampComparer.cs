/*
 * Orders timeline table items by their trace timestamps, earliest first; position data plays no
 * part in the ordering.
 */
using System.Collections.Generic;

using Elvadex.Common.Data;

namespace Elvadex.MeasurementModules.Gui.MeasurementControl
{
    public class TimestampComparer<T> : IComparer<TimelineTableItem<T>> where T : INamed
    {
        public int Compare(TimelineTableItem<T> x, TimelineTableItem<T> y)
        {
            return x.Trace.Timestamp.CompareTo(y.Trace.Timestamp);
        }
    }
}
