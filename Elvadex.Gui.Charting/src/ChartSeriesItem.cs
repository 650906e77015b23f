namespace Elvadex.Gui.Charting {
using System.Drawing.Drawing2D;

/// <summary>
/// Represents a chart series.
/// </summary>
public abstract class ChartSeriesItem {
    /// <summary>
    /// Creates an instance of ChartSeriesItem class.
    /// </summary>
    protected ChartSeriesItem() {
        this.Shape = new GraphicsPath();
        // The default marker is a 3 by 3 ellipse starting at (-1, -1), so it covers -1 to 2 on
        // each axis around the item's position.
        this.Shape.AddEllipse(-1, -1, 3, 3);
    }

    /// <summary>
    /// Creates an instance of ChartSeriesItem class.
    /// </summary>
    protected ChartSeriesItem(ChartSeriesItem other) {
        // The copy shares the same GraphicsPath instance, so changing or disposing the shape
        // through one item affects the other.
        this.Shape = other.Shape;
        this.IsMarker = other.IsMarker;
        this.Complementary = other.Complementary;
        this.XValue = other.XValue;
        this.Index = other.Index;
    }

    #region Properties

    /// <summary>
    /// Gets or sets chart series index;
    /// </summary>
    public int Index { get; set; }

    /// <summary>
    /// Gets or sets the value of X.
    /// </summary>
    public double XValue { get; set; }

    /// <summary>
    /// Shape to draw.
    /// </summary>
    public GraphicsPath Shape { get; set; }

    /// <summary>
    /// Gets or sets property for drawing: If true draws a small line at front of series line and a horizontal line at the rear.
    /// This is specially useful to identify values associated with floor or ceiling values.
    /// </summary>
    public bool Complementary { get; set; }

    /// <summary>
    /// Gets or sets a flag to indicate whether the item is a marker of tag.
    /// </summary>
    public bool IsMarker { get; set; }

    /// <summary>
    /// Gets the maximum y value.
    /// </summary>
    public abstract double MaxYValue { get; }

    /// <summary>
    /// Gets the minimum y value.
    /// </summary>
    public abstract double MinYValue { get; }

    #endregion
}
}
