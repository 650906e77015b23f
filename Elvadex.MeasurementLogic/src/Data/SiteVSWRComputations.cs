/*
 * Computes a site VSWR curve for one measurement position from several sweeps taken at different
 * distances. Each sweep's Y values are shifted by a distance correction from ComputeCorrA. The
 * reference distance for that correction comes from ComputeD, which chooses it by the position
 * kind that SiteVSWRPositionUtils reads from the id. The result at each point is the spread
 * between the largest and smallest corrected value. Two entry points run the same algorithm: one
 * over a position's trace data and one over a plain list of sweeps.
 */
using Elvadex.Common.Data;
using System;
using System.Collections.Generic;

namespace Elvadex.MeasurementLogic.Data
{
    public class SiteVSWRComputations
    {
        /// <summary>
        /// Returns null when the position is null or has no traces. Otherwise the output is named
        /// with the two-character id from To2CH and keeps the first trace's X axis and X labels.
        /// </summary>
        public static XYDataSeries ComputeVSWRResults_old(MeasurementPositionData<XYDataSeries> position, double r, double d)
        {
            if (position != null && position.TraceCount > 0)
            {
                decimal? minDistance = null;
                decimal? maxDistance = null;
                foreach (MeasurementPositionTraceData<XYDataSeries> traceDatum in position.TraceData)
                {
                    decimal? distance = traceDatum.DataSeries.Distance.GetValue(DistanceUnit.m);
                    if (!minDistance.HasValue || (minDistance.GetValueOrDefault() > distance.GetValueOrDefault() && distance.HasValue))
                    {
                        minDistance = distance;
                    }
                    // The first trace seeds the maximum even if its distance is null, and later
                    // null distances never replace it.
                    if (!maxDistance.HasValue || (maxDistance.GetValueOrDefault() < distance.GetValueOrDefault() && distance.HasValue))
                    {
                        maxDistance = distance;
                    }
                }
                double referenceDistance = ComputeD(position.Id, r, d, Convert.ToDouble(maxDistance));
                XYDataSeries dataSeries = position.TraceData[0].DataSeries;
                double?[] maxValues = new double?[dataSeries.Count];
                double?[] minValues = new double?[dataSeries.Count];
                foreach (MeasurementPositionTraceData<XYDataSeries> traceDatum in position.TraceData)
                {
                    decimal? distance = traceDatum.DataSeries.Distance.GetValue(DistanceUnit.m);
                    // Each trace's correction depends only on its own distance and the reference.
                    // For example, D = 3 and distance 0.3 give 20·log10(3.3/3) ≈ 0.83 dB.
                    double correction = ComputeCorrA(Convert.ToDouble(maxDistance), Convert.ToDouble(distance), referenceDistance);
                    for (int i = 0; i < traceDatum.DataSeries.Count; i++)
                    {
                        // Point i of every trace is paired with point i of the first trace, so
                        // traces are matched by index rather than by X value.
                        double correctedValue = correction + Convert.ToDouble(traceDatum.DataSeries.GetY(i));
                        if (!maxValues[i].HasValue || maxValues[i].GetValueOrDefault() < correctedValue)
                        {
                            maxValues[i] = correctedValue;
                        }
                        if (!minValues[i].HasValue || minValues[i].GetValueOrDefault() > correctedValue)
                        {
                            minValues[i] = correctedValue;
                        }
                    }
                }
                XYDataSeries xYDataSeries = new XYDataSeries(SiteVSWRPositionUtils.To2CH(position.Id));
                xYDataSeries.XLabel = dataSeries.XLabel;
                xYDataSeries.XUnit = dataSeries.XUnit;
                xYDataSeries.YLabel = "Site VSWR";
                xYDataSeries.YUnit = "dB";
                for (int j = 0; j < dataSeries.Count; j++)
                {
                    // The Site VSWR at a point is max minus min of the corrected values, so -19.5
                    // and -21.0 give 1.5 dB. A slot that no trace filled passes null to
                    // Convert.ToDecimal, which yields 0.
                    xYDataSeries.Add(dataSeries.GetX(j), Convert.ToDecimal((maxValues[j] != null && minValues[j] != null) ? new double?(maxValues[j].GetValueOrDefault() - minValues[j].GetValueOrDefault()) : null));
                }
                return xYDataSeries;
            }
            return null;
        }

        /// <summary>
        /// Same computation as ComputeVSWRResults_old, but over a plain list of sweeps. Returns
        /// null for a null or empty list and builds a FrequencyLogMagnitudeSeries in place of a
        /// bare XYDataSeries.
        /// </summary>
        public static XYDataSeries ComputeVSWRResults(string positionId, List<XYDataSeries> measuredSweeps, double r, double d)
        {
            if (measuredSweeps != null && measuredSweeps.Count > 0)
            {
                decimal? minDistance = null;
                decimal? maxDistance = null;
                foreach (XYDataSeries measuredSweep in measuredSweeps)
                {
                    decimal? distance = measuredSweep.Distance.GetValue(DistanceUnit.m);
                    if (!minDistance.HasValue || (minDistance.GetValueOrDefault() > distance.GetValueOrDefault() && distance.HasValue))
                    {
                        minDistance = distance;
                    }
                    if (!maxDistance.HasValue || (maxDistance.GetValueOrDefault() < distance.GetValueOrDefault() && distance.HasValue))
                    {
                        maxDistance = distance;
                    }
                }
                double referenceDistance = ComputeD(positionId, r, d, Convert.ToDouble(maxDistance));
                XYDataSeries firstSweep = measuredSweeps[0];
                double?[] maxValues = new double?[firstSweep.Count];
                double?[] minValues = new double?[firstSweep.Count];
                foreach (XYDataSeries measuredSweep in measuredSweeps)
                {
                    decimal? distance = measuredSweep.Distance.GetValue(DistanceUnit.m);
                    // The maximum distance and the reference D are fixed for the whole set, so
                    // only Lpos varies from sweep to sweep.
                    double correction = ComputeCorrA(Convert.ToDouble(maxDistance), Convert.ToDouble(distance), referenceDistance);
                    for (int i = 0; i < measuredSweep.Count; i++)
                    {
                        double correctedValue = correction + Convert.ToDouble(measuredSweep.GetY(i));
                        if (!maxValues[i].HasValue || maxValues[i].GetValueOrDefault() < correctedValue)
                        {
                            maxValues[i] = correctedValue;
                        }
                        if (!minValues[i].HasValue || minValues[i].GetValueOrDefault() > correctedValue)
                        {
                            minValues[i] = correctedValue;
                        }
                    }
                }
                FrequencyLogMagnitudeSeries frequencyLogMagnitudeSeries = new FrequencyLogMagnitudeSeries(SiteVSWRPositionUtils.To2CH(positionId));
                frequencyLogMagnitudeSeries.XLabel = firstSweep.XLabel;
                frequencyLogMagnitudeSeries.XUnit = firstSweep.XUnit;
                frequencyLogMagnitudeSeries.YLabel = "Site VSWR";
                frequencyLogMagnitudeSeries.YUnit = "dB";
                for (int j = 0; j < firstSweep.Count; j++)
                {
                    frequencyLogMagnitudeSeries.Add(firstSweep.GetX(j), Convert.ToDecimal((maxValues[j] != null && minValues[j] != null) ? new double?(maxValues[j].GetValueOrDefault() - minValues[j].GetValueOrDefault()) : null));
                }
                return frequencyLogMagnitudeSeries;
            }
            return null;
        }

        /// <summary>
        /// Front and top positions use d, center uses d + r, and left or right use the diagonal
        /// sqrt((d+r)² + r²) minus L2. With d = 3 and r = 0.75, center gives 3.75 and a side gives
        /// about 3.82 - L2. Top is tested first, so an id with 'U' second counts as top whatever
        /// its last character. Any other id yields NaN, which spreads through ComputeCorrA into
        /// every corrected value.
        /// </summary>
        public static double ComputeD(string posID, double r, double d, double L2)
        {
            if (SiteVSWRPositionUtils.IsFront(posID) || SiteVSWRPositionUtils.IsTop(posID))
            {
                return d;
            }
            if (SiteVSWRPositionUtils.IsCenter(posID))
            {
                return d + r;
            }
            if (SiteVSWRPositionUtils.IsLeft(posID) || SiteVSWRPositionUtils.IsRight(posID))
            {
                return Math.Sqrt(Math.Pow(d + r, 2.0) + Math.Pow(r, 2.0)) - L2;
            }
            return double.NaN;
        }

        /// <summary>
        /// Returns 20·log10((D + Lpos)/D), which is 0 when Lpos is 0 and rises with Lpos. D = 0
        /// gives infinity, or NaN when Lpos is also 0.
        /// </summary>
        public static double ComputeCorrA(double L2, double Lpos, double D)
        {
            return 20.0 * Math.Log10((D + Lpos) / D);
        }
    }
}
