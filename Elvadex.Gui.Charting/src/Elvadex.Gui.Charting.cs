/*
 * Tracks value ranges for chart data. ChartArc and ChartLabel are series items that hold one value
 * and report it as both their minimum and maximum Y. ValueRangeTracker keeps a running minimum and
 * maximum of plain numbers. PointRangeTracker does the same for X and Y separately and skips NaN
 * inputs. Both trackers start with maximum at negative infinity and minimum at positive infinity,
 * so each starts as an empty range in which max is below min. The first observed value then
 * becomes both ends of the range.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Elvadex.Gui.Charting
{
    /// <summary>
    /// Series item for an arc, with two angles and one value. Only the value reaches the Y range;
    /// the angles are stored for other callers and take no part in MinYValue or MaxYValue.
    /// </summary>
    public class ChartArc : ChartSeriesItem
    {
        /// <summary>
        /// Stores the three arguments as given, with no checks. A start angle larger than the end
        /// angle, or a NaN value, is kept unchanged.
        /// </summary>
        public ChartArc(double start, double end, double value)
        {
            startAngle = start;
            endAngle = end;
            currentValue = value;
        }

        private double startAngle;
        
        public double StartAngle
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return startAngle;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                startAngle = value;
            }
        }

        private double endAngle;
        
        public double EndAngle
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return endAngle;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                endAngle = value;
            }
        }

        private double currentValue;
        
        public double Value
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return currentValue;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                currentValue = value;
            }
        }
        
        /// <summary>
        /// Both Y bounds return the same Value, so an arc adds a single Y point of zero height to
        /// any range built from it. Changing Value later changes both bounds at once.
        /// </summary>
        public override double MinYValue
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return Value;
            }
        }
        
        public override double MaxYValue
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return Value;
            }
        }
    }
}

namespace ValueRanges
{
    /// <summary>
    /// Used to track min and max values of property
    /// </summary>
    internal class ValueRangeTracker
    {
        
        /// <summary>
        /// Widens the range to include the value. For example, after Observe(4) and then
        /// Observe(-2), the maximum is 4 and the minimum is -2. NaN is not filtered here and goes
        /// straight into Math.Max and Math.Min.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Observe(double value)
        {
            maximum = MaxOf(value, maximum);
            minimum = MinOf(value, minimum);
        }
        
        /// <summary>
        /// Returns the largest value observed so far, or negative infinity if Observe has never
        /// been called.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public double GetMaximum()
        {
            return maximum;
        }

        private double maximum;

        /// <summary>
        /// Returns the smallest value observed so far, or positive infinity if Observe has never
        /// been called.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public double GetMinimum()
        {
            return minimum;
        }

        private double minimum;

        /// <summary>
        /// Starting from the infinities lets the first value replace both ends without any special
        /// case. For example, Observe(7) gives Max(7, -inf) = 7 and Min(7, +inf) = 7.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ValueRangeTracker()
        {
            maximum = double.NegativeInfinity;
            minimum = double.PositiveInfinity;
        }
        
        /// <summary>
        /// Math.Max and Math.Min pass these comparisons through unchanged, including their handling
        /// of infinities.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double MaxOf(double first, double second)
        {
            return System.Math.Max(first, second);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double MinOf(double first, double second)
        {
            return System.Math.Min(first, second);
        }
    }
}

namespace Elvadex.Gui.Charting
{
    /// <summary>
    /// Series item for a text label placed at an angle and carrying a value. As with ChartArc, only
    /// the value counts toward the Y range.
    /// </summary>
    public class ChartLabel : ChartSeriesItem
    {
        private string text;
        
        public string Text
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return text;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                text = value;
            }
        }

        private double angle;
        
        public double Angle
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return angle;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                angle = value;
            }
        }

        private double currentValue;
        
        public double Value
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return currentValue;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                currentValue = value;
            }
        }
        
        /// <summary>
        /// Returns Value for both the maximum and the minimum Y, so a label adds a single Y point
        /// of zero height to a range.
        /// </summary>
        public override double MaxYValue
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return Value;
            }
        }
        
        public override double MinYValue
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return Value;
            }
        }
    }
}

namespace PointRanges
{
    /// <summary>
    /// Manages min and max X and Y values for a series
    /// </summary>
    internal class PointRangeTracker
    {
        /// <summary>
        /// Updates X and Y on their own, so a NaN in one of them does not stop the other from
        /// counting. For example, ObservePoint(3, 5) and then ObservePoint(1, NaN) give X from 1 to
        /// 3 and Y from 5 to 5.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ObservePoint(double x, double y)
        {
            ObserveX(x);
            ObserveY(y);
        }

        private double maxX;
        private double minX;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ObserveX(double x)
        {
            // Math.Max and Math.Min return NaN if either argument is NaN. Without this early
            // return, one NaN would replace both bounds, and every later comparison would keep
            // them NaN.
            if (IsNotANumber(x))
            {
                return;
            }

            maxX = MaxOfPair(x, maxX);
            minX = MinOfPair(x, minX);
        }

        private double maxY;
        private double minY;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ObserveY(double y)
        {
            if (IsNotANumber(y))
            {
                return;
            }

            maxY = MaxOfPair(y, maxY);
            minY = MinOfPair(y, minY);
        }
        
        /// <summary>
        /// Reads the item's X through ObserveX, so a NaN X is skipped. The item's own Y maximum and
        /// minimum are then merged into the tracked range. An item with a Y span can widen both
        /// ends at once; ChartArc and ChartLabel report equal bounds.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ObserveItem(Elvadex.Gui.Charting.ChartSeriesItem item)
        {
            ObserveX(ItemXValue(item));
            double itemMaxY = ItemMaxYValue(item);
            double itemMinY = ItemMinYValue(item);
            // Each bound is checked for NaN on its own. If only one of the item's Y bounds is NaN,
            // the other one still updates the range.
            if (!IsNotANumber(itemMaxY)) maxY = MaxOfPair(itemMaxY, maxY);
            if (!IsNotANumber(itemMinY)) minY = MinOfPair(itemMinY, minY);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public double GetMaxX()
        {
            return maxX;
        }

        /// <summary>
        /// Overwrites the tracked bound directly. Later observations compare against this value, so
        /// setting it tighter than the data already seen does not bring the older points back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetMaxX(double value)
        {
            maxX = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public double GetMinX()
        {
            return minX;
        }

        /// <summary>
        /// Same as SetMaxX: this sets the starting point for later MinOfPair comparisons, and no
        /// check keeps it at or below maxX.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetMinX(double value)
        {
            minX = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public double GetMaxY()
        {
            return maxY;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetMaxY(double value)
        {
            maxY = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public double GetMinY()
        {
            return minY;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetMinY(double value)
        {
            minY = value;
        }

        /// <summary>
        /// All four bounds start as empty ranges, with max at negative infinity and min at positive
        /// infinity. A getter called before any observation returns those infinities, not zero.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PointRangeTracker()
        {
            maxX = double.NegativeInfinity;
            minX = double.PositiveInfinity;
            maxY = double.NegativeInfinity;
            minY = double.PositiveInfinity;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsNotANumber(double value)
        {
            return double.IsNaN(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double MaxOfPair(double first, double second)
        {
            return System.Math.Max(first, second);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double MinOfPair(double first, double second)
        {
            return System.Math.Min(first, second);
        }

        /// <summary>
        /// The argument is typed as object and cast to ChartSeriesItem. Any other type throws
        /// InvalidCastException, and null throws NullReferenceException when the property is read.
        /// ObserveItem always passes a ChartSeriesItem.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double ItemXValue(object item)
        {
            return ((Elvadex.Gui.Charting.ChartSeriesItem)item).XValue;
        }

        /// <summary>
        /// Reads MaxYValue through the same cast as ItemXValue, so the same exceptions apply to
        /// other types and to null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double ItemMaxYValue(object item)
        {
            return ((Elvadex.Gui.Charting.ChartSeriesItem)item).MaxYValue;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double ItemMinYValue(object item)
        {
            return ((Elvadex.Gui.Charting.ChartSeriesItem)item).MinYValue;
        }
    }
}
