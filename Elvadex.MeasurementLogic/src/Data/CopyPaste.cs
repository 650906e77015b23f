/*
 * Holds a static trace clipboard and resamples data series so that copied traces fit a target
 * measurement grid. CopyTraces clones traces, strips their result data, relabels their comments
 * and replaces the clipboard contents. The clipboard-based PasteTraces overloads clone the
 * clipboard, resample each trace onto a grid built from frequency segments, field-strength
 * segments or a rotation scan, and append the traces to a position. Resampling first checks that
 * the source covers the target range. It then walks the grid points, keeps those inside the range
 * and fills each Y by interpolation. Further static helpers cut a series to an X window or copy
 * exact X values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.MeasurementLogic.Parameters;
using FrequencyRange = Elvadex.MeasurementLogic.Parameters.FrequencyRange;
using FieldStrengthRange = Elvadex.MeasurementLogic.Parameters.FieldStrengthRange;

namespace Elvadex.MeasurementLogic.Data
{
    /// <summary>
    /// All members are static, so every caller in the process shares the one clipboard list below.
    /// </summary>
    public class CopyPaste
    {
        /// <summary>
        /// CopyTraces replaces the whole contents of this list. The clipboard-based paste overloads
        /// only read it, through clones.
        /// </summary>
        public static readonly List<MeasurementPositionTraceData<XYDataSeries>> MeasurementPositionTraceDataClipboard =
            new List<MeasurementPositionTraceData<XYDataSeries>>();

        public static readonly bool ClearClipboardAfterPaste = false;

        public static object GenericClipboard = null;

        /// <summary>
        /// Keeps every point whose X lies in the closed window [start, stop], in source order.
        /// Example: X values 1, 2, 3, 4 with start 2 and stop 3 keep 2 and 3. A start greater than
        /// stop gives an empty series.
        /// </summary>
        public static XYDataSeries CutSeries(XYDataSeries dataSeries, decimal start, decimal stop)
        {
            // Copy followed by Clear gives an empty series that comes from the source's own Copy,
            // ready to be filled.
            XYDataSeries copy = dataSeries.Copy(false);
            copy.Clear();

            //do the copying
            for (int index = 0; index < dataSeries.Count; index++)
            {
                decimal xVal = dataSeries.GetX(index);
                decimal yVal = dataSeries.GetY(index);
                if (xVal >= start && xVal <= stop)
                {
                    copy.Add(xVal, yVal);
                }
            }

            return copy;
        }

        /// <summary>
        /// Picks the Y values at exactly the given X values, with no interpolation, adding them in
        /// ascending X order. The first X that the source lacks raises ArgumentException. The
        /// caller's list is sorted in place. An empty source returns an empty series without
        /// checking domainValues. A value listed twice in domainValues adds the point twice.
        /// </summary>
        public static XYDataSeries CopySeriesStrict(XYDataSeries dataSeries, List<decimal> domainValues)
        {
            Dictionary<decimal, decimal> source = new Dictionary<decimal, decimal>();
            for (int i = 0; i < dataSeries.Count; i++)
            {
                // Indexer assignment rather than Add, so a repeated X in the source overwrites the
                // earlier entry and the last Y wins instead of throwing.
                source[dataSeries.GetX(i)] = dataSeries.GetY(i);
            }
            XYDataSeries series = dataSeries.Copy(false);
            series.Clear();
            if (dataSeries.Count == 0)
            {
                return series;
            }
            domainValues.Sort();
            foreach (decimal x in domainValues)
            {
                if (!source.ContainsKey(x))
                {
                    throw new ArgumentException(string.Format("{0} series doesn't contain {1}.", dataSeries.Name, x));
                }
                series.Add(x, source[x]);
            }
            return series;
        }

        /// <summary>
        /// Same exact-match selection as the XYDataSeries overload, for series whose Y values are
        /// objects. The same in-place sorting, empty-source and duplicate rules apply.
        /// </summary>
        public static XObjectDataSeries CopySeriesStrict(XObjectDataSeries dataSeries, List<decimal> domainValues)
        {
            Dictionary<decimal, object> source = new Dictionary<decimal, object>();
            for (int i = 0; i < dataSeries.Count; i++)
            {
                source[dataSeries.GetX(i)] = dataSeries.GetY(i);
            }
            XObjectDataSeries series = dataSeries.Copy(false);
            series.Clear();
            if (dataSeries.Count == 0)
            {
                return series;
            }
            domainValues.Sort();
            foreach (decimal x in domainValues)
            {
                if (!source.ContainsKey(x))
                {
                    throw new ArgumentException(string.Format("{0} series doesn't contain {1}.", dataSeries.Name, x));
                }
                series.Add(x, source[x]);
            }
            return series;
        }

        /// <summary>
        /// Requires the series to span the whole target range, then interpolates it at the
        /// frequencies that GetFrequencies returns in the series' unit. The XUnit text must name a
        /// FrequencyUnit member. Unlike Recalculate, the segment frequencies are not filtered to
        /// the range here. An empty series is returned as a copy before any range check.
        /// </summary>
        public static XYDataSeries CopySeries(XYDataSeries dataSeries, FrequencyRange frequencyRange, FrequencySegments frequencySegments)
        {
            FrequencyUnit xUnit;
            if (!Enum.TryParse(dataSeries.XUnit, out xUnit))
            {
                throw new ArgumentException("Unable parse trace series unit as frequency unit: " + dataSeries.XUnit);
            }
            if (dataSeries.Count <= 0)
            {
                return dataSeries.Copy(false);
            }
            // The series' extent comes from its first and last points, so X must ascend. Example:
            // a series from 100 to 900 accepts a range of 200 to 800, while a range starting at 50
            // throws.
            decimal minX = dataSeries.GetX(0);
            decimal maxX = dataSeries.GetX(dataSeries.Count - 1);
            decimal? seriesStart = frequencyRange.Start.Magnitude.GetValue(xUnit);
            // A null range start skips this bound. The HasValue test keeps the default zero from
            // GetValueOrDefault out of the comparison.
            if ((minX > seriesStart.GetValueOrDefault()) && seriesStart.HasValue)
            {
                throw new InvalidOperationException("Trace frequency range doesn't match the target range.");
            }
            decimal? seriesStop = frequencyRange.Stop.Magnitude.GetValue(xUnit);
            if ((maxX < seriesStop.GetValueOrDefault()) && seriesStop.HasValue)
            {
                throw new InvalidOperationException("Trace frequency range doesn't match the target range.");
            }
            return CopySeries(dataSeries, frequencySegments.GetFrequencies(xUnit, null));
        }

        /// <summary>
        /// Adds one point per requested X, in the given order, using the source's interpolation.
        /// Any X that can't be interpolated aborts the whole copy with ArgumentException. An empty
        /// xValues list yields an empty series.
        /// </summary>
        public static XYDataSeries CopySeries(XYDataSeries dataSeries, List<decimal> xValues)
        {
            XYDataSeries series = dataSeries.Copy(false);
            series.Clear();
            foreach (decimal value in xValues)
            {
                decimal? yInterpolated = dataSeries.GetYInterpolated(value);
                if (!yInterpolated.HasValue)
                {
                    throw new ArgumentException("Unable to interpolate Y value for X = " + value);
                }
                series.Add(value, yInterpolated.Value);
            }
            return series;
        }

        /// <summary>
        /// Fills the clipboard with detached copies of the given traces. Each trace is cloned
        /// through its data contract, stripped of result data, and relabelled. Its comment becomes
        /// the formatted trace name, followed by ": " and the original comment when there is one.
        /// The previous clipboard contents are discarded.
        /// </summary>
        public static void CopyTraces(MeasurementPositionData<XYDataSeries> position, params MeasurementPositionTraceData<XYDataSeries>[] traces)
        {
            List<MeasurementPositionTraceData<XYDataSeries>> source = new List<MeasurementPositionTraceData<XYDataSeries>>();
            foreach (MeasurementPositionTraceData<XYDataSeries> data in traces)
            {
                MeasurementPositionTraceData<XYDataSeries> item = ObjectUtils.CloneDataContract<MeasurementPositionTraceData<XYDataSeries>>(data);
                item.RemoveResultsData();
                string str = Format.FormatTraceName(position.Name, item.Number);
                if (!string.IsNullOrEmpty(data.Comment))
                {
                    str = str + ": " + data.Comment;
                }
                item.Comment = str;
                source.Add(item);
            }
            PasteTraces(source.ToArray());
        }

        /// <summary>
        /// Replaces rather than appends, so the clipboard holds only the traces from the latest
        /// CopyTraces call.
        /// </summary>
        private static void PasteTraces(params MeasurementPositionTraceData<XYDataSeries>[] traces)
        {
            MeasurementPositionTraceDataClipboard.Clear();
            foreach (MeasurementPositionTraceData<XYDataSeries> data in traces)
            {
                MeasurementPositionTraceDataClipboard.Add(data);
            }
        }

        public static MeasurementPositionTraceData<XYDataSeries>[] PasteTraces(MeasurementPositionData<XYDataSeries> position,
            FrequencyRange frequencyRange, FrequencySegments frequencySegments)
        {
            // Pasted traces are clones of the clipboard instances, so the clipboard keeps its
            // original contents.
            return PasteTraces(position, frequencyRange, frequencySegments, CloneClipboardTraces());
        }

        /// <summary>
        /// Appends the given traces to the position. Frequency traces are resampled onto the
        /// non-overlapping segment grid clipped to the range. Angle/log-magnitude traces are added
        /// unchanged, traces without a series are skipped, and any other series type throws. The
        /// trace objects are modified and the same array is returned, skipped entries included.
        /// Traces handled before a throw stay on the position.
        /// </summary>
        public static MeasurementPositionTraceData<XYDataSeries>[] PasteTraces(MeasurementPositionData<XYDataSeries> position,
            FrequencyRange frequencyRange, FrequencySegments frequencySegments, params MeasurementPositionTraceData<XYDataSeries>[] traces)
        {
            // Read before any AddTrace, so the active-trace choice at the end applies only when
            // the position started empty.
            bool atBeginning = position.TraceCount == 0;
            MeasurementPositionTraceData<XYDataSeries> activeTrace = null;
            // Computed once and shared by every trace and intermediate series in this call.
            List<Hardware.Drivers.Parameter.FrequencySegment> notOverlappingSegments = frequencySegments.GetNotOverlappingSegments();
            foreach (MeasurementPositionTraceData<XYDataSeries> data in traces)
            {
                if (data.DataSeries != null)
                {
                    if (data.DataSeries is IFrequencyDataSeries)
                    {
                        // The trace object itself is changed in place, and the same objects are
                        // returned. Pastes from the clipboard pass clones, so the clipboard keeps
                        // the original series.
                        data.DataSeries = Recalculate(data.DataSeries, frequencyRange, notOverlappingSegments);
                        if (data.IntermediateDataSeries != null)
                        {
                            // The series are snapshotted before Clear, so each old series can be
                            // resampled and written back into the same collection object.
                            List<XYDataSeries> list = new List<XYDataSeries>(data.IntermediateDataSeries);
                            data.IntermediateDataSeries.Clear();
                            foreach (XYDataSeries series in list)
                            {
                                data.IntermediateDataSeries.Add(Recalculate(series, frequencyRange, notOverlappingSegments));
                            }
                        }
                        // The flag is cleared before AddTrace, and the trace is remembered so it
                        // can be made active afterwards. If several traces are active, the last
                        // one wins. Angle/log-magnitude traces don't pass through this step.
                        if (data.IsActive)
                        {
                            activeTrace = data;
                            data.IsActive = false;
                        }
                        position.AddTrace(data);
                        continue;
                    }
                    if (!(data.DataSeries is AngleLogMagnitudeSeries))
                    {
                        throw new ArgumentException("Pasted series type " + data.DataSeries.GetType()?.ToString() + " is not supported");
                    }
                    position.AddTrace(data);
                }
            }
            // On a position that already had traces, the active trace is left alone. Otherwise the
            // remembered active trace is selected, or else the last trace. When nothing was added,
            // a TraceCount of 0 gives index -1.
            if (atBeginning)
            {
                if (activeTrace == null)
                {
                    position.ActiveTraceIndex = position.TraceCount - 1;
                }
                else
                {
                    position.ActiveTrace = activeTrace;
                }
            }
            if (ClearClipboardAfterPaste)
            {
                MeasurementPositionTraceDataClipboard.Clear();
            }
            return traces;
        }

        /// <summary>
        /// Resamples each series on its own and returns the results in the same order in a new
        /// list. The input list itself is not changed.
        /// </summary>
        public static List<FrequencyLogMagnitudeSeries> Recalculate(List<FrequencyLogMagnitudeSeries> seriesList,
            FrequencyRange frequencyRange, FrequencySegments frequencySegments)
        {
            List<FrequencyLogMagnitudeSeries> list = new List<FrequencyLogMagnitudeSeries>();
            foreach (FrequencyLogMagnitudeSeries series in seriesList)
            {
                list.Add(Recalculate(series, frequencyRange, frequencySegments));
            }
            return list;
        }

        /// <summary>
        /// Checks that the series covers the range, then fills a cleared clone with one
        /// interpolated point per segment frequency inside the range, in segment order. Example: a
        /// series from 1 to 10 with range 2 to 8 and grid 0, 3, 6, 9 gives points at 3 and 6, while
        /// a range of 0.5 to 8 throws. The first and last points are read with no empty check.
        /// </summary>
        public static FrequencyLogMagnitudeSeries Recalculate(FrequencyLogMagnitudeSeries series, FrequencyRange frequencyRange,
            FrequencySegments frequencySegments)
        {
            FrequencyUnit frequencyUnit = series.FrequencyUnit;
            decimal seriesStart = series.GetX(0);
            decimal seriesEnd = series.GetX(series.Count - 1);
            decimal? rangeStart = frequencyRange.Start.Magnitude.GetValue(frequencyUnit);
            decimal? rangeStop = frequencyRange.Stop.Magnitude.GetValue(frequencyUnit);
            if (((seriesStart > rangeStart.GetValueOrDefault()) && rangeStart.HasValue) ||
                ((seriesEnd < rangeStop.GetValueOrDefault()) && rangeStop.HasValue))
            {
                throw new InvalidOperationException("Data frequency range doesn't match the target range.");
            }
            FrequencyLogMagnitudeSeries series2 = (FrequencyLogMagnitudeSeries)series.Clone();
            series2.Clear();
            foreach (Hardware.Drivers.Parameter.FrequencySegment segment in frequencySegments.GetNotOverlappingSegments())
            {
                foreach (decimal freq in segment.GetFrequencies(frequencyUnit))
                {
                    // Both range bounds are inclusive, so a grid frequency equal to the start or
                    // stop is kept.
                    if ((freq < rangeStart.GetValueOrDefault()) && rangeStart.HasValue)
                    {
                        continue;
                    }
                    if ((freq > rangeStop.GetValueOrDefault()) && rangeStop.HasValue)
                    {
                        continue;
                    }
                    decimal? yInterpolated = series.GetYInterpolated(freq);
                    if (!yInterpolated.HasValue)
                    {
                        throw new ArgumentException("Unable to interpolate Y value for X = " + freq);
                    }
                    series2.Add(freq, yInterpolated.Value);
                }
            }
            return series2;
        }

        /// <summary>
        /// Reduces the segments to their non-overlapping form and delegates to the list-based
        /// overload.
        /// </summary>
        public static XYDataSeries Recalculate(XYDataSeries seriesToRecalculate,
            FrequencyRange frequencyRange, FrequencySegments frequencySegments)
        {
            return Recalculate(seriesToRecalculate, frequencyRange, frequencySegments.GetNotOverlappingSegments());
        }

        /// <summary>
        /// Same resampling as the FrequencyLogMagnitudeSeries overload, for any XYDataSeries whose
        /// XUnit text parses as a FrequencyUnit name. The result comes from Copy rather than Clone.
        /// An empty source skips the coverage check and goes straight to interpolation.
        /// </summary>
        public static XYDataSeries Recalculate(XYDataSeries seriesToRecalculate,
            FrequencyRange frequencyRange, List<Hardware.Drivers.Parameter.FrequencySegment> segments)
        {
            FrequencyUnit xUnit;
            if (!Enum.TryParse(seriesToRecalculate.XUnit, out xUnit))
            {
                throw new ArgumentException("Unable parse trace series unit: " + seriesToRecalculate.XUnit);
            }
            decimal? rangeStart = frequencyRange.Start.Magnitude.GetValue(xUnit);
            decimal? rangeStop = frequencyRange.Stop.Magnitude.GetValue(xUnit);
            if (seriesToRecalculate.Count > 0)
            {
                decimal seriesStart = seriesToRecalculate.GetX(0);
                decimal seriesEnd = seriesToRecalculate.GetX(seriesToRecalculate.Count - 1);
                if (((seriesStart > rangeStart.GetValueOrDefault()) && rangeStart.HasValue) ||
                    ((seriesEnd < rangeStop.GetValueOrDefault()) && rangeStop.HasValue))
                {
                    throw new InvalidOperationException("Trace frequency range doesn't match the target range.");
                }
            }
            XYDataSeries series = seriesToRecalculate.Copy(false);
            series.Clear();
            // Segments are used as given. The callers in this class pass lists already reduced by
            // GetNotOverlappingSegments.
            foreach (Hardware.Drivers.Parameter.FrequencySegment segment in segments)
            {
                foreach (decimal freq in segment.GetFrequencies(xUnit))
                {
                    if ((freq < rangeStart.GetValueOrDefault()) && rangeStart.HasValue)
                    {
                        continue;
                    }
                    if ((freq > rangeStop.GetValueOrDefault()) && rangeStop.HasValue)
                    {
                        continue;
                    }
                    decimal? yInterpolated = seriesToRecalculate.GetYInterpolated(freq);
                    if (!yInterpolated.HasValue)
                    {
                        throw new ArgumentException("Unable to interpolate Y value for X = " + freq);
                    }
                    series.Add(freq, yInterpolated.Value);
                }
            }
            return series;
        }

        /// <summary>
        /// Field-strength counterpart of the frequency resampling. The XUnit text must parse as a
        /// FieldStrengthUnit name, and the series must cover the range. Each segment field strength
        /// inside the range, bounds included, is then interpolated in segment order.
        /// </summary>
        public static XYDataSeries Recalculate(XYDataSeries seriesToRecalculate,
            FieldStrengthRange range, List<Hardware.Drivers.Parameter.FieldStrengthSegment> segments)
        {
            FieldStrengthUnit xUnit;
            if (!Enum.TryParse(seriesToRecalculate.XUnit, out xUnit))
            {
                throw new ArgumentException("Unable parse trace series unit: " + seriesToRecalculate.XUnit);
            }
            decimal? rangeStart = range.Start.Magnitude.GetValue(xUnit);
            decimal? rangeStop = range.Stop.Magnitude.GetValue(xUnit);
            if (seriesToRecalculate.Count > 0)
            {
                decimal seriesStart = seriesToRecalculate.GetX(0);
                decimal seriesEnd = seriesToRecalculate.GetX(seriesToRecalculate.Count - 1);
                if (((seriesStart > rangeStart.GetValueOrDefault()) && rangeStart.HasValue) ||
                    ((seriesEnd < rangeStop.GetValueOrDefault()) && rangeStop.HasValue))
                {
                    throw new InvalidOperationException("Trace field strength range doesn't match the target range.");
                }
            }
            XYDataSeries series = seriesToRecalculate.Copy(false);
            series.Clear();
            foreach (Hardware.Drivers.Parameter.FieldStrengthSegment segment in segments)
            {
                foreach (decimal fieldStrength in segment.GetFieldStrengths(xUnit))
                {
                    if ((fieldStrength < rangeStart.GetValueOrDefault()) && rangeStart.HasValue)
                    {
                        continue;
                    }
                    if ((fieldStrength > rangeStop.GetValueOrDefault()) && rangeStop.HasValue)
                    {
                        continue;
                    }
                    decimal? yInterpolated = seriesToRecalculate.GetYInterpolated(fieldStrength);
                    if (!yInterpolated.HasValue)
                    {
                        throw new ArgumentException("Unable to interpolate Y value for X = " + fieldStrength);
                    }
                    series.Add(fieldStrength, yInterpolated.Value);
                }
            }
            return series;
        }

        /// <summary>
        /// Pastes clones of the clipboard onto a field-strength grid, so the clipboard contents
        /// stay as they were.
        /// </summary>
        public static MeasurementPositionTraceData<XYDataSeries>[] PasteTraces(MeasurementPositionData<XYDataSeries> position, FieldStrengthRange range,
            FieldStrengthSegments segments)
        {
            return PasteTraces(position, range, segments, CloneClipboardTraces());
        }

        /// <summary>
        /// Each trace is cloned through its data contract. The in-place changes made by pasting
        /// land on the clones, so the same clipboard can be pasted again.
        /// </summary>
        private static MeasurementPositionTraceData<XYDataSeries>[] CloneClipboardTraces()
        {
            return MeasurementPositionTraceDataClipboard
                .Select(t => ObjectUtils.CloneDataContract<MeasurementPositionTraceData<XYDataSeries>>(t))
                .ToArray();
        }

        /// <summary>
        /// Stricter than the frequency overload: every trace must carry a field-strength series. A
        /// null series also fails the type test and throws. Each series and intermediate series is
        /// resampled onto the clipped grid, and active traces are handled as in the frequency
        /// paste. Traces added before a failure remain on the position.
        /// </summary>
        public static MeasurementPositionTraceData<XYDataSeries>[] PasteTraces(MeasurementPositionData<XYDataSeries> position,
            FieldStrengthRange range, FieldStrengthSegments segments, params MeasurementPositionTraceData<XYDataSeries>[] traces)
        {
            bool atBeginning = position.TraceCount == 0;
            MeasurementPositionTraceData<XYDataSeries> activeTrace = null;
            List<Hardware.Drivers.Parameter.FieldStrengthSegment> notOverlappingSegments = segments.GetNotOverlappingSegments();
            foreach (MeasurementPositionTraceData<XYDataSeries> data in traces)
            {
                if (!(data.DataSeries is IFieldStrengthDataSeries))
                {
                    throw new ArgumentException("Pasted series is not the Field Strength Data Series");
                }
                data.DataSeries = Recalculate(data.DataSeries, range, notOverlappingSegments);
                if (data.IntermediateDataSeries != null)
                {
                    List<XYDataSeries> list = new List<XYDataSeries>(data.IntermediateDataSeries);
                    data.IntermediateDataSeries.Clear();
                    foreach (XYDataSeries series in list)
                    {
                        data.IntermediateDataSeries.Add(Recalculate(series, range, notOverlappingSegments));
                    }
                }
                if (data.IsActive)
                {
                    activeTrace = data;
                    data.IsActive = false;
                }
                position.AddTrace(data);
            }
            if (atBeginning)
            {
                if (activeTrace == null)
                {
                    position.ActiveTraceIndex = position.TraceCount - 1;
                }
                else
                {
                    position.ActiveTrace = activeTrace;
                }
            }
            if (ClearClipboardAfterPaste)
            {
                MeasurementPositionTraceDataClipboard.Clear();
            }
            return traces;
        }

        /// <summary>
        /// Pastes clones of the clipboard onto the rotation scan's angle grid.
        /// </summary>
        public static MeasurementPositionTraceData<XYDataSeries>[] PasteTraces(MeasurementPositionData<XYDataSeries> position,
            RotationScanParameter rotationScan)
        {
            return PasteTraces(position, rotationScan, CloneClipboardTraces());
        }

        /// <summary>
        /// Resamples each trace's main series onto the grid start, start+step and so on, below
        /// stop. Start, stop and step are first converted into the series' own X unit. Intermediate
        /// series are not touched, and no coverage check or series type check is made.
        /// </summary>
        public static MeasurementPositionTraceData<XYDataSeries>[] PasteTraces(MeasurementPositionData<XYDataSeries> position,
            RotationScanParameter rotationScan, params MeasurementPositionTraceData<XYDataSeries>[] traces)
        {
            bool atBeginning = position.TraceCount == 0;
            MeasurementPositionTraceData<XYDataSeries> activeTrace = null;
            foreach (MeasurementPositionTraceData<XYDataSeries> data in traces)
            {
                // An empty series from the source's Copy, filled below and then swapped in as the
                // trace's series.
                XYDataSeries series = data.DataSeries.Copy(false);
                series.Clear();
                decimal start = rotationScan.Start.Magnitude.GetValueInUnit(data.DataSeries.XUnit).Value;
                decimal stop = rotationScan.Stop.Magnitude.GetValueInUnit(data.DataSeries.XUnit).Value;
                decimal step = rotationScan.Step.Magnitude.GetValueInUnit(data.DataSeries.XUnit).Value;
                decimal x = start;
                // The stop angle itself is never added: with start 0, stop 360 and step 90 the
                // grid is 0, 90, 180, 270. A step of zero or less adds the start angle only.
                while (x < stop)
                {
                    decimal? yInterpolated = data.DataSeries.GetYInterpolated(x);
                    if (!yInterpolated.HasValue)
                    {
                        throw new ArgumentException("Unable to interpolate Y value for X = " + x);
                    }
                    series.Add(x, yInterpolated.Value);
                    if (step <= 0)
                        break;
                    x += step;
                }
                data.DataSeries = series;
                if (data.IsActive)
                {
                    activeTrace = data;
                    data.IsActive = false;
                }
                position.AddTrace(data);
            }
            // Same active-trace rule as the other paste overloads: only a position that started
            // empty gets its active trace set.
            if (atBeginning)
            {
                if (activeTrace == null)
                {
                    position.ActiveTraceIndex = position.TraceCount - 1;
                }
                else
                {
                    position.ActiveTrace = activeTrace;
                }
            }
            if (ClearClipboardAfterPaste)
            {
                MeasurementPositionTraceDataClipboard.Clear();
            }
            return traces;
        }

    }
}
