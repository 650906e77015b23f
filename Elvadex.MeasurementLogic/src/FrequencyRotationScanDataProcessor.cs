/*
 * Holds timed frequency sweeps and timed rotation angles from a rotating scan, and turns them into
 * one angle-versus-magnitude series per frequency point. AddSweep and AddAngle fill the two lists
 * in arrival order. GetAngleLogMagnitudeData then matches each sweep point's estimated time to an
 * angle interpolated from the Angles timestamps, or to the sweep's own Angle when no angles were
 * recorded. Both lists are data contract members, so they are what serialization keeps.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Elvadex.MeasurementLogic
{
    [Serializable]
    [DataContract]
    public class FrequencyRotationScanDataProcessor
    {
        [DataMember]
        public List<FrequencyLogMagnitudeSeries> Sweeps { get; private set; }

        [DataMember]
        public List<AngleMagnitude> Angles { get; private set; }

        public FrequencyRotationScanDataProcessor()
        {
            Sweeps = new List<FrequencyLogMagnitudeSeries>();
            Angles = new List<AngleMagnitude>();
        }

        public void ExportAngleTimestamps(string file)
        {
            var sb = new StringBuilder();

            foreach(var s in Angles)
            {
                // Milliseconds since midnight of the timestamp, with the date part not included.
                // Example: 01:02:03.004 gives 3600000 + 120000 + 3000 + 4 = 3723004.
                var time = s.Timestamp.Hour * 60 * 60 * 1000 + s.Timestamp.Minute * 60 * 1000 + s.Timestamp.Second * 1000 + s.Timestamp.Millisecond;             

                sb.Append(s.Value).Append("\t").Append(time).Append("\n");
            }

            FileIO.WriteTextToFile(file, sb.ToString(), false);
        }

        public void Recalculate(FrequencyRange frequencyRange, FrequencySegments frequencySegments)
        {
            // Sweeps is replaced by the returned list rather than edited in place.
            Sweeps = CopyPaste.Recalculate(Sweeps, frequencyRange, frequencySegments);
        }

        public List<AngleLogMagnitudeSeries> GetAngleLogMagnitudeData(int fromDegree, int toDegree, int interpolationStep = 0, int angleCorrection = 0)
        {
            // X is the angle timestamp in UTC file time ticks and Y is the angle in degrees, so an
            // angle can be looked up for any time with GetYInterpolated.
            var angelSeries = new XYDataSeries("Angles at time");

            foreach (var a in Angles)
            {
                angelSeries.Add(a.Timestamp.ToFileTimeUtc(), a.GetValue(AngleUnit.Degree).Value);
            }

            var sweeps = new List<FrequencyLogMagnitudeSeries>();

            // Lets check if the angles and sweeps overlaps. If there are unnecessary sweeps 
            // in the beginning or in the end, we want to skip those so that search in data is faster.
            var fromTimeFound = false;
            var toTimeFound = false;
            if (angelSeries.Count > 0)
            {
                // The walk below treats the angle as rising with time. prevSweep holds the latest
                // sweep that ended at or below fromDegree, so exactly one sweep before the range
                // is kept for interpolation at the low edge.
                FrequencyLogMagnitudeSeries prevSweep = null;

                foreach (var sweep in Sweeps)
                {
                    var sweepFromTime = sweep.Timestamp.ToFileTimeUtc();
                    var sweepToTime = sweep.EndTimestamp.ToFileTimeUtc();

                    var angelAtSweepFTime = angelSeries.GetYInterpolated(sweepFromTime);
                    var angleAtSweepToTime = angelSeries.GetYInterpolated(sweepToTime);

                    // Sweep is outside of angle range.
                    if (angleAtSweepToTime <= fromDegree)
                    {
                        prevSweep = sweep;
                        fromTimeFound = true;
                        continue;
                    }

                    // Add last sweep that is inside angle range.
                    if(prevSweep != null)
                    {
                        sweeps.Add(prevSweep);
                        prevSweep = null;
                    }

                    sweeps.Add(sweep);

                    // This sweep has already been added, so one sweep starting at or beyond
                    // toDegree stays in the set, mirroring the low edge.
                    if (angelAtSweepFTime >= toDegree) 
                    {
                        toTimeFound = true;
                        break;
                    }
                }

                // Throw error if sweeps are outside range.
                if (!fromTimeFound || !toTimeFound)
                {
                    throw new InvalidDataException("Frequency sweeps doesn't cover the angle range sufficiently for interpolation.");
                }
            } else
            {
                // No angles are found and therefore all sweeps are taken.
                sweeps.AddRange(Sweeps);
            }

            var angleLogMagnitudes = new List<AngleLogMagnitudeSeries>();

            foreach(var sweep in sweeps)
            {
                // Series are created from the first selected sweep, one per frequency point and
                // named by its frequency. Later sweeps write into them by index, so they must not
                // have more points than the first.
                if(angleLogMagnitudes.Count == 0)
                {
                    // First setup angle series
                    for(int i = 0; i < sweep.Count; i++)
                    {
                        var aLS = new AngleLogMagnitudeSeries(sweep.GetFrequencyMagnitude(i).ValueAsString);
                        aLS.Frequency = new FrequencyMagnitude(sweep.GetFrequencyMagnitude(i));
                        aLS.AmplitudeUnit = sweep.AmplitudeUnit;
                        aLS.YLabel = sweep.YLabel;

                        angleLogMagnitudes.Add(aLS);
                    }
                }

                var sweepFromTime = sweep.Timestamp.ToFileTimeUtc();
                var sweepToTime = sweep.EndTimestamp.ToFileTimeUtc();

                // Point times are spread evenly from the start timestamp. Example: start 0, end
                // 1000 ticks and 4 points give an interval of 250 and times 0, 250, 500, 750, so
                // the last point falls one interval before the end.
                var tDiff = sweepToTime - sweepFromTime;
                var interval = tDiff / (double)sweep.Count;

                // Calculate x and y of each magnitude of the angle series.
                for(int i = 0; i < sweep.Count; i++)
                {
                    var sweepPointTime = sweepFromTime + (long)(interval * i);

                    // No angles given, just scanned with defined angle or no rotation at all of 0 deg.
                    var angelAtSweepFTime = angelSeries.Count == 0 ? sweep.Angle.GetValue(AngleUnit.Degree): angelSeries.GetYInterpolated(sweepPointTime);

                    // A null angle means the point time lies outside the recorded angle times.
                    if (angelAtSweepFTime == null)
                    {
                        throw new Exception("Frequency time is out of collected angles time range.");
                    }

                    // The correction shifts every stored angle, and the interpolation grid below
                    // is shifted by the same amount.
                    angelAtSweepFTime = angelAtSweepFTime + angleCorrection;
                    angleLogMagnitudes[i].Add(new AngleLogMagnitudeItem(new AngleMagnitude(angelAtSweepFTime.Value), sweep.GetAmplitudeMagnitude(i)));
                }
            }

            // Do interpolation
            if (interpolationStep > 0)
            {
                var interpolatedAngleLogMagnitudes = new List<AngleLogMagnitudeSeries>();

                foreach (var angleLogMagnitude in angleLogMagnitudes)
                {
                    var interpolatedAngleLogMagnitude = new AngleLogMagnitudeSeries(angleLogMagnitude.Name);
                    interpolatedAngleLogMagnitude.Frequency = angleLogMagnitude.Frequency;
                    interpolatedAngleLogMagnitude.AmplitudeUnit = angleLogMagnitude.AmplitudeUnit;
                    interpolatedAngleLogMagnitude.YLabel = angleLogMagnitude.YLabel;

                    interpolatedAngleLogMagnitudes.Add(interpolatedAngleLogMagnitude);

                    // The grid runs inclusively from the corrected fromDegree to the corrected
                    // toDegree. Example: from 0, to 10, step 5 and correction 2 give 2, 7, 12. A
                    // grid point outside the data throws.
                    for (int i = fromDegree + angleCorrection; i <= (toDegree + angleCorrection); i += interpolationStep)
                    {
                        var y = angleLogMagnitude.GetYInterpolated(i);
                        
                        if (y == null)
                        {
                            throw new Exception("Unable to interpolate value for " + angleLogMagnitude.Name + " at " + i + "degree");
                        }

                        interpolatedAngleLogMagnitude.Add(new AngleLogMagnitudeItem(new AngleMagnitude(i), new LogMagnitude(y, angleLogMagnitude.AmplitudeUnit)));
                    }
                }

                angleLogMagnitudes = interpolatedAngleLogMagnitudes;
            }

            // When interpolationStep is zero or negative, this is the raw series with one point
            // per selected sweep.
            return angleLogMagnitudes;
        }

        public void AddSweep(FrequencyLogMagnitudeSeries sweep)
        {
            // A null sweep is ignored rather than stored.
            if(sweep == null)
            {
                return;
            }

            Sweeps.Add(sweep);
        }

        public void AddAngle(AngleMagnitude val)
        {            
            Angles.Add(val);
        }
    }
}
