/*
 * Base for receivers that measure over a list of frequency segments and return log-magnitude items
 * from Start. It carries a smoothing percentage that starts at zero, which leaves smoothing off.
 * Its helpers return new segment lists whose neighbouring boundaries are joined, writing changes
 * to cloned segments.
 */
using System.Collections.Generic;
using Daltalix.Hardware.Common;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers
{

    public abstract class ListFrequencyReceiverDriver : DeviceDriver
    {
        protected PercentParameter SmoothingParameter = new PercentParameter(SMOOTHING, 0.0);

        protected ListFrequencyReceiverDriver()
        {
        }

        protected ListFrequencyReceiverDriver(Daltalix.Hardware.Common.DeviceDriver driver)
            : base(driver)
        {
        }

        public abstract void Init(List<FrequencySegment> segments);
        public abstract FrequencyLogMagnitudeItem[] Start(List<FrequencySegment> segments);

        protected bool IsSmoothingEnabled
        {
            // Strictly greater than zero, so the default of 0.0 counts as disabled.
            get { return SmoothingParameter.Magnitude.Value > 0; }
        }

        protected static List<FrequencySegment> TransformToStartStopOverlap(List<FrequencySegment> segments)
        {
            var newsegments = new List<FrequencySegment>();
            foreach (var segment in segments)
            {
                // Set start equal to last segments stop
                var newsegment = ObjectUtils.Clone(segment);
                // The previous clone's stop is the original stop, because only starts are changed.
                // Segments 1–10, 12–20, 25–30 become 1–10, 10–20, 20–30, and the first segment
                // stays as it is.
                if (newsegments.Count > 0)
                    newsegment.Start.Magnitude.ValueAsString = newsegments[newsegments.Count - 1].Stop.ValueAsString;
                newsegments.Add(newsegment);
            }

            return newsegments;
        }

        protected static List<FrequencySegment> TransformToStopStartOverlap(List<FrequencySegment> segments)
        {
            var newsegments = new List<FrequencySegment>();
            foreach (var segment in segments)
            {
                // Set stop equal to next segments start
                var newsegment = ObjectUtils.Clone(segment);
                // The next start is read from the input list, and the last segment is not changed.
                // Segments 1–10, 12–20, 25–30 become 1–12, 12–25, 25–30; an empty list yields an
                // empty list.
                if (newsegments.Count < segments.Count - 1)
                    newsegment.Stop.Magnitude.ValueAsString = segments[newsegments.Count + 1].Start.ValueAsString;
                newsegments.Add(newsegment);
            }
            return newsegments;
        }
    }
}
