/*
 * Static helpers for drivers: smoothing a range of measured data with a segment's frequency
 * bounds, a trimmed mean, and building a copy of a parameter set to its last predefined value.
 */
using System;
using System.Collections.Generic;
using Elvadex.Common.Data;
using Elvadex.Common.Exceptions;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common;
// ReSharper disable once CheckNamespace

namespace Elvadex.Hardware.Drivers
{
    public class Tools
    {
        public static void SmoothData(List<FrequencyLogMagnitudeItem> data, int start, int end, FrequencySegment segment, PercentParameter smoothingParameter)
        {
            // Start, stop and step are cast to decimal-valued frequency magnitudes and passed in
            // default units, together with the smoothing percentage.
            Elvadex.Common.Algo.Smoothing.SmoothData(data, start, end,
                ((AbstractMagnitude<decimal?, FrequencyUnit>)segment.Start.Magnitude).ValueInDefaultUnit,
                ((AbstractMagnitude<decimal?, FrequencyUnit>)segment.Stop.Magnitude).ValueInDefaultUnit,
                ((AbstractMagnitude<decimal?, FrequencyUnit>)segment.Step.Magnitude).ValueInDefaultUnit,
                smoothingParameter.Magnitude.Value);
        }

        public static double WeightedAverage(double[] val, int para = 10)
        {
            double total = 0;
            int n = val.Length;
            // The number of values dropped from each end. With n=10 and para=10 the width is 1, so
            // val[1] to val[8] are summed and divided by 8. Inputs with fewer than 5 values are
            // averaged whole, and para=0 throws on the decimal division.
            int width = (int)Math.Ceiling((decimal)n / para);
            if (n < 5) width = 0;
            // Sorts the caller's array in place.
            Array.Sort(val);

            int weight = 0;
            int w = width;
            while (w < n - width)
            {
                total += val[w];
                w++;
            }
            weight = n - 2 * width;
            // An empty array gives 0.0/0, which is NaN.
            return total / weight;
        }

        public static IDeviceParameter GetLastPredefinedValueInstance(IDeviceParameter parameter)
        {
            // Returns null when there is no parameter or it has no predefined values.
            if (parameter==null || parameter.PredefinedValues==null || parameter.PredefinedValues.Length==0) return null;
            var res=parameter.GetCopy(false);
            // The explicit cast throws if the last predefined value is not a string.
            res.ValueAsString = (string) parameter.PredefinedValues[parameter.PredefinedValues.Length - 1];
            return res;
        }
    }
}
