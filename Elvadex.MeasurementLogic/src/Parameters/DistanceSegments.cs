/*
 * Holds an ordered list of distance segments, each with a start, stop and step. It can build that
 * list by parsing a text table, or take a fixed default set. It can expand the list into concrete
 * distance values, get the overall covered range, and check the list against a given range.
 * Segment Ids follow list position after insertions and removals through this class, because each
 * of those calls renumbers them. Parse does not renumber, so its Ids follow table row indices
 * instead.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Common;
using Elvadex.Common.IO;
using System.Linq;
using Elvadex.Hardware.Drivers.Parameter;

namespace Elvadex.MeasurementLogic.Parameters
{
    [DataContract, Serializable]
    public class DistanceSegments : List<DistanceSegment>
    {
        public DistanceSegments() : base()
        {
        }

        public DistanceSegments(IEnumerable<DistanceSegment> collection) : base(collection)
        {
        }

        /// <summary>
        /// Serialized together with Name as data members; starts false.
        /// </summary>
        [DataMember] 
        public bool IsLocked 
        { get; set; } = false;

        [DataMember] 
        public string Name 
        { get; set; }
        
        /// <summary>
        /// Picks a format from the width of the first row, capped at 3. A width of 3 reads segment
        /// rows, and a width of 1 reads a single column of plain values. Any other width, or an
        /// empty table, ends in ArgumentException.
        /// </summary>
        public static DistanceSegments Parse(string text)
        {
            DistanceSegments segments = new DistanceSegments();

            List<string[]> tableData = TableParser.ParseRows(text);
            int type = 0;
            if (tableData.Count > 0 && tableData[0] != null)
            {
                type = Math.Min(tableData[0].Length, 3);
            }

            if (type == 3)
            {
                for (int i = 1; i < tableData.Count; i++)
                {
                    DistanceMagnitude start;
                    DistanceMagnitude stop;
                    DistanceMagnitude step;
                    // A single-column row here is a point, not a full segment. It pairs with the
                    // next row's value, and both take the unit from the header's first cell. The
                    // last row has no following row, so it is skipped.
                    if (tableData[i].Length == 1 && i < tableData.Count - 1)
                    {
                        string unitHeader = tableData[0][0];
                        string unitStr = MeasurementDataTableParser.GetUnitString(ref unitHeader);
                        start = new DistanceMagnitude(tableData[i][0] + unitStr);
                        stop = new DistanceMagnitude(tableData[i + 1][0] + unitStr);

                        // The step is the whole gap between the two points, so the segment has
                        // just two points. It is computed in the default unit and then shown in
                        // the stop's unit. For example, rows 2 and 5 give step 3.
                        decimal? diff = stop.ValueInDefaultUnit - start.ValueInDefaultUnit;
                        step = new DistanceMagnitude(diff.Value, stop.DefaultUnit);
                        step.ConvertToUnit(stop.Unit);
                    }
                    else if (tableData[i].Length == 3)
                    {
                        start = new DistanceMagnitude(tableData[i][0]);
                        stop = new DistanceMagnitude(tableData[i][1]);
                        step = new DistanceMagnitude(tableData[i][2]);
                    }
                    else
                    {
                        continue;
                    }

                    // Equal start and stop are allowed; only a falling segment is rejected.
                    if (stop.ValueInDefaultUnit < start.ValueInDefaultUnit)
                        throw new ArgumentOutOfRangeException("Stop Distance must be greater than start Distance on row " + i.ToString());

                    // The Id is the table row index, so skipped rows leave gaps in the Ids.
                    segments.Add(new DistanceSegment((uint)i, start, stop, step));
                }
                return segments;
            }

            // The single-column format needs a header plus at least two values, because the first
            // step comes from rows 1 and 2.
            if (type != 1 || tableData.Count <= 2)
                throw new ArgumentException("Invalid import format.");

            string header = tableData[0][0];
            string unit = MeasurementDataTableParser.GetUnitString(ref header);
            decimal segStart = Utils.StringToDecimal(tableData[1][0]);
            decimal segStop = Utils.StringToDecimal(tableData[2][0]);
            // Rows with equal spacing are merged into one segment. For example, values 0, 2, 4,
            // 10, 16 in mm give (0..4 step 2) and then (4..16 step 6). When the step changes, the
            // segment is closed at the previous value, and that value starts the next segment.
            decimal segStep = segStop - segStart;
            uint id = 1;
            for (int row = 3; row < tableData.Count; row++)
            {
                decimal previous = Utils.StringToDecimal(tableData[row - 1][0]);
                decimal current = Utils.StringToDecimal(tableData[row][0]);
                decimal currentStep = current - previous;
                if (segStep != currentStep)
                {
                    segments.Add(new DistanceSegment(id, new DistanceMagnitude(segStart.ToString() + unit), new DistanceMagnitude(segStop.ToString() + unit), new DistanceMagnitude(segStep.ToString() + unit)));
                    segStart = previous;
                    segStep = currentStep;
                    id++;
                }
                segStop = current;
            }
            segments.Add(new DistanceSegment(id, new DistanceMagnitude(segStart.ToString() + unit), new DistanceMagnitude(segStop.ToString() + unit), new DistanceMagnitude(segStep.ToString() + unit)));
            return segments;
        }

        /// <summary>
        /// Four adjoining segments in mm: 0–2 step 2, 2–18 step 8, 18–30 step 12 and 30–40 step 10.
        /// </summary>
        public static DistanceSegments CreateDefault()
        {
            DistanceSegments newSegments = new DistanceSegments();
            newSegments.Add(new DistanceSegment(1, new DistanceMagnitude(0, DistanceUnit.mm), new DistanceMagnitude(2, DistanceUnit.mm), new DistanceMagnitude(2, DistanceUnit.mm)));
            newSegments.Add(new DistanceSegment(2, new DistanceMagnitude(2, DistanceUnit.mm), new DistanceMagnitude(18, DistanceUnit.mm), new DistanceMagnitude(8, DistanceUnit.mm)));
            newSegments.Add(new DistanceSegment(3, new DistanceMagnitude(18, DistanceUnit.mm), new DistanceMagnitude(30, DistanceUnit.mm), new DistanceMagnitude(12, DistanceUnit.mm)));
            newSegments.Add(new DistanceSegment(4, new DistanceMagnitude(30, DistanceUnit.mm), new DistanceMagnitude(40, DistanceUnit.mm), new DistanceMagnitude(10, DistanceUnit.mm)));
            return newSegments;
        }

        /// <summary>
        /// Gives one list per segment. Each segment but the last has the final entry of its
        /// GetDistances list dropped; the last segment keeps all its entries.
        /// </summary>
        public List<List<decimal>> GetSegmentPoints(DistanceUnit unit)
        {
            List<List<decimal>> points = new List<List<decimal>>();
            if (Count > 0)
            {
                for (int i = 0; i < Count - 1; i++)
                {
                    // All points but last one from the segment (it is equal to the start of the next segment)
                    List<decimal> distances = this[i].GetDistances(unit);
                    points.Add(distances.GetRange(0, distances.Count-1));
                }
                points.Add(this[Count - 1].GetDistances(unit));
            }
            return points;
        }

        public List<decimal> GetDistances(DistanceUnit unit)
        {
            // Shared stops are trimmed through GetNotOverlappingSegments, which shortens each stop
            // but the last's before the values are expanded.
            List<decimal> dists = new List<decimal>();
            List<DistanceSegment> noOvlSegments = GetNotOverlappingSegments();
            foreach (DistanceSegment seg in noOvlSegments)
            {
                // Add range but omit the stop distance which is the same as the start distance of the next interval
                dists.AddRange(seg.GetDistances(unit));
            }
            return dists;
        }

        /// <summary>
        /// Returns copies of the segments where every segment but the last has its overlapping part removed.
        /// </summary>
        public List<DistanceSegment> GetNotOverlappingSegments()
        {
            List<DistanceSegment> notOvlSegments = new List<DistanceSegment>();
            if (Count > 0)
            {
                // The stop becomes the largest start + n*step strictly below the original stop. It
                // is worked in the start's unit. Example: start 2, stop 18, step 8 gives 16/8 = 2
                // steps, so 2 - 1 = 1, and the stop becomes 10. For start 0, stop 5, step 2, the
                // ceiling of 2.5 is 3, 3 - 1 = 2, and the stop becomes 4.
                for (int i = 0; i < Count - 1; i++)
                {
                    // All but last segment
                    DistanceSegment seg = this[i].Copy(false);
                    DistanceUnit defUnit = seg.Start.Magnitude.Unit;
                    decimal? step = seg.Step.Magnitude.GetValue(defUnit);
                    decimal? start = seg.Start.Magnitude.GetValue(defUnit);
                    decimal overlap;
                    if (step == 0)
                    {
                        // A zero step collapses the copied segment to its start.
                        overlap = 0;
                    }
                    else
                    {
                        decimal numOfSteps = (decimal) (decimal) (seg.Stop.Magnitude.GetValue(defUnit) - start) / step.Value;
                        overlap = (decimal)Math.Ceiling(numOfSteps) - decimal.One;
                    }
                    // Remove the overlap and add range but omit the stop distance which is the same as the start distance of the next interval
                    seg.Stop.Magnitude = new DistanceMagnitude((start + overlap * step).Value, defUnit);
                    notOvlSegments.Add(seg);
                }
                // The last segment is copied unchanged, so its stop is kept.
                notOvlSegments.Add(this[Count - 1].Copy(false));
            }
            return notOvlSegments;
        }

        /// <summary>
        /// Finds the lowest start and the highest stop by comparing in the default unit. On ties,
        /// the first segment found wins. The chosen magnitude objects are passed on as they are.
        /// With no segments, both ends are null.
        /// </summary>
        public DistanceRange GetDistanceRange()
        {
            DistanceMagnitude dmL = null;
            DistanceMagnitude dmH = null;
            foreach (DistanceSegment s in this)
            {
                decimal? value = s.Start.Magnitude.ValueInDefaultUnit;
                if (dmL == null || dmL.ValueInDefaultUnit > value)
                    dmL = s.Start.Magnitude;
                value = s.Stop.Magnitude.ValueInDefaultUnit;
                if (dmH == null || dmH.ValueInDefaultUnit < value)
                    dmH = s.Stop.Magnitude;
            }
            return new DistanceRange(dmL, dmH);
        }
        
        public void CheckValidity()
        {
            foreach (DistanceSegment seg in this)
            {
                seg.CheckValidity();
            }
        }

        /// <summary>
        /// Checks if the segments aren't out of the Distance range bounds.
        /// </summary>
        /// <param name="range">Used range.</param>
        public void CheckDistanceRange(DistanceRange range)
        {
            // Every segment must lie inside the given range. The check throws if the range starts
            // above the lowest start or stops below the highest stop. A null value on either side
            // makes the comparison false, so that case does not throw.
            DistanceRange checkRange = GetDistanceRange();
            decimal? value1 = range.Start.Magnitude.ValueInDefaultUnit;
            decimal? distanceRange1 = checkRange.Start.Magnitude.ValueInDefaultUnit;
            if (value1 > distanceRange1)
                throw new ArgumentOutOfRangeException("Distance segments doesn't match the Distance range.");
            decimal? value2 = range.Stop.Magnitude.ValueInDefaultUnit;
            decimal? distanceRange2 = checkRange.Stop.Magnitude.ValueInDefaultUnit;
            if (value2 < distanceRange2)
                throw new ArgumentOutOfRangeException("Distance segments doesn't match the Distance range.");
        }

        /// <summary>
        /// Only an existing index is accepted. A clone of that segment is placed right after it,
        /// and Ids are renumbered. For example, Ids 1, 2, 3 with index 1 become 1, 2 (the
        /// original), 3 (the clone), 4. The clone is returned so the caller can edit it.
        /// </summary>
        public DistanceSegment InsertNewSegment(int index)
        {
            if (index < 0 || index >= this.Count)
            {
                throw new IndexOutOfRangeException(index.ToString() + " is not from <0; " + this.Count.ToString() + ">");
            }

            DistanceSegment seg = ObjectUtils.Clone<DistanceSegment>(this[index]);
            this.Insert(index + 1, seg);
            this.SetSegmentIds();
            return seg;
        }

        /// <summary>
        /// Declared with new, so the renumbering runs only when the call is made through a
        /// DistanceSegments reference. A call through List&lt;DistanceSegment&gt; goes to the base
        /// method and skips it. RemoveAt below works the same way.
        /// </summary>
        public new void Remove(DistanceSegment segment)
        {
            base.Remove(segment);
            this.SetSegmentIds();
        }

        public new void RemoveAt(int segment)
        {
            base.RemoveAt(segment);
            this.SetSegmentIds();
        }

        /// <summary>
        /// Makes Ids 1-based and consecutive in list order.
        /// </summary>
        private void SetSegmentIds()
        {
            for (int i = 0; i < this.Count; i++)
            {
                this[i].Id = (uint)(i + 1);
            }
        }
    }
}
