/*
 * Smooths one trace by splitting it into runs of equally spaced x values and smoothing each run
 * separately with the common Smooth routine, which receives one start, end and step per run. The
 * result is a new trace whose series is a cleared clone of the source series. It is refilled with
 * the original x values and the smoothed y values. GetParametersGUI only returns a new
 * SmoothingDialog.
 */
using Elvadex.Common.Algo;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Gui;
using System.Collections.Generic;

namespace Elvadex.MeasurementLogic.Algo
{
    public class Smoothing
    {
        public static SmoothingDialog GetParametersGUI()
        {
            return new SmoothingDialog();
        }

        public static MeasurementPositionTraceData<XYDataSeries> Compute(MeasurementPositionTraceData<XYDataSeries> data, double factor)
        {
            MeasurementPositionTraceData<XYDataSeries> smoothedData = null;

            // Null data, a null series or fewer than two points returns null.
            if (data != null && data.DataSeries != null && data.DataSeries.Count > 1)
            {
                // For example, factor 5 on trace 3 gives "Smoothed 5% 3".
                string name = string.Format("Smoothed {0}% {1}", factor, data.Number);

                smoothedData = new MeasurementPositionTraceData<XYDataSeries>(0, name);

                smoothedData.DataSeries = data.DataSeries.Clone();
                smoothedData.DataSeries.Clear();
                // split the measurements into segments of equal step width
                List<segment> segments = new List<segment>();

                // The first segment is seeded with two points so that its step is defined before
                // later points are compared with it.
                segment s = new segment();
                s.yValues.Add(System.Convert.ToDouble(data.DataSeries.GetY(0)));
                s.yValues.Add(System.Convert.ToDouble(data.DataSeries.GetY(1)));

                s.xValStart = System.Convert.ToDouble(data.DataSeries.GetX(0));
                s.xValEnd = System.Convert.ToDouble(data.DataSeries.GetX(1));
                s.step = s.xValEnd - s.xValStart;

                segments.Add(s);

                for (int i = 2; i < data.DataSeries.Count; i++)
                {
                    double step = System.Convert.ToDouble(data.DataSeries.GetX(i) - data.DataSeries.GetX(i - 1));

                    // A point whose gap from its predecessor differs from the current step starts
                    // a new one-point segment. That gap becomes the new segment's step, so the
                    // next point joins it only at the same spacing. For example, x = 0,1,2,4,6
                    // yields {0,1,2} with step 1 and {4,6} with step 2.
                    if (step != s.step)
                    {
                        s = new segment();

                        s.xValStart = System.Convert.ToDouble(data.DataSeries.GetX(i));
                        s.xValEnd = System.Convert.ToDouble(data.DataSeries.GetX(i));
                        s.step = step;

                        s.yValues.Add(System.Convert.ToDouble(data.DataSeries.GetY(i)));

                        segments.Add(s);
                    }
                    else
                    {
                        s.xValEnd = System.Convert.ToDouble(data.DataSeries.GetX(i));
                        s.yValues.Add(System.Convert.ToDouble(data.DataSeries.GetY(i)));
                    }
                }

                // posx walks the source x values in order, so it stays aligned only while Smooth
                // returns as many values as each segment holds.
                int posx = 0;
                foreach (segment item in segments)
                {
                    List<double> smoothdata = Common.Algo.Smoothing.Smooth(item.yValues, item.xValStart, item.xValEnd, item.step, factor);
                    foreach (double y in smoothdata)
                    {
                        smoothedData.DataSeries.Add(data.DataSeries.GetX(posx), System.Convert.ToDecimal(y));
                        posx++;
                    }
                }
            }
            return smoothedData;
        }

        /// <summary>
        /// One run of equally spaced points: the first and last x, their spacing, and the y values
        /// in order.
        /// </summary>
        private class segment
        {
            public double xValStart;
            public double step;
            public double xValEnd;
            public readonly List<double> yValues;

            public segment()
            {
                this.yValues = new List<double>();
            }
        }
    }
}
