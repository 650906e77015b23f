namespace Elvadex.Gui.Charting {
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

/// <summary>
/// Compares chart series items by their X value.
/// </summary>
public class ChartSeriesItemXComparer : Comparer<ChartSeriesItem> {
    /// <summary>
    /// Compares two instances of ChartSeriesItem class based on X property.
    /// </summary>
    /// <param name="item1">First instance of ChartSeriesItem</param>
    /// <param name="item2">Second instance of ChartSeriesItem</param>
    /// <returns>The comparison result. It returns 1 if item1 > item2, 0 if item1 = item2, otherwise returns -1.</returns>
    public override int Compare(ChartSeriesItem item1, ChartSeriesItem item2) {
        // A null item sorts before any non-null item, so sorting a list with nulls puts them first
        // instead of throwing.
        if ((item1 == null) && (item2 == null))
            return 0;
        if (item1 == null)
            return -1;
        if (item2 == null)
            return 1;
        Double x1 = item1.XValue;
        Double x2 = item2.XValue;
        // Double.CompareTo orders NaN before every other value, including negative infinity, so
        // items with NaN X values sort first.
        return x1.CompareTo(x2);
    }
}
}
