namespace Elvadex.Gui.Charting {
/// <summary>
/// Represents a point in a chart.
/// </summary>
public class ChartPoint : ChartSeriesItem {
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
