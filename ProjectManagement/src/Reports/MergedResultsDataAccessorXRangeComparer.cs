/*
 * Orders MergedResultsDataAccessor items by the X range of their ModelSeries, comparing lower
 * bounds first and upper bounds only on a tie. When both series are frequency series, the range is
 * taken from the first and last points' frequency magnitudes in the default unit instead of
 * GetMinMaxXValues.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Elvadex.Common.Data;
using System.Windows;

namespace Elvadex.ProjectManagement.Reports
{
    public class MergedResultsDataAccessorXRangeComparer : IComparer<MergedResultsDataAccessor>
    {
        public int Compare(MergedResultsDataAccessor x, MergedResultsDataAccessor y)
        {
            decimal[] xRange, yRange;

            xRange = (decimal[])(x.ModelSeries.GetMinMaxXValues());
            yRange = (decimal[])(y.ModelSeries.GetMinMaxXValues());

            // Applies only when both are frequency series; a mixed pair keeps the GetMinMaxXValues
            // ranges.
            if (x.ModelSeries is IFrequencyDataSeries && y.ModelSeries is IFrequencyDataSeries)
            {
                var xSeries = x.ModelSeries as IFrequencyDataSeries;
                var ySeries = y.ModelSeries as IFrequencyDataSeries;
                xRange = new decimal[] { xSeries.GetFrequencyMagnitude(0).ValueInDefaultUnit.Value, xSeries.GetFrequencyMagnitude(xSeries.Count - 1).ValueInDefaultUnit.Value };
                yRange = new decimal[] { ySeries.GetFrequencyMagnitude(0).ValueInDefaultUnit.Value, ySeries.GetFrequencyMagnitude(ySeries.Count - 1).ValueInDefaultUnit.Value };
            }

            var xLower = xRange[0];
            var yLower = yRange[0];
            // Example: [10, 100] against [20, 50] returns -1 here, since 10 < 20.
            if (xLower != yLower)
            {
                if (xLower > yLower)
                    return 1;
                return -1;
            }

            var xUpper = xRange[1];
            var yUpper = yRange[1];
            // Example: [10, 100] against [10, 50] ties on the lower bound and returns 1, because
            // 100 > 50.
            if (xUpper != yUpper)
            {
                if (xUpper > yUpper)
                    return 1;
                return -1;
            }
            return 0;
        }
    }


}
