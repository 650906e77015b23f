/*
 * Holds an ordered list of frequency segments (start, stop, step) and turns it into frequency
 * lists for a sweep. Parse builds the list from a text table, and CreateDefault returns a fixed
 * list of twelve adjacent segments. The table can hold explicit segment rows, or a single column
 * of frequencies that Parse groups into runs of equal spacing. GetNotOverlappingSegments trims
 * every segment except the last so that a boundary shared with the next segment is produced once.
 * Both GetFrequencies overloads build on that trimmed list. InsertNewSegment, Remove and RemoveAt
 * renumber Ids to 1-based positions, and the check methods compare the overall span against a
 * requested range or a device driver's limits and parameters.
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
    [Serializable]
    [DataContract]
    public class FrequencySegments : List<FrequencySegment>
    {
        private bool isLocked;
        private string name;

        /// <summary>
        /// Carried as data only; no method in this class reads it.
        /// </summary>
        [DataMember]
        public bool IsLocked
        {
            get { return isLocked; }
            set { isLocked = value; }
        }

        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The first row is a header. Its cell count, capped at 3, picks the format: 3 reads
        /// segment rows, 1 reads a frequency column, and anything else, including an empty table,
        /// throws ArgumentException.
        /// </summary>
        public static FrequencySegments Parse(string text)
        {
            FrequencySegments result = new FrequencySegments();

            List<string[]> allLines = TableParser.ParseRows(text);
            int columnCount = 0;
            if (allLines.Count > 0 && allLines[0] != null)
            {
                columnCount = Math.Min(allLines[0].Length, 3);
            }

            // Table of segments: start, stop and step frequency in each row
            if (columnCount == 3)
            {
                // The row index becomes the segment Id, so skipped rows leave gaps in the Ids.
                for (int i = 1; i < allLines.Count; i++)
                {
                    FrequencyMagnitude startFrequency;
                    FrequencyMagnitude stopFrequency;
                    FrequencyMagnitude stepFrequency;

                    // A one-field row becomes a segment reaching to the next row's value, with a
                    // step as wide as the whole segment. For example, rows 1 and 5 give start 1,
                    // stop 5 and step 4 in the header unit. A one-field last row has no successor
                    // and is skipped.
                    if (allLines[i].Length == 1 && i < allLines.Count - 1)
                    {
                        // Row holds the start frequency only, the stop frequency is taken from the next row
                        string unitString = allLines[0][0];
                        // The unit suffix derived from the header's first cell is appended to each
                        // bare number before it is parsed.
                        string unitStringDef = MeasurementDataTableParser.GetUnitString(ref unitString);
                        startFrequency = new FrequencyMagnitude(allLines[i][0] + unitStringDef);
                        stopFrequency = new FrequencyMagnitude(allLines[i + 1][0] + unitStringDef);
                        // The difference is taken in the default unit, where both values are
                        // comparable, and then expressed in the stop's unit.
                        decimal? stepValue = stopFrequency.ValueInDefaultUnit - startFrequency.ValueInDefaultUnit;
                        stepFrequency = new FrequencyMagnitude(stepValue.Value, stopFrequency.DefaultUnit);
                        stepFrequency.ConvertToUnit(stopFrequency.Unit);
                    }
                    else if (allLines[i].Length == 3)
                    {
                        // Each cell is parsed as it stands, without the header unit.
                        startFrequency = new FrequencyMagnitude(allLines[i][0]);
                        stopFrequency = new FrequencyMagnitude(allLines[i][1]);
                        stepFrequency = new FrequencyMagnitude(allLines[i][2]);
                    }
                    else
                    {
                        // Rows of any other width are ignored.
                        continue;
                    }

                    // Equal start and stop pass; only a reversed pair throws, naming the row
                    // index.
                    if (stopFrequency.ValueInDefaultUnit < startFrequency.ValueInDefaultUnit)
                    {
                        throw new ArgumentOutOfRangeException("Stop frequency must be greater than start frequency on row " + i);
                    }

                    result.Add(new FrequencySegment((uint)i, startFrequency, stopFrequency, stepFrequency));
                }
            }
            // Table of frequencies: one frequency in each row
            else if (columnCount == 1 && allLines.Count > 2)
            {
                // Needs the header plus at least two values. Rows 1 and 2 seed the first segment,
                // and their difference is its step. Later rows extend the segment while the
                // spacing stays equal and start a new segment where it changes.
                string unitString = allLines[0][0];
                string unitStringDef = MeasurementDataTableParser.GetUnitString(ref unitString);

                // Values are plain numbers here; the unit suffix is joined only when building
                // magnitudes, through the decimal's text form.
                decimal startFrequency = Utils.StringToDecimal(allLines[1][0]);
                decimal stopFrequency = Utils.StringToDecimal(allLines[2][0]);
                decimal stepFrequency = stopFrequency - startFrequency;
                uint id = 1;

                if (allLines.Count > 3)
                {
                    // Example: values 1, 2, 3, 5, 7 keep step 1 up to 3. At 5 the spacing becomes
                    // 2, so segment 1 is emitted as 1 to 3 step 1. Segment 2 starts at 3 with step
                    // 2 and ends, after the loop, as 3 to 7 step 2.
                    for (int i = 3; i < allLines.Count; i++)
                    {
                        decimal prevFrequency = Utils.StringToDecimal(allLines[i - 1][0]);
                        decimal frequency = Utils.StringToDecimal(allLines[i][0]);
                        decimal newStepFrequency = frequency - prevFrequency;
                        if (stepFrequency != newStepFrequency)
                        {
                            result.Add(new FrequencySegment(
                                id,
                                new FrequencyMagnitude(startFrequency + unitStringDef),
                                new FrequencyMagnitude(stopFrequency + unitStringDef),
                                new FrequencyMagnitude(stepFrequency + unitStringDef)));
                            // The new segment starts at the previous point, so adjacent segments
                            // share that boundary frequency.
                            startFrequency = prevFrequency;
                            stepFrequency = newStepFrequency;
                            id++;
                        }

                        // Stop advances on every row, whether or not the spacing changed.
                        stopFrequency = frequency;
                    }
                }

                // The segment still open after the loop is always added, so this branch returns at
                // least one segment.
                result.Add(new FrequencySegment(
                    id,
                    new FrequencyMagnitude(startFrequency + unitStringDef),
                    new FrequencyMagnitude(stopFrequency + unitStringDef),
                    new FrequencyMagnitude(stepFrequency + unitStringDef)));
            }
            else
            {
                throw new ArgumentException("Invalid import format.");
            }

            return result;
        }


        public static FrequencySegments CreateDefault()
        {
            // Covers 1 kHz to 40 THz; each stop equals the next start, and that shared point is
            // trimmed by GetNotOverlappingSegments.
            return new  FrequencySegments
            {
                new FrequencySegment(1, new FrequencyMagnitude(1, FrequencyUnit.kHz), new FrequencyMagnitude(10, FrequencyUnit.kHz), new FrequencyMagnitude(1, FrequencyUnit.kHz)),
                new FrequencySegment(2, new FrequencyMagnitude(10, FrequencyUnit.kHz), new FrequencyMagnitude(100, FrequencyUnit.kHz), new FrequencyMagnitude(10, FrequencyUnit.kHz)),
                new FrequencySegment(3, new FrequencyMagnitude(100, FrequencyUnit.kHz), new FrequencyMagnitude(1, FrequencyUnit.MHz), new FrequencyMagnitude(100, FrequencyUnit.kHz)),
                new FrequencySegment(4, new FrequencyMagnitude(1, FrequencyUnit.MHz), new FrequencyMagnitude(10, FrequencyUnit.MHz), new FrequencyMagnitude(1, FrequencyUnit.MHz)),
                new FrequencySegment(5, new FrequencyMagnitude(10, FrequencyUnit.MHz), new FrequencyMagnitude(100, FrequencyUnit.MHz), new FrequencyMagnitude(10, FrequencyUnit.MHz)),
                new FrequencySegment(6, new FrequencyMagnitude(100, FrequencyUnit.MHz), new FrequencyMagnitude(1, FrequencyUnit.GHz), new FrequencyMagnitude(100, FrequencyUnit.MHz)),
                new FrequencySegment(7, new FrequencyMagnitude(1, FrequencyUnit.GHz), new FrequencyMagnitude(100, FrequencyUnit.GHz), new FrequencyMagnitude(1, FrequencyUnit.GHz)), 
                new FrequencySegment(8, new FrequencyMagnitude(100, FrequencyUnit.GHz), new FrequencyMagnitude(200, FrequencyUnit.GHz), new FrequencyMagnitude(5, FrequencyUnit.GHz)),
                new FrequencySegment(9, new FrequencyMagnitude(200, FrequencyUnit.GHz), new FrequencyMagnitude(500, FrequencyUnit.GHz), new FrequencyMagnitude(5, FrequencyUnit.GHz)),
                new FrequencySegment(10, new FrequencyMagnitude(500, FrequencyUnit.GHz), new FrequencyMagnitude(1000, FrequencyUnit.GHz), new FrequencyMagnitude(10, FrequencyUnit.GHz)),
                new FrequencySegment(11, new FrequencyMagnitude(1, FrequencyUnit.THz), new FrequencyMagnitude(20, FrequencyUnit.THz), new FrequencyMagnitude(50, FrequencyUnit.GHz)),
                new FrequencySegment(12, new FrequencyMagnitude(20, FrequencyUnit.THz), new FrequencyMagnitude(40, FrequencyUnit.THz), new FrequencyMagnitude(100, FrequencyUnit.GHz))
            };
        }

        /// <summary>
        /// Return Frequency segments for a unit as list of segments that are lists of frequencies at the frequency segment points
        /// </summary>
        /// <returns></returns>
        public List<List<decimal>> GetSegmentFrequencies(FrequencyUnit unit)
        {
            // Every segment except the last loses its final point, which is treated as shared with
            // the next segment; the last segment keeps all its points. An empty list yields an
            // empty result.
            List<List<decimal>> frequencies = new List<List<decimal>>();

            if (Count > 0)
            {
                for (int i = 0; i < Count-1; i++)
                {
                    List<decimal> tmpDecimals = this[i].GetFrequencies(unit);

                    frequencies.Add(tmpDecimals.GetRange(0, tmpDecimals.Count - 1));
                }
                frequencies.Add(this[Count - 1].GetFrequencies(unit));
            }

            return frequencies;
        }

        /// <summary>
        /// Return all frequecies from from segment that are within a given frequency range
        /// </summary>
        /// <returns></returns>
        public List<decimal> GetFrequencies(FrequencyUnit unit, FrequencyRange frequencyRange = null)
        {
            // Both bounds are inclusive.
            decimal? filterStartFrequency = frequencyRange?.Start.Magnitude.GetValue(unit);
            // A null range leaves both bounds null, which turns filtering off.
            decimal? filterStopFrequency = frequencyRange?.Stop.Magnitude.GetValue(unit);

            List<decimal> frequencies = new List<decimal>();

            // Walks the trimmed copies, so a shared boundary is produced once; points come out in
            // segment order and are not re-sorted.
            foreach (FrequencySegment frequencySegment in GetNotOverlappingSegments())
            {
                // Filtering runs only when both bounds have values.
                if (filterStartFrequency != null && filterStopFrequency != null)

                {
                    foreach (decimal tmpFrequency in frequencySegment.GetFrequencies(unit))
                    {
                        if (tmpFrequency >= filterStartFrequency && tmpFrequency <= filterStopFrequency)
                        {
                            frequencies.Add(tmpFrequency);
                        }
                    }
                }
                else
                {
                    frequencies.AddRange(frequencySegment.GetFrequencies(unit));
                }
            }

            return frequencies;
        }

        public FrequencySegment GetSegmentForFrequency(FrequencyMagnitude f)
        {
            // Compares in f's unit, converting each segment's bounds into it. Bounds are inclusive
            // and the first match in list order wins, so a frequency on a shared boundary maps to
            // the earlier segment. Returns null when no segment contains it.
            decimal? frequency = f.Value;

            decimal? segStart;
            decimal? segStop;

            foreach (FrequencySegment segment in this)
            {
                segStart = segment.Start.Magnitude.GetValue(f.Unit);
                segStop = segment.Stop.Magnitude.GetValue(f.Unit);

                if (segStart <= frequency && frequency <= segStop)
                {
                    // frequency is in current segment
                    return segment;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns list of frequencies after divided frequency mode applied
        /// </summary>
        /// <param name="unit"> Unit of returned frequencies </param>
        /// <param name="perc"> Divided frequency mode percentage </param>
        /// <param name="fref"> Refference frequency for divided frequency mode </param>
        /// <returns></returns>
        public List<decimal> GetFrequencies(FrequencyUnit unit, double perc, FrequencyMagnitude fref)
        {
            // Only the overall span of the trimmed segments is used. Their steps are replaced by
            // the grid fref*(1+perc)^k, with perc applied as a ratio, so 0.1 grows each point by
            // 10 %.
            FrequencyRange range = GetFrequencyRange(GetNotOverlappingSegments());

            double fRef = Convert.ToDouble(fref.GetValue(unit).Value);
            double fStart = Convert.ToDouble(range.Start.Magnitude.GetValue(unit));
            double fStop = Convert.ToDouble(range.Stop.Magnitude.GetValue(unit));

            // Example with fref 1 and perc 0.1: fStart 1.5 gives kStart 4 (grid 1.4641), and the
            // loop clamps it up to 1.5. fStart 0.5 gives kStart -7 (grid about 0.513), which lies
            // above fStart, so 0.5 is prepended.
            int kStart = GetKForFrequency(fStart, fRef, perc);
            int kStop = GetKForFrequency(fStop, fRef, perc);
            List<decimal> frequencies = new List<decimal>();
            // Below fref, k is rounded toward zero, which puts the first grid point above fStart,
            // so fStart itself is added first.
            if (fStart < GetFrequencyForK(kStart, fRef, perc))
            {
                //f stop is smaller then fref
                frequencies.Add(Convert.ToDecimal(fStart));
            }
            for (int k = kStart; k <= kStop; k++)
            {
                double f = GetFrequencyForK(k, fRef, perc);
                // Clamping up happens for kStart when fStart is above fref, because that grid
                // point then lies at or below fStart.
                if (f < fStart)
                {
                    f = fStart;
                }
                // Clamps a grid point that falls above the range to the range stop.
                if (f > fStop)
                {
                    f = fStop;
                }
                frequencies.Add(Convert.ToDecimal(f));
            }
            // Above fref the last grid point lies at or below fStop, so fStop is appended when it
            // was not hit exactly. Below fref the loop has already clamped the last point to
            // fStop.
            if (fStop > GetFrequencyForK(kStop, fRef, perc))
            {
                frequencies.Add(Convert.ToDecimal(fStop));
            }
            return frequencies;
        }

        /// <summary>
        /// Calculate actual k-th frequency for divided frequency mode
        /// </summary>
        /// <param name="k">k-th repeat</param>
        /// <param name="fref">Refference frequency</param> 
        /// <param name="step">Divided frequency mode step/percentage(divided frequency mode)</param>
        /// <returns></returns>
        public static double GetFrequencyForK(int k, double fref, double step)
        {
            // Example: fref 100, step 0.1 and k 2 give 121; a negative k gives points below fref.
            return fref * Math.Pow((1 + step), k);
        }

        /// <summary>
        /// Calculate k-th frequency for divided frequency mode (fref*(1+pref)^k>f and fref*(1+pref)^k<=fnext)
        /// </summary>
        /// <param name="f">Input frequency</param>
        /// <param name="fref">Refference frequency</param>
        /// <param name="step">Divided frequency mode step/percentage (divided frequency mode)</param>
        /// <returns></returns>
        public static int GetKForFrequency(double f, double fref, double step)
        {
            // Solves fref*(1+step)^k = f for k and truncates toward zero. Above fref the grid
            // point at k is therefore at or below f, and below fref it is at or above f. Example:
            // f 1.5, fref 1 and step 0.1 give 4.25, returned as 4. The result is meaningful only
            // when f, fref and step are above zero.
            double tmpK = Math.Log(f / fref) / Math.Log(1 + step);
            if (tmpK < 0)
            {
                return (int)Math.Ceiling(tmpK);
            }
            else
            {
                return (int)Math.Floor(tmpK);
            }
        }

        /// <summary>
        /// Returns copies in which every segment except the last has its stop pulled back to its
        /// last step point strictly below the original stop. The point shared with the next segment
        /// is therefore produced once.
        /// </summary>
        public List<FrequencySegment> GetNotOverlappingSegments()
        {
            List<FrequencySegment> notOverlappingSegments = new List<FrequencySegment>();

            if (Count > 0)
            {
                for (int i = 0; i < Count - 1; i++)
                {
                    FrequencySegment fs = this[i].Copy(false);

                    FrequencyUnit fmUnit = fs.Start.Magnitude.Unit;

                    // Step, start and stop are all read in the start's unit, so the arithmetic
                    // below mixes no units.
                    decimal? xStopValue = fs.Step.Magnitude.GetValue(fmUnit);
                    decimal? xStartValue = fs.Start.Magnitude.GetValue(fmUnit);
                    decimal? xStop = fs.Stop.Magnitude.GetValue(fmUnit);
                    decimal? n;
                    // A zero-width segment with a non-zero step is dropped; with a zero step it
                    // falls through and stays a single point.
                    if (xStartValue == xStop)
                    {
                        if (Count == 1)
                        {
                            notOverlappingSegments.Add(fs);
                            break;
                        }

                        if (xStopValue != 0)
                        {
                            continue;
                        }
                    }
                    
                    if (xStopValue != 0)
                    {
                        // n counts the steps from start to stop and may be fractional.
                        n = (xStop - xStartValue) / xStopValue;
                    }
                    else
                    {
                        n = 0;
                    }

                    // Example: 1 to 10 kHz with step 1 kHz gives n 9 and stop 9 kHz. 0 to 10 with
                    // step 3 gives n 3.33, ceiling 4, stop 9. A zero step sets the stop to the
                    // start.
                    xStop = xStartValue + (Math.Ceiling((decimal)n) - 1) * xStopValue;
                    fs.Stop.Magnitude = new FrequencyMagnitude((decimal)xStop, fmUnit);
                    notOverlappingSegments.Add(fs);
                }

                // The last segment has no successor, so its copy keeps its stop.
                notOverlappingSegments.Add(this[Count - 1].Copy(false));
            }
            return notOverlappingSegments;
        }
        public FrequencyRange GetFrequencyRange()
        {
            return GetFrequencyRange(this);
        }

        /// <summary>
        /// Picks the lowest start and the highest stop by their default-unit values, but returns
        /// the original magnitudes with their own units. An empty list gives a range with null
        /// bounds.
        /// </summary>
        public FrequencyRange GetFrequencyRange(List<FrequencySegment> segments)
        {
            FrequencyMagnitude minFrequency = null;
            FrequencyMagnitude maxFrequency = null;

            foreach (FrequencySegment tmpSeg in segments)
            {
                if (minFrequency == null || tmpSeg.Start.Magnitude.ValueInDefaultUnit < minFrequency.ValueInDefaultUnit)
                {
                    minFrequency = tmpSeg.Start.Magnitude;
                }
                if (maxFrequency == null || tmpSeg.Stop.Magnitude.ValueInDefaultUnit > maxFrequency.ValueInDefaultUnit)
                {
                    maxFrequency = tmpSeg.Stop.Magnitude;
                }
            }

            return new FrequencyRange(minFrequency, maxFrequency);
        }

        public void CheckValidity()
        {
            // Delegates to each segment's own check; the first exception stops the loop and
            // propagates.
            foreach (FrequencySegment fs in this)
            {
                fs.CheckValidity();
            }
        }

        public void CheckFrequencyRange(FrequencyRange freqRange)
        {
            // Passes only when the given range lies inside the segments' overall span; a range
            // reaching past either end throws.
            FrequencyRange fr = GetFrequencyRange();
            if (freqRange.Stop.Magnitude.ValueInDefaultUnit > fr.Stop.Magnitude.ValueInDefaultUnit)
            {
                throw new ArgumentOutOfRangeException("Frequency segments doesn't match the frequency range.");
            }
            if (freqRange.Start.Magnitude.ValueInDefaultUnit < fr.Start.Magnitude.ValueInDefaultUnit)
            {
                throw new ArgumentOutOfRangeException("Frequency segments doesn't match the frequency range.");
            }
        }

        public void CheckDeviceCapability(IDeviceDriver deviceDriver, bool allowFRmismatch = false)
        {
            // No driver, or a driver without a FrequencyRange parameter, means no check.
            if (deviceDriver == null)
            {
                return;
            }

            Elvadex.Hardware.Drivers.Parameter.FrequencyRange deviceFR = deviceDriver.DeviceParameters.Get<Elvadex.Hardware.Drivers.Parameter.FrequencyRange>("FrequencyRange");
            if (deviceFR == null)
            {
                // Deaktivate check
                return;
            }

            FrequencyRange measurementFR = GetFrequencyRange();


            // The segments' span must lie within the device's Min and Max. With allowFRmismatch
            // set, a mismatch only shows a modal warning, and the parameter checks below still
            // run.
            if (measurementFR.Stop.Magnitude.ValueInDefaultUnit > deviceFR.Max.ValueInDefaultUnit
                || measurementFR.Start.Magnitude.ValueInDefaultUnit < deviceFR.Min.ValueInDefaultUnit)
            {
                // Do not break measurement after frequency min/max exceeded - device driver can split it if possible or append range to device
                if (!allowFRmismatch)
                {
                    throw new ArgumentOutOfRangeException(deviceDriver.DeviceTypeName + " doesn't support measurement frequency range");
                }

                MessageBox.Show(deviceDriver.DeviceTypeName + " frequency range doesn't correspond with measurement frequency range.", "Warning");
            }

            foreach (FrequencySegment frequencySegment in this)
            {
                // Each segment parameter that the driver also has is written as text into a copy
                // of the driver's parameter, so the copy's setter validates the value. An
                // out-of-range failure is rethrown with the parameter name; other exceptions pass
                // through unchanged.
                foreach (IDeviceParameter p in frequencySegment.GetParameters(deviceDriver.GetType()))
                {
                    if (deviceDriver.DeviceParameters.Parameters.ContainsKey(p.Name))
                    {
                        IDeviceParameter tmpP = deviceDriver.DeviceParameters.Parameters[p.Name];
                        try
                        {
                            tmpP.GetCopy(false).ValueAsString = p.ValueAsString;
                        }
                        catch (ArgumentOutOfRangeException e)
                        {
                            throw new ArgumentOutOfRangeException("Freuency segment parameter " + p.Name + " value \n" + e.Message);
                        }
                    }
                }
            }
        }

        public FrequencySegment InsertNewSegment(int index)
        {
            // The index must be an existing position, so an empty list always throws.
            if (index < 0 || index >= Count)
            {
                throw new IndexOutOfRangeException(index + " is not from <0; " + Count + ">");
            }

            // The clone goes right after its source, and Ids are then renumbered.
            FrequencySegment newSegment = ObjectUtils.Clone(this[index]);

            Insert(index + 1, newSegment);
            SetSegmentIds();

            return newSegment;
        }

        /// <summary>
        /// Hides List.Remove to renumber Ids afterwards; a call made through a List or IList
        /// reference reaches the base method and skips the renumbering.
        /// </summary>
        public new void Remove(FrequencySegment segment)
        {
            base.Remove(segment);
            SetSegmentIds();
        }

        public new void RemoveAt(int segment)
        {
            base.RemoveAt(segment);
            SetSegmentIds();
        }

        private void SetSegmentIds()
        {
            // Ids follow 1-based position. Parse and Add do not call this, so Ids set there can
            // differ from positions.
            for (int i = 0; i < Count; i++)
            {
                this[i].Id = (uint)(i + 1);
            }
        }

        public List<FrequencyBand> GetFrequencyBands(Type deviceType)
        {
            // Only segments with a Band parameter for the device type contribute, so the result
            // can be shorter than the segment list.
            List<FrequencyBand> frequencyBands = new List<FrequencyBand>();

            foreach (FrequencySegment segment in this)
            {
                IDeviceParameter bandParameter = segment.GetParameter("Band", deviceType);
                if (bandParameter != null)
                {
                    int bandIndex = 0;
                    // "Auto" maps to band index -1; any other value goes through int.Parse, which
                    // throws on non-numeric text.
                    if (bandParameter.ValueAsString == "Auto")
                    {
                        bandIndex = -1;
                    }
                    else
                    {
                        bandIndex = int.Parse(bandParameter.ValueAsString);
                    }

                    frequencyBands.Add(new FrequencyBand(segment.Start.Magnitude, segment.Stop.Magnitude, bandIndex));
                }
            }

            return frequencyBands;
        }

        public List<decimal> GetFrequenciesForSegment(FrequencySegment segment, List<decimal> frequenciesAll, FrequencyUnit freqUnit)
        {
            // Keeps frequencies in the half-open interval from start to stop, so a point on a
            // shared boundary goes to the later segment.
            decimal? start = segment.Start.Magnitude.GetValue(freqUnit);
            decimal? stop = segment.Stop.Magnitude.GetValue(freqUnit);

            // Get Frequencies for current segment
            List<decimal> frequencies = new List<decimal>();
            foreach (decimal freq in frequenciesAll)
            {
                if (freq >= start && freq < stop)
                {
                    frequencies.Add(freq);
                }
            }

            // Only the last segment gets its stop added. Because the filter above excludes stop
            // itself, the stop appears exactly once.
            if (segment == this[Count - 1])
            {
                // Use last frequency - segment step can be larger than interval between start/stop
                frequencies.Add((decimal)stop);
            }

            return frequencies;
        }
    }
}
