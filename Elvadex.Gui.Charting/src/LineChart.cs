/*
 * Draws one or more point series as a line chart on a Windows Forms control, with optional base-10
 * logarithmic X and Y axes, zoom and a context menu that toggles log scaling. On each paint,
 * DrawChart calls TransformData to copy the series into plot space and compute the axis ranges.
 * Plot space means log10 values on a log axis, plus extra points in step mode. DrawChart then
 * takes the Y range from the zoom window or from DetermineYRangeValues, lays out the margins and
 * builds a PlotTransform that maps plot-space values to pixels. It draws the title, axis labels,
 * tick labels, grid lines, the series paths through DrawLines and, last, the zoom selection
 * rectangle; DrawLines also rebuilds the tooltip table from the points it draws. Any exception
 * during painting is shown as a message in place of the chart.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing.Printing;
using System.Runtime.CompilerServices;

namespace Elvadex.Gui.Charting
{
  public class LineChart : ChartBase
  {
    /// <summary>
    /// Y limits kept across paints for YAxisRangeMaxHold; they start at opposite infinities so the
    /// first Math.Max or Math.Min in DetermineYRangeValues leaves the current data value unchanged.
    /// </summary>
    private double maxYValuePrevious = double.NegativeInfinity;
    private double minYValuePrevious = double.PositiveInfinity;
    protected bool xAxisLog = false;
    protected bool yAxisLog = false;
    /// <summary>
    /// Extra Y space in percent of the data Y span, split half above and half below in
    /// TransformData; for a span of 0..10 and a value of 20 the range becomes -1..11.
    /// </summary>
    protected int yRangePadding = 0;

    protected MenuItem _XAxisLogMenuItem;
    protected MenuItem _YAxisLogMenuItem;

    /// <summary>
    /// When enabled the Y axis range only grows, holding the maximum and minimum over time
    /// </summary>
    private bool yAxisRangeMaxHold = false;

    /// <summary>
    /// When set, TransformData inserts a point between each pair of points whose Y differs, so the
    /// line runs flat and then vertical.
    /// </summary>
    private bool stepChart = false;
    private bool antialiasing = false;

    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Both delegate types draw one tick mark and its formatted label and return a PointF; in the X
    /// variant its X and Y hold the left and right pixel edges of the label, used to detect overlap
    /// with neighbouring labels.
    /// </summary>
    private delegate PointF YPointMapper(int y, decimal value);
    private delegate PointF PointMapper(int x, int y, decimal value);

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void CreateContextMenuItems()
    {
      // CreateContextMenu adds the two log items built here, so they have to exist before that
      // method is called.
      base.CreateContextMenuItems();

      _XAxisLogMenuItem = new MenuItem("X-Axis Log");
      _XAxisLogMenuItem.Click += XAxisLogMenuItemClick;
      // Checkmarks start from the current properties; the Popup handler resyncs them each time the
      // menu opens.
      _XAxisLogMenuItem.Checked = XAxisLog;
      _YAxisLogMenuItem = new MenuItem("Y-Axis Log");
      _YAxisLogMenuItem.Click += YAxisLogMenuItemClick;
      _YAxisLogMenuItem.Checked = YAxisLog;
    }

    #region [Event Handlers MenuItems]

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void XAxisLogMenuItemClick(object sender, EventArgs e)
    {
      // Toggles the check, copies it to the property and repaints at once with Refresh, which
      // reruns TransformData under the new scale.
      if (_XAxisLogMenuItem.Checked == true)
        _XAxisLogMenuItem.Checked = false;
      else
        _XAxisLogMenuItem.Checked = true;

      XAxisLog = _XAxisLogMenuItem.Checked;
      this.Refresh();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void YAxisLogMenuItemClick(object sender, EventArgs e)
    {
      // Same toggle as for the X axis; with log Y on, data with a Y value at or below zero makes
      // TransformData throw, and OnPaint then shows the message instead of the chart.
      if (_YAxisLogMenuItem.Checked == true)
      {
        _YAxisLogMenuItem.Checked = false;
      }
      else
      {
        _YAxisLogMenuItem.Checked = true;
      }

      YAxisLog = _YAxisLogMenuItem.Checked;
      this.Refresh();
    }
    #endregion

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override ContextMenu CreateContextMenu()
    {
      // miResetZoom, miCopyToClipboard and miSaveChartAsImage come from the base class; items
      // labelled "-" render as separators.
      ContextMenu mnuLineChart = new ContextMenu();
      mnuLineChart.Popup += LineChartOptionsStripMenuItem_OnPopup;
      mnuLineChart.MenuItems.Add(miResetZoom);
      mnuLineChart.MenuItems.Add(new MenuItem("-"));
      mnuLineChart.MenuItems.Add(_XAxisLogMenuItem);
      mnuLineChart.MenuItems.Add(_YAxisLogMenuItem);
      mnuLineChart.MenuItems.Add(new MenuItem("-"));
      mnuLineChart.MenuItems.Add(miCopyToClipboard);
      mnuLineChart.MenuItems.Add(miSaveChartAsImage);
      return mnuLineChart;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LineChartOptionsStripMenuItem_OnPopup(object sender, EventArgs e)
    {
      // XAxisLog and YAxisLog can be set from code without touching the menu, so the checks are
      // copied from the properties just before the menu is shown.
      _XAxisLogMenuItem.Checked = XAxisLog;
      _YAxisLogMenuItem.Checked = YAxisLog;
    }

    #region [public properties]

    /// <summary>
    /// These setters only store the value; the caller has to invalidate or refresh the control to
    /// see the change.
    /// </summary>
    public bool XAxisLog
    {
      get { return xAxisLog; }
      set { xAxisLog = value; }
    }

    public bool YAxisLog
    {
      get { return yAxisLog; }
      set { yAxisLog = value; }
    }

    public int YRangePadding
    {
      get { return yRangePadding; }
      set { yRangePadding = value; }
    }

    public bool YAxisRangeMaxHold
    {
      get { return yAxisRangeMaxHold; }
      set { yAxisRangeMaxHold = value; }
    }

    public bool StepChart
    {
      get { return stepChart; }
      set { stepChart = value; }
    }

    public bool Antialiasing
    {
      get { return antialiasing; }
      set { antialiasing = value; }
    }
    
    #endregion

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPaint(PaintEventArgs pe)
    {
      try
      {
        // Exceptions such as those TransformData throws for non-positive values on a log axis are
        // caught, so a bad data set shows a message instead of breaking painting; the stack trace
        // goes to the console.
        this.DrawChart(pe.Graphics);
      }
      catch (Exception ex)
      {
        System.Console.WriteLine(ex.StackTrace);
        DrawMessage(pe.Graphics, ex.Message);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DrawTest()
    {
      // Adds a red flat series at Y = 20 for X from 1 to 49, queues a repaint and also draws at
      // once onto a Graphics obtained from the control.
      ChartSeries testSeries;

      //add max values
      testSeries = new ChartSeries("Limit series");
      testSeries.Color = System.Drawing.Color.Red;
      testSeries.LineWidth = 2.0f;
      testSeries.DrawPointShapes = false;

      for (int xx = 1; xx < 50; xx++)
      {
        testSeries.Add(new ChartPoint(xx, 20));
      }

      this.Data.Add(testSeries);
      this.Invalidate();

      this.DrawChart(this.CreateGraphics());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DetermineYRangeValues(ChartData data)
    {
      // Each paint widens the incoming Y range by the limits kept from earlier paints and stores
      // the result back, so the range only grows: if one paint sees a max of 10 and the next a max
      // of 7, the axis keeps 10.
      if (YAxisRangeMaxHold == true)
      {
        if (data.SeriesListOriginal.Count > 0 && data.SeriesListOriginal[0].Count > 0)
        {
          // A user axis limit (not NaN) already replaced the data limit in TransformData, so
          // holding applies only to the sides left automatic.
          if (double.IsNaN(yAxisMax))
          {
            data.MaxYValue = Math.Max(data.MaxYValue, maxYValuePrevious);
            maxYValuePrevious = data.MaxYValue;
          }
          if (double.IsNaN(yAxisMin))
          {
            data.MinYValue = Math.Min(data.MinYValue, minYValuePrevious);
            minYValuePrevious = data.MinYValue;
          }
        }
        else
        {
          // With no series or an empty first series, the held limits return to their starting
          // infinities and the next data set starts a fresh range.
          maxYValuePrevious = double.NegativeInfinity;
          minYValuePrevious = double.PositiveInfinity;
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void DrawChart(Graphics g)
    {
      // Process values
      ChartData data = TransformData(Data, this.ZoomController.Zoomed);
      // When zoomed, TransformData returned ranges taken straight from the plot-space points, and
      // the zoom window then replaces all four limits; the Y hold is skipped so a zoom does not
      // feed the held range.
      if (this.ZoomController.Zoomed)
      {
        data.MaxXValue = this.ZoomController.XMaxZoomValue;
        data.MinXValue = this.ZoomController.XMinZoomValue;
        data.MaxYValue = this.ZoomController.YMaxZoomValue;
        data.MinYValue = this.ZoomController.YMinZoomValue;
      }
      else
      {
        DetermineYRangeValues(data);
      }

      // Only the X axis can use tight scaling, and not while zoomed; AxisValues is drawn below
      // with index 0 at the right or top edge and the last index at the left or bottom edge.
      AxisRangeInfo axisDataX = CalculateAxisData1(data.MinXValue, data.MaxXValue, maxAxisDivisionFactor, xAxisLog, xAxisTightScaling && !this.ZoomController.Zoomed, g);
      AxisRangeInfo axisDataY = CalculateAxisData1(data.MinYValue, data.MaxYValue, maxAxisDivisionFactor, yAxisLog, false, g);

      // Margin sizes depend on the measured Y tick label size, so the axis data must be computed
      // before the layout.
      VerticalAxisAligmentData verticalMarginData = CalculateVerticalAligment(axisDataY.TickTextWidth, g);
      HorizontalAxisAligmentData horizontalMarginData = CalculateHorizontalAligment(axisDataY.TickTextHeight, g);
      ChartTitleAligmentData titleAligment = CalculateChartTitleAligment(g);

      // The plot starts after the left margin and below the title; its width and height are what
      // is left of the control, with no lower bound.
      int plotWidth = GetPlotWidth(verticalMarginData.GetTotalSpaceNeeded() + verticalMarginData.AxisLabelWidth);
      int plotHeight = GetPlotHeight(titleAligment.GetTotalSpaceNeeded(), horizontalMarginData.GetTotalSpaceNeeded());
      Point plotBeginning = new Point(verticalMarginData.GetTotalSpaceNeeded(), titleAligment.GetTotalSpaceNeeded());

      // The zoom controller receives the final plot geometry and axis data before drawing and
      // returns the series that are actually drawn.
      List<ChartSeries> seriesToDraw = this.ZoomController.ProcessChartData(plotBeginning, new Size(plotWidth, plotHeight), axisDataX, axisDataY, data.SeriesListTransformed);

      chartSize = new Size(Width, Height);  // Remember client size for mouse events handlers
      chartBegining = new Point(0, 0);

      PlotTransform transform = new PlotTransform(plotBeginning, new Size(plotWidth, plotHeight), axisDataX, axisDataY);

      // Below minChartSize nothing is drawn, but the zoom controller and the stored chart size
      // have already been updated above.
      if (Width < minChartSize)
      {
        return;
      }

      g.SmoothingMode = Antialiasing ? SmoothingMode.AntiAlias : SmoothingMode.HighSpeed;
      g.CompositingQuality = CompositingQuality.GammaCorrected;

      // Tooltip data is rebuilt on every paint; DrawLines fills it through AddTooltipForPoint for
      // each non-complementary point.
      this.pointTooltipData = new Dictionary<int, Dictionary<int, PointInfo>>();

      // set design elements
      Pen pen = new Pen(gridColor);
      SolidBrush brush = new SolidBrush(gridLabelsColor);

      // Draw chart title
      DrawDrawChartTitle(Title, brush, plotBeginning, plotWidth, titleAligment, g);

      // Draw axis labels
      DrawVerticalAxisLabel(GetYLabelWithUnit(), brush, plotBeginning, plotHeight, verticalMarginData, g);
      DrawHorizontalAxisLabel(GetXLabelWithUnit(), brush, plotBeginning, plotWidth, plotHeight, horizontalMarginData, g);

      pen.Width = 1.0f;
      pen.Color = gridColor;

      Font labelFont = new Font(fontName, (float)verticalMarginData.TickLabelFontSize);
      StringFormat tickLabelDrawFormat = new StringFormat();
      string xTickNumberFormat = numberFormat;
      // Y labels use a format chosen from the Y tick values, while X labels use the shared
      // numberFormat; both go through string.Format, so they must be composite formats with a {0}
      // item.
      string yTickNumberFormat = DetermineNumberFormat(axisDataY.AxisValues);

      // Both lambdas capture and change the shared pen, so each grid line drawn after them sets
      // its dash style again.
      PointMapper drawXTickLabel = (x, y, value) =>
      {
        pen.DashStyle = DashStyle.Solid;
        g.DrawLine(pen, x, y, x, y + this.tickMarkSize);
        string labelText = string.Format(xTickNumberFormat, value);
        SizeF labelSize = g.MeasureString(labelText, labelFont);
        // The label is centred horizontally on the tick and placed below the plot at the offset
        // given by the horizontal margin data.
        g.DrawString(labelText, labelFont, brush, (float)(x - labelSize.Width / 2d), y + horizontalMarginData.GetTickLabelPosition(), tickLabelDrawFormat);
        // The label's left edge goes in X and its right edge in Y; for a 40-pixel-wide label at x
        // = 300 that is (280, 320).
        return new PointF((float)(x - labelSize.Width / 2d), (float)(x + labelSize.Width / 2d));
      };

      YPointMapper drawYTickLabel = (y, value) =>
      {
        pen.DashStyle = DashStyle.Solid;
        g.DrawLine(pen, plotBeginning.X - this.tickMarkSize, y, plotBeginning.X, y);
        string labelText = string.Format(yTickNumberFormat, value);
        SizeF labelSize = g.MeasureString(labelText, labelFont);
        // The label is placed left of the plot at an offset computed from its measured width and
        // centred vertically on the tick row.
        g.DrawString(labelText, labelFont, brush, plotBeginning.X - verticalMarginData.GetTickLabelPosition((int)labelSize.Width), (float)(y - labelSize.Height / 2d), tickLabelDrawFormat);
        return new PointF((float)(y - labelSize.Width / 2d), (float)(y + labelSize.Width / 2d));
      };

      // Bottom edge of the plot, where X ticks hang down and their labels start.
      int tickLabelY = plotBeginning.Y + plotHeight;

      //draw horizontal axis ticks
      if (axisDataX.AxisValues.Count > 1)
      {
        // The end labels are drawn first at the plot edges, with the largest value at the right
        // and the smallest at the left; their bounds let the inner loop drop neighbouring labels
        // that would overlap.
        PointF rightLabelBounds = drawXTickLabel(plotBeginning.X + plotWidth, tickLabelY, axisDataX.AxisValues[0]);
        PointF leftLabelBounds = drawXTickLabel(plotBeginning.X, tickLabelY, axisDataX.AxisValues[axisDataX.AxisValues.Count - 1]);

        // In log mode AxisValues hold data values rather than their logarithms; this first call
        // spans the whole axis and draws the 2x..9x lines of the decade just below the largest
        // value.
        if (xAxisLog == true)
        {
          pen.DashStyle = gridStyle;
          pen.Width = 1.0f;
          DrawVerticalLogarithmicGridLines((double)axisDataX.AxisValues[axisDataX.AxisValues.Count - 1], (double)axisDataX.AxisValues[0], transform, plotBeginning, plotHeight, pen, g);
        }

        // Inner ticks run from index 1 to Count-2; in log mode each one also draws the minor lines
        // between it and the next smaller value.
        for (int xx = 1; xx < axisDataX.AxisValues.Count - 1; xx++)
        {
          int tickPosition;
          if (xAxisLog == true)
          {
            double currentValue = (double)axisDataX.AxisValues[xx];
            double nextValue = (double)axisDataX.AxisValues[xx + 1];
            DrawVerticalLogarithmicGridLines(nextValue, currentValue, transform, plotBeginning, plotHeight, pen, g);
            // In log mode the tick sits at the next power of ten at or above the value: 300 gives
            // 10^ceil(2.48) = 1000, mapped at log10(1000) = 3.
            double decadeValue = Math.Pow(10, Math.Ceiling(Math.Log10(currentValue)));
            tickPosition = (int)transform.MapX(Math.Log10(decadeValue));
          }
          else
          {
            tickPosition = (int)transform.MapX((double)axisDataX.AxisValues[xx]);
          }

          pen.DashStyle = gridStyle;
          pen.Width = 1.0f;
          g.DrawLine(pen, tickPosition, plotBeginning.Y, tickPosition, plotBeginning.Y + plotHeight);

          bool drawLabel = true;
          // The inner tick closest to the left end loses its label when that label would start at
          // or before the right edge of the leftmost label.
          if (xx == axisDataX.AxisValues.Count - 2)
          {
            string valueString = string.Format(xTickNumberFormat, axisDataX.AxisValues[xx]);
            SizeF stringSize = g.MeasureString(valueString, labelFont);
            if (leftLabelBounds.Y >= tickPosition - stringSize.Width / 2d)
            {
              drawLabel = false;
            }
          }
          // Likewise, the tick next to the right end loses its label when that label would reach
          // the left edge of the rightmost label.
          if (xx == 1)
          {
            string valueString = string.Format(xTickNumberFormat, axisDataX.AxisValues[xx]);
            SizeF stringSize = g.MeasureString(valueString, labelFont);
            if (rightLabelBounds.X <= tickPosition + stringSize.Width / 2d)
            {
              drawLabel = false;
            }
          }
          if (drawLabel)
          {
            drawXTickLabel(tickPosition, tickLabelY, axisDataX.AxisValues[xx]);
          }
        }
      }

      //draw vertical axis ticks
      if (axisDataY.AxisValues.Count > 1)
      {
        // The largest Y value goes at the top and the smallest at the bottom; Y labels are not
        // tested for overlap.
        drawYTickLabel(plotBeginning.Y, axisDataY.AxisValues[0]);
        drawYTickLabel(plotBeginning.Y + plotHeight, axisDataY.AxisValues[axisDataY.AxisValues.Count - 1]);

        if (yAxisLog == true)
        {
          pen.DashStyle = gridStyle;
          pen.Width = 1.0f;
          DrawHorizontalLogarithmicGridLines((double)axisDataY.AxisValues[axisDataY.AxisValues.Count - 1], (double)axisDataY.AxisValues[0], transform, plotBeginning, plotWidth, pen, g);
        }

        // Inner Y ticks mirror the X loop, with horizontal grid lines and the same decade
        // placement in log mode.
        for (int yy = 1; yy < axisDataY.AxisValues.Count - 1; yy++)
        {
          int tickPosition;
          if (yAxisLog == true)
          {
            double currentValue = (double)axisDataY.AxisValues[yy];
            double nextValue = (double)axisDataY.AxisValues[yy + 1];
            DrawHorizontalLogarithmicGridLines(nextValue, currentValue, transform, plotBeginning, plotWidth, pen, g);
            double decadeValue = Math.Pow(10, Math.Ceiling(Math.Log10(currentValue)));
            tickPosition = (int)transform.MapY(Math.Log10(decadeValue));
          }
          else
          {
            tickPosition = (int)transform.MapY((double)axisDataY.AxisValues[yy]);
          }

          pen.DashStyle = gridStyle;
          pen.Width = 1.0f;
          g.DrawLine(pen, plotBeginning.X, tickPosition, plotBeginning.X + plotWidth, tickPosition);
          drawYTickLabel(tickPosition, axisDataY.AxisValues[yy]);
        }
      }

      pen.Width = 1.5f;
      pen.Color = gridColor;

      // Draw enclosing rectangle for plot
      g.DrawRectangle(pen, plotBeginning.X, plotBeginning.Y, plotWidth, plotHeight);

      // Series are drawn after the grid and frame so the lines cover them, and before the zoom
      // rectangle so the selection stays visible.
      this.DrawLines(g, transform, seriesToDraw);

      // Draw ROI rectangle
      if (this.ZoomController.RoiSelectionInProgress)
      {
        // Blue at alpha 48 of 255 shades the selection while leaving the plot readable beneath.
        SolidBrush roiBrush = new SolidBrush(Color.FromArgb(48, 0, 0, 255));
        g.FillRectangle(roiBrush, this.ZoomController.ZoomRectangle);
        roiBrush.Dispose();

        pen.Width = 1.0f;
        pen.Color = Color.Blue;
        pen.DashStyle = DashStyle.Dot;
        g.DrawRectangle(pen, this.ZoomController.ZoomRectangle);
      }

      // Clean up
      labelFont.Dispose();
      brush.Dispose();
      pen.Dispose();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DrawVerticalLogarithmicGridLines(double lowerValue, double upperValue, PlotTransform transform, Point plotBeginning, int plotHeight, Pen pen, Graphics g)
    {
      // Minor lines go at 2..9 times the power of ten one decade below the ceiling decade of
      // upper, kept only strictly between lower and upper. For lower 150 and upper 1000 the step
      // is 100, giving lines at 200..900; for upper 500 the loop stops at 500, leaving 200, 300
      // and 400. Positions are mapped through log10 because the transform works in log space.
      double decadeStep = Math.Pow(10, Math.Ceiling(Math.Log10(upperValue)) - 1);
      for (int multiplier = 2; multiplier < 10; multiplier++)
      {
        double value = decadeStep * multiplier;
        if (value >= upperValue)
        {
          return;
        }
        if (value > lowerValue)
        {
          float position = transform.MapX(Math.Log10(value));
          g.DrawLine(pen, position, plotBeginning.Y, position, plotBeginning.Y + plotHeight);
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DrawHorizontalLogarithmicGridLines(double lowerValue, double upperValue, PlotTransform transform, Point plotBeginning, int plotWidth, Pen pen, Graphics g)
    {
      // Same decade rule as the vertical version, drawn as horizontal lines across the plot width.
      double decadeStep = Math.Pow(10, Math.Ceiling(Math.Log10(upperValue)) - 1);
      for (int multiplier = 2; multiplier < 10; multiplier++)
      {
        double value = decadeStep * multiplier;
        if (value >= upperValue)
        {
          return;
        }
        if (value > lowerValue)
        {
          float position = transform.MapY(Math.Log10(value));
          g.DrawLine(pen, plotBeginning.X, position, plotBeginning.X + plotWidth, position);
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DrawLines(Graphics g, PlotTransform transform, List<ChartSeries> series)
    {
      // One pen and one brush are reused for all series, with colour and width set per series.
      Pen pen = new Pen(Color.White);
      SolidBrush brush = new SolidBrush(Color.White);
      Colors colors = new Colors();
      Point markerPoint = new Point();

      int sn = 0;
      foreach (ChartSeries serie in series)
      {
        // A series without a colour gets the next palette colour, assigned on the series object
        // being drawn.
        if (serie.Color == Color.Empty)
          serie.Color = colors.GetNextColor();

        pen.Color = serie.Color;
        pen.Width = serie.LineWidth;
        brush.Color = serie.Color;

        // Points are sorted in place by X so the connecting path runs left to right.
        serie.SortByX();

        // All segments of a series go into one path and are drawn with one DrawPath call.
        System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();

        ChartPoint previousPoint = null;

        int pn = 0;
        foreach (ChartSeriesItem item in serie)
        {
          // Items of a series with Fill set are skipped, so such a series adds no path segments,
          // shapes or tooltips here.
          if ((item != null) && (!serie.Fill))
          {
            if (item is ChartPoint)
            {
              ChartPoint point = (ChartPoint)item;
              Point position = transform.MapToPoint(point.XValue, point.YValue);

              // Each point is joined to the previous ChartPoint of the same series; complementary
              // points take part in the line but get no shape or tooltip.
              if (serie.DrawPointLines && !(previousPoint == null))
              {
                Point previousPosition = transform.MapToPoint(previousPoint.XValue, previousPoint.YValue);
                gp.AddLine(previousPosition, position);
              }

              if (!point.Complementary)
              {
                // draw element
                if (IsMarkerPoint(point))
                {
                  // Only the position of the last marker point met across all series is kept, and
                  // it is drawn after every series.
                  markerPoint = position;
                }
                else if (serie.DrawPointShapes)
                {
                  // A 3 by 3 pixel square centred on the point.
                  g.FillRectangle(brush, position.X - 1, position.Y - 1, 3, 3);
                }

                // The tooltip copy converts log10 values back with 10^v, so a plot value of 2
                // shows as 100; the drawn point stays in plot space.
                ChartPoint dataValue = new ChartPoint(point);
                if (xAxisLog == true)
                  dataValue.XValue = Math.Pow(10, dataValue.XValue);

                if (yAxisLog == true)
                  dataValue.YValue = Math.Pow(10, dataValue.YValue);

                // Index is the point's position in its source series, set by TransformData; sn is
                // the series position in the drawn list.
                AddTooltipForPoint(position, dataValue, serie, dataValue.Index, sn);
              }
              previousPoint = point;
            }
            pn++;
          }
        }
        g.DrawPath(pen, gp);
        sn++;
      }

      // always draw marker point on top
      if (markerPoint != new Point())
      {
        // A marker is drawn only if its position differs from the default Point, so a marker
        // mapped exactly to pixel (0,0) is not drawn.
        DrawMarkerShape(g, markerPoint.X, markerPoint.Y);
      }

      // Clean up
      pen.Dispose();
      brush.Dispose();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected int GetPlotWidth(int horizontalMargin)
    {
      // The result is not clamped; it is zero or negative when the margins reach the control
      // width.
      return (Width - horizontalMargin);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected int GetPlotHeight(int spaceForTitle, int spaceForAxisLabels)
    {
      // The height left after the title and axis label space; it is not clamped either.
      return (Height - spaceForTitle - spaceForAxisLabels);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected ChartData TransformData(List<ChartSeries> data, bool rawRange)
    {
      // Returns copies of each series in plot space plus the axis ranges. With rawRange, which is
      // used when zoomed, the ranges come from those plot-space points. Otherwise they come from
      // the original values, are padded and overridden by user limits, and only then are converted
      // to log10.
      List<ChartSeries> originalSeries = data;
      List<ChartSeries> tranformedSeries = new List<ChartSeries>();
      PointRanges.PointRangeTracker ranges = new PointRanges.PointRangeTracker();

      if (data != null)
      {
        if (data.Count > 0)
        {
          foreach (ChartSeries chartSeries in originalSeries)
          {
            ChartSeries tranformedChartSeries = new ChartSeries(chartSeries);
            tranformedSeries.Add(tranformedChartSeries);
            int i = 0;
            foreach (ChartSeriesItem item in chartSeries)
            {
              if (item is ChartPoint)
              {
                ChartPoint point = (ChartPoint)item;
                // Index is written on the source point itself and counts every item of the series,
                // including items that are not ChartPoints, so it matches the item's position in
                // the original list.
                point.Index = i;
                ChartPoint tempPoint = new ChartPoint(point);
                // Each log axis throws on a value at or below zero because log10 is undefined
                // there; OnPaint catches the exception and shows its message.
                if (xAxisLog == true)
                {
                  if (tempPoint.XValue <= 0)
                  {
                    throw new Exception("Data contains X values less or equal zero. Unable to dislay logaritmic scale.");
                  }
                  tempPoint.XValue = Math.Log10(tempPoint.XValue);
                }

                if (yAxisLog == true)
                {
                  if (tempPoint.YValue <= 0)
                  {
                    throw new Exception("Data contains Y values less or equal zero. Unable to dislay logaritmic scale.");
                  }
                  tempPoint.YValue = Math.Log10(tempPoint.YValue);
                }

                if(rawRange == true)
                {
                  tranformedChartSeries.Add(tempPoint);
                  ranges.ObserveItem(tempPoint);
                }
                else
                {
                  tranformedChartSeries.Add(tempPoint);
                  ranges.ObserveItem(item);
                }
                
                // In step mode, when Y changes, a copy at the new X with the old Y is added, so
                // (1, 5), (2, 8) becomes (1, 5), (2, 5), (2, 8).
                if (StepChart == true && tranformedChartSeries.Count > 1)
                {
                  ChartPoint previousPoint = (ChartPoint)tranformedChartSeries[tranformedChartSeries.Count - 2];
                  if (previousPoint.YValue != tempPoint.YValue)
                  {
                    ChartPoint interpolationPoint = new ChartPoint(tempPoint);
                    interpolationPoint.YValue = previousPoint.YValue;

                    // The copy goes just before the current point, so on the next item the entry
                    // before the last one still refers to the last real point and not to the
                    // inserted copy, and i keeps counting source positions only.
                    tranformedChartSeries.Insert(tranformedChartSeries.Count - 1, interpolationPoint);
                  }
                }
              }
              i++;
            }
          }
        }
      }

      //shortcut for raw data based ranges
      if (rawRange == true)
      {
        // Zoomed painting replaces these ranges with the zoom window, and no padding, user limits
        // or zero inclusion are applied on this path.
        return new ChartData()
        {
          MaxXValue = ranges.GetMaxX(),
          MinXValue = ranges.GetMinX(),
          MaxYValue = ranges.GetMaxY(),
          MinYValue = ranges.GetMinY(),
          SeriesListOriginal = originalSeries,
          SeriesListTransformed = tranformedSeries
        };
      }

      // An infinite limit, as when no points were observed, is replaced by a default; the fallback
      // range 1..100 is positive, so it also works on a log axis.
      ranges.SetMaxX(double.IsNegativeInfinity(ranges.GetMaxX()) ? 100 : ranges.GetMaxX());
      ranges.SetMaxY(double.IsNegativeInfinity(ranges.GetMaxY()) ? 100 : ranges.GetMaxY());
      ranges.SetMinX(double.IsPositiveInfinity(ranges.GetMinX()) ? 1 : ranges.GetMinX());
      ranges.SetMinY(double.IsPositiveInfinity(ranges.GetMinY()) ? 1 : ranges.GetMinY());

      // Padding adds half the percentage of the Y span on each side: for 0..10 at 20 percent, 1 is
      // added above and 1 taken below. On a log axis the minimum is lowered only if it stays above
      // zero, so 1..10 at 20 percent gives 0.1, while 0.5..10 keeps 0.5.
      double verticalMarginAdjustment = 0.5 * (ranges.GetMaxY() - ranges.GetMinY()) * yRangePadding / 100;
      ranges.SetMaxY(ranges.GetMaxY() + verticalMarginAdjustment);
      if (yAxisLog == true)
      {
        if (ranges.GetMinY() - verticalMarginAdjustment > 0.0)
          ranges.SetMinY(ranges.GetMinY() - verticalMarginAdjustment);
      }
      else
      {
        ranges.SetMinY(ranges.GetMinY() - verticalMarginAdjustment);
      }

      // set user values
      if (Double.IsNaN(xAxisMin) != true) ranges.SetMinX(xAxisMin);
      // User limits (non-NaN) win over the data and the padding; they are in data units and are
      // converted to log10 below with the rest.
      if (Double.IsNaN(xAxisMax) != true) ranges.SetMaxX(xAxisMax);
      if (Double.IsNaN(yAxisMin) != true) ranges.SetMinY(yAxisMin);
      if (Double.IsNaN(yAxisMax) != true) ranges.SetMaxY(yAxisMax);

      // Limits at or below zero, whether from data or from user settings, cannot be shown on a log
      // axis and throw; otherwise both are replaced by their log10, so 1..1000 becomes 0..3.
      if (xAxisLog == true)
      {
        if (ranges.GetMinX() <= 0)
        {
          throw new Exception(string.Format("MinXValue is test to {0}. Unable to dislay logaritmic scale.", ranges.GetMinX()));
        }
        if (ranges.GetMaxX() <= 0)
        {
          throw new Exception(string.Format("MaxXValue is test to {0}. Unable to dislay logaritmic scale.", ranges.GetMaxX()));
        }
        ranges.SetMinX(Math.Log10(ranges.GetMinX()));
        ranges.SetMaxX(Math.Log10(ranges.GetMaxX()));
      }
      else if(autoincludeZero == true)
      {
        // Zero is passed to the range tracker only on a linear axis, after the user limits, since
        // log10(0) is undefined.
        ranges.ObserveX(0);
      }

      if (yAxisLog == true)
      {
        if (ranges.GetMinY() <= 0)
        {
          throw new Exception(string.Format("MinYValue is test to {0}. Unable to dislay logaritmic scale.", ranges.GetMinY()));
        }
        if (ranges.GetMaxY() <= 0)
        {
          throw new Exception(string.Format("MaxYValue is test to {0}. Unable to dislay logaritmic scale.", ranges.GetMaxY()));
        }
        ranges.SetMinY(Math.Log10(ranges.GetMinY()));
        ranges.SetMaxY(Math.Log10(ranges.GetMaxY()));
      }
      else if (autoincludeZero == true)
      {
        ranges.ObserveY(0);
      }

      return new ChartData()
      {
        MaxXValue = ranges.GetMaxX(),
        MinXValue = ranges.GetMinX(),
        MaxYValue = ranges.GetMaxY(),
        MinYValue = ranges.GetMinY(),
        SeriesListOriginal = originalSeries,
        SeriesListTransformed = tranformedSeries
      };
    }

    #region [Dispose]

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void Dispose(bool disposing)
    {
      // The components container is disposed only on an explicit dispose, not from a finalizer.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion

    #region [Component Designer Generated]

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // LineChart
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.Margin = new System.Windows.Forms.Padding(0);
      this.Name = "LineChart";
      this.Size = new System.Drawing.Size(628, 349);
      this.ResumeLayout(false);

    }

    #endregion

    /// <summary>
    /// Limits are in plot space, meaning log10 values on a log axis; SeriesListOriginal is the
    /// input list as given, and SeriesListTransformed holds the copies used for drawing.
    /// </summary>
    protected class ChartData
    {
      public double MinXValue { get; set; }
      public double MaxXValue { get; set; }
      public double MinYValue { get; set; }
      public double MaxYValue { get; set; }
      public List<ChartSeries> SeriesListOriginal { get; set; }
      public List<ChartSeries> SeriesListTransformed { get; set; }
    }

    #region [transform class]

    /// <summary>
    /// Linear map from plot-space values to pixels for the current layout, built once per paint
    /// after the axis ranges are fixed.
    /// </summary>
    private class PlotTransform
    {
      private readonly Point plotBeginning;
      private readonly Size plotSize;
      private readonly AxisRangeInfo axisDataX;
      private readonly double xRange;
      private readonly AxisRangeInfo axisDataY;
      private readonly double yRange;

      [MethodImpl(MethodImplOptions.NoInlining)]
      public PlotTransform(Point plotBeginning, Size plotSize, AxisRangeInfo axisDataX, AxisRangeInfo axisDataY)
      {
        this.plotBeginning = plotBeginning;
        this.plotSize = plotSize;
        this.axisDataX = axisDataX;
        // RangeEffective and MinEffective come from the axis data, so the mapping follows the tick
        // range rather than the raw data range.
        xRange = (double)axisDataX.RangeEffective;
        this.axisDataY = axisDataY;
        yRange = (double)axisDataY.RangeEffective;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public PointF MapDataPoint(DataPoint point)
      {
        // Takes the first of the DataPoint's Y values.
        return MapToPointF(point.XValue, ((double[])point.YValues)[0]);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public PointF MapToPointF(double xValue, double yValue)
      {
        return new PointF(this.MapX(xValue), MapY(yValue));
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public Point MapToPoint(double xValue, double yValue)
      {
        // Pixel coordinates are truncated toward zero, not rounded.
        return new Point((int)this.MapX(xValue), (int)MapY(yValue));
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public float MapX(double xValue)
      {
        // With the plot left edge at 50, width 200, MinEffective 0 and range 10, the value 2.5
        // maps to 50 + 2.5 * 200 / 10 = 100.
        return (float)(plotBeginning.X + (xValue - (double)axisDataX.MinEffective) * plotSize.Width / xRange);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public float MapY(double yValue)
      {
        // Screen Y grows downward, so the minimum maps to the bottom: with top 20, height 100,
        // MinEffective 0 and range 10, value 0 gives 120 and value 10 gives 20.
        return (float)(plotBeginning.Y + plotSize.Height - (yValue - (double)axisDataY.MinEffective) * plotSize.Height / yRange);
      }
    }
    #endregion [transform class]
  }
}
