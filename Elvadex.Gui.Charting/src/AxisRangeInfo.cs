namespace Elvadex.Gui.Charting {
using System;
using System.Collections.Generic;

/// <summary>
/// This class keeps all data necessary to display axis range.
/// </summary>
public class AxisRangeInfo {
    /// <summary>
    /// Creates an instance of AxisRangeInfo class.
    /// </summary>
    /// <param name="min">Axis min</param>
    /// <param name="max">Axis max</param>
    /// <param name="step">Axis step</param>
    /// <param name="divisionFactor">Axis division factor: number of division per unit</param>
    /// <param name="axisValues">Axis values (ticks)</param>
    /// <param name="maxTickTextWidth">Maximum tick text width</param>
    /// <param name="tickTextHeight">Tick text height</param>
    public AxisRangeInfo(decimal min, decimal max, decimal step, int divisionFactor, List<decimal> axisValues, float maxTickTextWidth, float tickTextHeight) {
        this.Min = min;
        this.Max = max;
        // The effective range starts equal to the declared range and can later be narrowed or
        // widened through the public setters, while Min and Max stay as constructed.
        this.MinEffective = min;
        this.MaxEffective = max;
        this.Step = step;
        this.DivisionFactor = divisionFactor;
        // The list is stored by reference, so changes made by the caller after construction show
        // up in AxisValues.
        this.AxisValues = axisValues;
        this.TickTextWidth = maxTickTextWidth;
        this.TickTextHeight = tickTextHeight;
    }

    #region Properties

    /// <summary>
    /// Gets axis min.
    /// </summary>
    public decimal Min { get; private set; }

    /// <summary>
    /// Gets axis max.
    /// </summary>
    public decimal Max { get; private set; }

    /// <summary>
    /// Gets axis step.
    /// </summary>
    public decimal Step { get; private set; }

    /// <summary>
    /// Gets axis values.
    /// </summary>
    public List<decimal> AxisValues { get; private set; }

    /// <summary>
    /// Gets axis division factor: number of division per unit.
    /// </summary>
    public int DivisionFactor { get; private set; }

    /// <summary>
    /// Gets or sets effective minimum: The smallest axis value in effective axis.
    /// </summary>
    public decimal MinEffective { get; set; }

    /// <summary>
    /// Gets or sets effective maximum: The largest axis value in effective axis.
    /// </summary>
    public decimal MaxEffective { get; set; }

    /// <summary>
    /// Gets effective axis range: the interval between the smallest and largest axis value.
    /// </summary>
    /// <returns>A tuple where Item1 is the smallest axis value (min) and Item2 is the largest axis value (max).</returns>
    public Tuple<double, double> GetEffectiveRange() {
        return new Tuple<double, double>(Convert.ToDouble(this.MinEffective), Convert.ToDouble(this.MaxEffective));
    }

    /// <summary>
    /// Axis effective range.
    /// </summary>
    public decimal RangeEffective => (this.MaxEffective - this.MinEffective);

    /// <summary>
    /// Gets or sets maximum tick width.
    /// </summary>
    public float TickTextWidth { get; set; }

    /// <summary>
    /// Gets or sets tick text height.
    /// </summary>
    public float TickTextHeight { get; set; }

    #endregion
}
}
