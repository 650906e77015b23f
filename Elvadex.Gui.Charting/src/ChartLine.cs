namespace Elvadex.Gui.Charting {
using System;

/// <summary>
/// Represents line chart data.
/// </summary>
public class ChartLine : ChartSeriesItem {
    /// <summary>
    /// Creates a line from (x1, y1) to (x2, y2).
    /// </summary>
    public ChartLine(double x1, double y1, double x2, double y2) {
        this.X1 = x1;
        this.Y1 = y1;
        this.X2 = x2;
        this.Y2 = y2;
    }

    #region Properties

    /// <summary>
    /// Gets or sets initial x in pixel.
    /// </summary>
    public double X1 { get; set; }

    /// <summary>
    /// Gets or sets initial y in pixel.
    /// </summary>
    public double Y1 { get; set; }

    /// <summary>
    /// Gets or sets final x in pixel.
    /// </summary>
    public double X2 { get; set; }

    /// <summary>
    /// Gets or sets final y in pixel.
    /// </summary>
    public double Y2 { get; set; }

    ///<inheritdoc/>
    public override double MinYValue => Math.Min(this.Y1, this.Y2);

    ///<inheritdoc/>
    public override double MaxYValue => Math.Max(this.Y1, this.Y2);

    #endregion
}
}
