namespace Elvadex.Gui.Charting {
/// <summary>
/// Represents a specific point in a chart series. It could be an original point or a heat chart point.
/// </summary>
public class PointInfo {
    /// <summary>
    /// Creates an instance of PointInfo class.
    /// </summary>
    /// <param name="point">Point data</param>
    /// <param name="series">Chart series where point is present</param>
    /// <param name="pointIndex">Point index in the series</param>
    /// <param name="seriesIndex">Series index in the chart</param>
    public PointInfo(ChartPoint point, ChartSeries series, int pointIndex, int seriesIndex) {
        // No index is checked against the series, so a caller must pass indexes that match where
        // the point actually sits.
        this.SeriesIndex = seriesIndex;
        this.PointIndex = pointIndex;
        this.Series = series;
        this.Point = point;
    }

    #region Properties

    /// <summary>
    /// Gets point index.
    /// </summary>
    public int PointIndex { get; private set; }

    /// <summary>
    /// Gets series index.
    /// </summary>
    public int SeriesIndex { get; private set; }

    /// <summary>
    /// Gets the original chart point.
    /// </summary>
    public ChartPoint Point { get; private set; }

    /// <summary>
    /// Gets the chart series of this point.
    /// </summary>
    public ChartSeries Series { get; private set; }

    #endregion
}
}
