namespace Elvadex.Gui.Charting {
/// <summary>
/// Represents a point in a chart.
/// </summary>
public class ChartPoint : ChartSeriesItem {
    /// <summary>
    /// Creates a point at (x, y).
    /// </summary>
    public ChartPoint(double x, double y) : this(x, y, false) {
    }

    /// <summary>
    /// Creates a point at (x, y); complementary marks a point drawn with front and rear lines.
    /// </summary>
    public ChartPoint(double x, double y, bool complementary) {
        this.XValue = x;
        this.YValue = y;
        this.Complementary = complementary;
    }

    /// <summary>
    /// Creates a copy of other.
    /// </summary>
    public ChartPoint(ChartPoint other) : base(other) {
        this.YValue = other.YValue;
    }

    #region Properties

    /// <summary>
    /// Gets or sets the value of y.
    /// </summary>
    public double YValue { get; set; }

    /// <summary>
    /// Gets the minimum y value.
    /// </summary>
    public override double MinYValue => YValue;

    /// <summary>
    /// Gets the maximum y value.
    /// </summary>
    public override double MaxYValue => YValue;

    #endregion
}
}
