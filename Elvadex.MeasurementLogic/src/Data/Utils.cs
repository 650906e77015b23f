/*
 * Static helpers over measurement data and frequency/amplitude series. Two scans walk every
 * position's traces and stop at the first trace that holds a series: one checks intermediate
 * series, the other final series. A picker returns the first factor entry unless its default
 * series is empty. Series builders lay points on a frequency grid, either at one constant
 * amplitude or by interpolating an input series, and clip the grid to that input's frequency
 * range.
 */
using Elvadex.Common.Algo;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.MeasurementLogic.Settings;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Elvadex.MeasurementLogic.Data
{
    public class Utils
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ContainsHeightScanData(MeasurementData<XYDataSeries> measurementData)
        {
            foreach (MeasurementPositionData<XYDataSeries> positionData in measurementData.PositionsData)
            {
                foreach (MeasurementPositionTraceData<XYDataSeries> traceData in positionData.TraceData)
                {
                    // Only whether an intermediate series exists counts, not its contents. Empty
                    // position data gives false.
                    if (traceData.IntermediateDataSeries != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ContainsPositionsData(MeasurementData<XYDataSeries> measurementData, bool includeReference)
        {
            foreach (MeasurementPositionData<XYDataSeries> positionData in measurementData.PositionsData)
            {
                // Reference positions are skipped unless includeReference is set. With it false,
                // data held only at a reference position gives false.
                if (!includeReference && positionData.IsReference)
                {
                    continue;
                }
                foreach (MeasurementPositionTraceData<XYDataSeries> traceData in positionData.TraceData)
                {
                    if (traceData.DataSeries != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FactorData GetFactorData(List<FactorData> list)
        {
            // A null or empty list yields null.
            if (!(list?.Count > 0))
            {
                return null;
            }
            // Only the first entry is considered. It is returned when it has no default series or
            // a non-empty one. If that series has zero points the result is null, and later
            // entries are never tried.
            if (list[0].GetDefaultSeries() == null || ((XYDataSeries)list[0].GetDefaultSeries()).Count != 0)
            {
                return list[0];
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FrequencyLogMagnitudeSeries CreateFrSegmentsSeries(LogMagnitude amp, List<FrequencySegment> segments)
        {
            FrequencyLogMagnitudeSeries outSeries = new FrequencyLogMagnitudeSeries();
            foreach (FrequencySegment segment in segments)
            {
                // Every frequency of every segment is added in order, each with its own copy of
                // the amplitude. Repeated frequencies are not filtered here.
                foreach (decimal f in segment.GetFrequencies(FrequencyUnit.MHz))
                {
                    outSeries.Add(new FrequencyLogMagnitudeItem(new FrequencyMagnitude(f), new LogMagnitude(amp)));
                }
            }
            return outSeries;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FrequencyLogMagnitudeSeries CreateFrSegmentsSeries(FrequencyLogMagnitudeSeries inSeries, List<FrequencySegment> segments)
        {
            // The input's min and max frequency in MHz bound the output, so points outside that
            // range are dropped and nothing is extrapolated. For example, an input spanning 1 to
            // 100 MHz and a segment giving 0.5, 1, 50 and 200 MHz yields points at 1 and 50 MHz.
            decimal a = ((FrequencyMagnitude)inSeries.MinFrequency).GetValue(FrequencyUnit.MHz).Value;
            decimal aa = ((FrequencyMagnitude)inSeries.MaxFrequency).GetValue(FrequencyUnit.MHz).Value;
            FrequencyAmplitudeInterpolation interpolation = new FrequencyAmplitudeInterpolation(inSeries);
            FrequencyLogMagnitudeSeries outSeries = new FrequencyLogMagnitudeSeries();
            foreach (FrequencySegment segment in segments)
            {
                foreach (decimal f in segment.GetFrequencies(FrequencyUnit.MHz))
                {
                    if (f >= a && f <= aa)
                    {
                        // A frequency equal to the last added point is skipped, so back-to-back
                        // repeats appear once. Repeats that are not adjacent are still kept.
                        if (outSeries.Count <= 0 || !(outSeries.GetX(outSeries.Count - 1) == f))
                        {
                            outSeries.Add(new FrequencyLogMagnitudeItem(
                                new FrequencyMagnitude(f),
                                interpolation.GetValueForFrequency(new FrequencyMagnitude(f, FrequencyUnit.MHz))));
                        }
                    }
                }
            }
            return outSeries;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FrequencyLogMagnitudeSeries CreateFrSegmentsSeries(FrequencyLogMagnitudeSeries inSeries, List<decimal> frequencies, FrequencyUnit freqUnit)
        {
            // Same as the segment builder but over a plain list in the given unit. The range
            // limits and the repeat check are compared in that unit, and points keep the list's
            // order.
            decimal a = ((FrequencyMagnitude)inSeries.MinFrequency).GetValue(freqUnit).Value;
            decimal aa = ((FrequencyMagnitude)inSeries.MaxFrequency).GetValue(freqUnit).Value;
            FrequencyAmplitudeInterpolation interpolation = new FrequencyAmplitudeInterpolation(inSeries);
            FrequencyLogMagnitudeSeries outSeries = new FrequencyLogMagnitudeSeries();
            foreach (decimal f in frequencies)
            {
                if (f >= a && f <= aa)
                {
                    if (outSeries.Count <= 0 || !(outSeries.GetFrequencyMagnitude(outSeries.Count - 1).GetValue(freqUnit) == f))
                    {
                        outSeries.Add(new FrequencyLogMagnitudeItem(
                            new FrequencyMagnitude(f, freqUnit),
                            interpolation.GetValueForFrequency(new FrequencyMagnitude(f, freqUnit))));
                    }
                }
            }
            return outSeries;
        }
    }
}
