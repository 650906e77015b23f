/*
 * Holds an ordered list of field strength segments, each with a start, stop and step, and turns it
 * into sweep points for a measurement. Parse builds a list from table text and CreateDefault
 * builds a fixed one. GetNotOverlappingSegments and the two point getters trim shared boundaries
 * so a point is not swept twice. The Check methods throw when the segments are invalid, when they
 * leave part of a requested range uncovered, or when a device driver cannot reach their values.
 * Insert and remove operations renumber segment Ids by position afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.MeasurementLogic.Parameters
{
    /// <summary>
    /// Logic representation of stepped field strength segments
    /// </summary>
    [Serializable]
    [DataContract]
    public class FieldStrengthSegments : List<FieldStrengthSegment>
    {
        [DataMember]
        public bool IsLocked { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public FieldStrengthSegments()
        {
            SetSegmentIds();
        }

        /// <summary>
        /// Builds segments from a table whose first row is a header. The number of header columns
        /// picks the format. Each segment's Id is its row index, since Parse adds rows with Add and
        /// never renumbers.
        /// </summary>
        public static FieldStrengthSegments Parse(string text)
        {
            FieldStrengthSegments fieldStrengthSegments = new FieldStrengthSegments();

            List<string[]> rows = TableParser.ParseRows(text);

            // Stays 0 for empty input. A two-column header gives 2, which matches neither branch,
            // so every row is skipped and the list comes back empty. More than three columns are
            // capped at 3, and the extra columns are ignored.
            int checkrows = 0;
            if (rows.Count > 0 && rows[0] != null)
                checkrows = Math.Min(rows[0].Length, 3);

            // The first row is the header
            for (int i = 1; i < rows.Count; i++)
            {
                FieldStrengthMagnitude start;
                FieldStrengthMagnitude stop;
                FieldStrengthMagnitude step;

                // Single-column format: each value runs from itself to the next row's value, with
                // the difference as the step. All values take the unit parsed from the header. For
                // example, values 1, 5 and 10 give the segments 1→5 step 4 and 5→10 step 5. The
                // last row only serves as a stop, and it is skipped when its own turn comes.
                if (checkrows == 1 && i < rows.Count - 1)
                {
                    string header = rows[0][0];
                    string unit = MeasurementDataTableParser.GetUnitString(ref header);

                    string nextFrequency = rows[i + 1][0];
                    start = new FieldStrengthMagnitude(rows[i][0] + unit);
                    stop = new FieldStrengthMagnitude(nextFrequency + unit);

                    decimal? stopValue = stop.ValueInDefaultUnit;
                    decimal? startValue = start.ValueInDefaultUnit;
                    decimal? stepValue = stopValue - startValue;

                    // The difference is computed in the default unit and then converted to the
                    // stop's unit, so the step is expressed in the same unit as the values it
                    // spans.
                    step = new FieldStrengthMagnitude(stepValue.Value, stop.DefaultUnit);
                    step.ConvertToUnit(stop.Unit);
                }
                else if (checkrows == 3)
                {
                    // Three-column format: start, stop and step are read as separate strings, so
                    // each can carry its own unit.
                    start = new FieldStrengthMagnitude(rows[i][0]);
                    stop = new FieldStrengthMagnitude(rows[i][1]);
                    step = new FieldStrengthMagnitude(rows[i][2]);
                }
                else
                {
                    continue;
                }

                // Compared in the default unit, so mixed units compare correctly. Start equal to
                // stop is accepted.
                if (stop.ValueInDefaultUnit < start.ValueInDefaultUnit)
                    throw new ArgumentOutOfRangeException("Stop frequency must be greater than start frequency" +
                                                            " on row " + i.ToString());

                fieldStrengthSegments.Add(new FieldStrengthSegment((uint)i, start, stop, step));
            }

            return fieldStrengthSegments;
        }

        /// <summary>
        /// Creates default segments
        /// </summary>
        /// <returns>Field strength segments</returns>
        public static FieldStrengthSegments CreateDefault()
        {
            // Three decades in microtesla, each step one tenth of its stop. Adjacent segments
            // share a boundary (1 and 10), which the point getters remove again.
            return new FieldStrengthSegments
                       {
                           new FieldStrengthSegment(1, new FieldStrengthMagnitude(0.1m, FieldStrengthUnit.uT), new FieldStrengthMagnitude(1, FieldStrengthUnit.uT), new FieldStrengthMagnitude(0.1m, FieldStrengthUnit.uT)),
                           new FieldStrengthSegment(2, new FieldStrengthMagnitude(1, FieldStrengthUnit.uT), new FieldStrengthMagnitude(10, FieldStrengthUnit.uT), new FieldStrengthMagnitude(1, FieldStrengthUnit.uT)),
                           new FieldStrengthSegment(3, new FieldStrengthMagnitude(10, FieldStrengthUnit.uT), new FieldStrengthMagnitude(100, FieldStrengthUnit.uT), new FieldStrengthMagnitude(10, FieldStrengthUnit.uT))
                       };
        }

        /// <summary>
        /// Gets all field strengths
        /// </summary>
        /// <returns>All field strengths</returns>
        public List<List<decimal>> GetFieldStrengthPointsPerSegment(FieldStrengthUnit unit)
        {
            // Returns one point list per segment. Every segment except the last loses its final
            // point, so a boundary shared with the next segment appears only once. Each such
            // segment must yield at least one point, because GetRange is given a negative count
            // otherwise.
            List<List<decimal>> fieldStrengths = new List<List<decimal>>();

            if (Count     > 0)
            {
                for (int i = 0; i < Count - 1; i++)
                {
                    List<decimal> pts = this[i].GetFieldStrengths(unit);
                    fieldStrengths.Add(pts.GetRange(0, pts.Count - 1));
                }
                fieldStrengths.Add(this[Count - 1].GetFieldStrengths(unit));
            }

            return fieldStrengths;
        }

        /// <summary>
        /// Gets all field strengths
        /// </summary>
        /// <returns>All field strengths</returns>
        public List<decimal> GetFieldStrengths(FieldStrengthUnit unit)
        {
            List<decimal> fieldStrengths = new List<decimal>();

            // Concatenates points from the trimmed copies, not from the stored segments, so shared
            // boundaries are not repeated.
            foreach (FieldStrengthSegment FS in GetNotOverlappingSegments())
            {
                fieldStrengths.AddRange(FS.GetFieldStrengths(unit));
            }

            return fieldStrengths;
        }

        /// <summary>
        /// Gets the segments with adjusted stop value so segments don't overlap
        /// </summary>
        /// <returns>Not overlapping segments</returns>
        public List<FieldStrengthSegment> GetNotOverlappingSegments()
        {
            // Copies every segment but the last and pulls each copy's stop back below its original
            // stop. The last segment is copied unchanged. The stored segments are not modified.
            List<FieldStrengthSegment> fsSegments = new List<FieldStrengthSegment>();

            if (Count > 0)
            {
                for (int i = 0; i < Count - 1; i++)
                {
                    FieldStrengthSegment segment = this[i].Copy(false);

                    // All arithmetic is done in the start's unit, and the new stop is expressed in
                    // that unit.
                    FieldStrengthUnit unit = segment.Start.Magnitude.Unit;
                    decimal? step = segment.Step.Magnitude.GetValue(unit);
                    decimal? start = segment.Start.Magnitude.GetValue(unit);
                    decimal? stop = segment.Stop.Magnitude.GetValue(unit);

                    if (start == stop)
                    {
                        if (Count == 1)
                        {
                            fsSegments.Add(segment);
                            break;
                        }

                        // A zero-width segment with a nonzero step is dropped entirely. With a
                        // zero step it falls through and keeps its stop.
                        if (step != 0)
                        {
                            continue;
                        }
                    }


                    if (step != 0)
                    {
                        // Moves the stop to the last start + k·step strictly below the old stop.
                        // Example: start 1, stop 10, step 1 gives ceil(9) − 1 = 8, so the stop
                        // becomes 9. Start 0.1, stop 1, step 0.4 gives ceil(2.25) − 1 = 2, so the
                        // stop becomes 0.9. A zero step leaves the stop as it is.
                        decimal div = Math.Ceiling((decimal) (stop - start) / (decimal) step) - 1;
                        decimal stepMagnitude = (decimal) (div * step);
                        stop = start + stepMagnitude;
                    }

                    segment.Stop.Magnitude = new FieldStrengthMagnitude((decimal)stop, unit);

                    fsSegments.Add(segment);
                }

                fsSegments.Add(this[Count - 1].Copy(false));
            }
            return fsSegments;
        }

        /// <summary>
        /// Gets the field strength range
        /// </summary>
        /// <returns>Field strength range</returns>
        public FieldStrengthRange GetFieldStrengthRange()
        {
            // Takes the lowest start and the highest stop across all segments, compared in the
            // default unit. It keeps references to those magnitude objects rather than new ones.
            // For an empty list, both stay null and are passed to the range as they are.
            FieldStrengthMagnitude fieldStrengthMin = null;
            FieldStrengthMagnitude fieldStrengthMax = null;

            foreach (FieldStrengthSegment fieldStrengthSegment in this)
            {
                if ((fieldStrengthMax == null)) fieldStrengthMax = fieldStrengthSegment.Stop.Magnitude;
                if ((fieldStrengthMin == null)) fieldStrengthMin = fieldStrengthSegment.Start.Magnitude;

                if (fieldStrengthSegment.Stop.Magnitude.ValueInDefaultUnit > fieldStrengthMax.ValueInDefaultUnit)
                {
                    fieldStrengthMax = fieldStrengthSegment.Stop.Magnitude;
                }

                if (fieldStrengthSegment.Start.Magnitude.ValueInDefaultUnit < fieldStrengthMin.ValueInDefaultUnit)
                {
                    fieldStrengthMin = fieldStrengthSegment.Start.Magnitude;
                }
            }

            return new FieldStrengthRange(fieldStrengthMin, fieldStrengthMax);
        }

        /// <summary>
        /// Checks field strength values validity 
        /// </summary>
        public void CheckValidity()
        {
            foreach (FieldStrengthSegment fieldStrengthSegment in this)
            {
                // Stops at the first invalid segment, because its exception propagates out of the
                // loop.
                fieldStrengthSegment.CheckValidity();    // If error, then exception thrown
            }
        }

        /// <summary>
        /// Checks whether the field strength segments cover the field strength range.
        /// </summary>
        /// <param name="freqRange">Field strength range to check</param>
        public void CheckFieldStrengthRange(FieldStrengthRange freqRange)
        {
            // Throws if the requested range reaches above the highest stop or below the lowest
            // start. Gaps between segments inside that span are not checked.
            FieldStrengthRange fsRangeFieldStrength = GetFieldStrengthRange();

            if (freqRange.Stop.Magnitude.ValueInDefaultUnit > fsRangeFieldStrength.Stop.Magnitude.ValueInDefaultUnit)
            {
                throw new ArgumentOutOfRangeException("Field strength segments doesn't match the field strength range.");
            }

            if (freqRange.Start.Magnitude.ValueInDefaultUnit < fsRangeFieldStrength.Start.Magnitude.ValueInDefaultUnit)
            {
                throw new ArgumentOutOfRangeException("Field strength segments doesn't match the field strength range.");
            }
        }

        /// <summary>
        /// Checks if all field strength segments are within the capability of device driver.
        /// </summary>
        /// <param name="deviceDriver">Device used in measurement.</param>
        /// <param name="allowFRmismatch">Shows a warning instead of throwing an exception, if true</param>
        public void CheckDeviceCapability(IDeviceDriver deviceDriver, bool allowFRmismatch = false)
        {
            Elvadex.Hardware.Drivers.Parameter.FieldStrengthRange frRange = null;

            // Without a driver, or without a driver parameter named "FieldStrengthRange", the
            // method returns without any check.
            if (deviceDriver != null)
            {
                frRange = deviceDriver.DeviceParameters.Get<Elvadex.Hardware.Drivers.Parameter.FieldStrengthRange>("FieldStrengthRange");
            }

            if (frRange == null)
            {
                return;
            }

            FieldStrengthRange fsRangeFieldStrength = GetFieldStrengthRange();

            // These are nullable comparisons, so a missing default-unit value on either side makes
            // the comparison false and skips that check.
            decimal? fsRangeMax = fsRangeFieldStrength.Stop.Magnitude.ValueInDefaultUnit;
            decimal? fsRangeMin = fsRangeFieldStrength.Start.Magnitude.ValueInDefaultUnit;

            decimal? maxFS = frRange.Max.ValueInDefaultUnit;
            decimal? minFS = frRange.Min.ValueInDefaultUnit;

            // Because of the else-if, the lower bound is only checked when the upper bound fits,
            // so at most one warning or exception comes from the range check. After a warning,
            // execution continues to the per-parameter checks.
            if (fsRangeMax > maxFS)
            {
                if (allowFRmismatch)
                {
                    MessageBox.Show(deviceDriver.DeviceTypeName +
                            " field strength range doesn't correspond with measurement field strength range.",
                        "Warning");
                }
                else
                {
                    throw new ArgumentOutOfRangeException(deviceDriver.DeviceTypeName +
                        " doesn't support measurement field strength range");
                }
            }
            else if (minFS > fsRangeMin)
            {
                if (allowFRmismatch)
                {
                    MessageBox.Show(deviceDriver.DeviceTypeName +
                            " field strength range doesn't correspond with measurement field strength range.",
                        "Warning");
                }
                else
                {
                    throw new ArgumentOutOfRangeException(deviceDriver.DeviceTypeName +
                        " doesn't support measurement field strength range");
                }
            }

            foreach (FieldStrengthSegment fieldStrengthSegment in this)
            {
                // Only parameters that the driver also defines by name are checked. Others are
                // skipped silently.
                foreach (IDeviceParameter parameter in fieldStrengthSegment.GetParameters(deviceDriver.GetType()))
                {
                    if (!deviceDriver.DeviceParameters.Parameters.ContainsKey(parameter.Name))
                    {
                        continue;
                    }

                    IDeviceParameter deviceParameter = deviceDriver.DeviceParameters.Parameters[parameter.Name];
                    try
                    {
                        // Assigns the segment's value to the object returned by GetCopy(false),
                        // not to the driver's stored parameter, so the check relies on the setter
                        // rejecting out-of-range values. Only ArgumentOutOfRangeException is
                        // rewrapped with the parameter name. Other exceptions propagate unchanged.
                        deviceParameter.GetCopy(false).ValueAsString = parameter.ValueAsString;
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        throw new ArgumentOutOfRangeException("Freuency segment parameter " + parameter.Name + " value \n" + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a new segment as a result of splitting the existing one
        /// </summary>
        /// <param name="index">Index of the segment being split</param>
        /// <returns>New segment</returns>
        public FieldStrengthSegment InsertNewSegment(int index)
        {
            // Valid indexes are 0 to Count − 1. Any other value throws IndexOutOfRangeException
            // before the list changes.
            if (index < 0 || index >= this.Count)
            {
                throw new IndexOutOfRangeException(index.ToString() + " is not from <0; " + this.Count.ToString() + ">");
            }

            // The new segment is a clone placed directly after the original, so it starts with the
            // same start, stop and step. Renumbering then gives it and every later segment Ids
            // that match their new positions.
            FieldStrengthSegment newSegment = ObjectUtils.Clone(this[index]);
            this.Insert(index + 1, newSegment);

            SetSegmentIds();

            return newSegment;
        }

        /// <summary>
        /// Removes specified segment
        /// </summary>
        /// <param name="segment">Segment to be removed</param>
        public new void Remove(FieldStrengthSegment segment)
        {
            // Declared with new, so the renumbering only happens when the call goes through a
            // FieldStrengthSegments reference. A call through a List<FieldStrengthSegment>
            // reference skips it.
            base.Remove(segment);
            SetSegmentIds();
        }

        /// <summary>
        /// Removes segment at specified index
        /// </summary>
        /// <param name="segment">Index of the segment to be removed</param>
        public new void RemoveAt(int segment)
        {
            // Same as Remove: hiding, not overriding, so calls through the base list type leave
            // Ids unrenumbered.
            base.RemoveAt(segment);
            SetSegmentIds();
        }

        /// <summary>
        /// Set an incremental ID to all segments
        /// </summary>
        private void SetSegmentIds()
        {
            for (int i = 0; i < Count; i++)
            {
                // Ids are 1-based positions, for example the third segment gets Id 3. Add is not
                // hidden, so segments appended with it keep the Id they were constructed with
                // until one of the renumbering methods runs.
                this[i].Id = (uint)i + 1;
            }
        }
    }
}
