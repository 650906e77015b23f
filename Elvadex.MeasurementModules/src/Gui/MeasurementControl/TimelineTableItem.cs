/*
 * Pairs a measurement position with one of its traces so a timeline table row can show a combined
 * trace name and whether a picture is attached.
 */
namespace Elvadex.MeasurementModules.Gui.MeasurementControl
{
    using Elvadex.Common;
    using Elvadex.Common.Data;
    using Elvadex.MeasurementLogic.Data;

    public class TimelineTableItem<T> where T : INamed
    {
        private readonly MeasurementPositionData<T> position;
        private readonly MeasurementPositionTraceData<T> trace;

        public TimelineTableItem(MeasurementPositionData<T> position, MeasurementPositionTraceData<T> trace)
        {
            this.position = position;
            this.trace = trace;
        }

        public string Name => Format.FormatTraceName(this.Position.Name, this.Trace.Number);

        public MeasurementPositionData<T> Position => this.position;

        public MeasurementPositionTraceData<T> Trace => this.trace;

        /// <summary>
        /// True whenever the trace holds picture bytes, so an empty array still counts as having a
        /// picture.
        /// </summary>
        public bool HasPicture => this.Trace.PictureBytes != null;
    }
}
