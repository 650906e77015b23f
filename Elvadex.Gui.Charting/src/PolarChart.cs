/*
 * Paints a polar chart on a WinForms control, redrawing everything from the series data on each
 * paint. DrawChart works out the value range and axis divisions, sizes a square plot area so each
 * grid ring is a whole number of pixels apart, and builds a PolarTransform for that area. It then
 * draws filled series first, then the circular grid, angle labels and spokes, then line, arc,
 * point and label series, and the radial tick values last, so later layers sit on top. The
 * transform maps an angle in degrees and a value to pixels: angle 0 points right, angles grow
 * counterclockwise, the axis Min sits at the center and the axis Max at the outer circle. Tooltip
 * positions are rebuilt on every paint, and any exception while drawing is written to the console
 * and shown as a message in the control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Elvadex.Gui.Charting
{
    public class PolarChart : ChartBase
    {
        /// <summary>
        /// Step in degrees between angle labels and spokes; 30 gives 12 of them (0, 30, ..., 330).
        /// </summary>
        private int anglestep_ = 30;
        /// <summary>
        /// Backing field for Draw180LabelOnly; when set, labels past 180 degrees read as negatives
        /// (210 shows as -150).
        /// </summary>
        private bool annulusmode_ = false;
        /// <summary>
        /// Backing field for CustomRangeAxisRange; null means DrawChart uses the range computed
        /// from the data.
        /// </summary>
        private Tuple<double, double> crar_;
        private bool drawsplines_ = false;
        private bool antialiasing_;
        private IContainer components;

        public bool Draw180LabelOnly
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return annulusmode_;
            }
            
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                annulusmode_ = value;
            }
        }

        public int AngleStep
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return anglestep_;
            }
            
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The check makes the labels and spokes divide the full circle evenly. A value of
                // 0 fails inside the modulo and raises DivideByZeroException instead of the
                // ArgumentException below.
                if (360 % value != 0)
                {
                    throw new ArgumentException("Invalid step value " + value.ToString() +
                                                ". Condition is 360 % step = 0.");
                }

                anglestep_ = value;
            }
        }

        /// <summary>
        /// When not null, this (min, max) pair replaces the range computed from Data. Item1 must be
        /// below Item2 or DrawChart throws.
        /// </summary>
        public Tuple<double, double> CustomRangeAxisRange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return crar_;
            }
            
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                crar_ = value;
            }
        }

        public bool Antialiasing
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return antialiasing_;
            }
            
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                antialiasing_ = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ContextMenu CreateContextMenu()
        {
            // Only the copy and save-as-image items of the base class are offered on this chart.
            ContextMenu contextMenu = new ContextMenu();
            contextMenu.MenuItems.Add(miCopyToClipboard);
            contextMenu.MenuItems.Add(miSaveChartAsImage);
            return contextMenu;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetChartCenterValue(Tuple<double, double> valuesRange)
        {
            // Gets the effective minimum of the axis for the given range, with no Graphics passed
            // for measuring. That minimum is the value drawn at the center of the circle.
            return Convert.ToDouble(CalculateAxisData(valuesRange.Item1, valuesRange.Item2, maxAxisDivisionFactor, false,
                false, null).MinEffective);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPaint(PaintEventArgs pe)
        {
            // An exception from DrawChart, such as an illegal display range, does not escape the
            // paint handler. Its message is drawn in place of the chart.
            try
            {
                DrawChart(pe.Graphics);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                DrawMessage(pe.Graphics, ex.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void DrawChart(Graphics g)
        {
            Tuple<double, double> range = CalculateValuesRange(Data);
            // A custom range set by the caller wins over the range computed from the data.
            range = CustomRangeAxisRange ?? range;
            if (range.Item1 >= range.Item2)
            {
                throw new ArgumentException("Illegal display range <" + range.Item1 + "; " + range.Item2 +
                                            ">");
            }

            // Custom tick values, when present, replace the automatically computed divisions.
            AxisRangeInfo axisInfo = ((customRangeAxisTicks != null)
                ? CreateCustomAxisData(customRangeAxisTicks, g)
                : CalculateAxisData(range.Item1, range.Item2, maxAxisDivisionFactor, false, false, g));
            VerticalAxisAligmentData verticalAligment = CalculateVerticalAligment(axisInfo.TickTextWidth, g);
            HorizontalAxisAligmentData horizontalAligment = CalculateHorizontalAligment(axisInfo.TickTextHeight, g);
            ChartTitleAligmentData titleAligment = CalculateChartTitleAligment(g);
            // Vertical space above the circle: the title plus the tallest tick label, so the label
            // at 90 degrees does not overlap the title.
            int spaceForTitle = titleAligment.GetTotalSpaceNeeded() + horizontalAligment.TickLabelMaxHeight;
            // The diameter comes back rounded down to a multiple of 2 * DivisionFactor, so each
            // ring step below is a whole number of pixels.
            int chartWidth = GetChartWidth(axisInfo.DivisionFactor, spaceForTitle,
                horizontalAligment.GetTotalSpaceNeeded());
            Point begining = GetBegining(chartWidth);
            Point center = GetCenter(begining, chartWidth);
            // chartSize and chartBegining are set before the minimum size check, so they are
            // updated even when nothing is drawn.
            chartSize = new Size(chartWidth + 2 * verticalAligment.GetAxisLabelPosition(),
                chartWidth + spaceForTitle + horizontalAligment.GetTotalSpaceNeeded());
            chartBegining = new Point(Math.Max(0, begining.X - verticalAligment.GetAxisLabelPosition()),
                Math.Max(0, begining.Y - spaceForTitle));
            PolarTransform transform = new PolarTransform(center, (double) chartWidth / 2.0, axisInfo);
            double radius = (double) chartWidth / 2.0;
            // A plot area below the minimum size draws nothing at all, not even the title or axis
            // labels.
            if (chartWidth < minChartSize)
            {
                return;
            }

            g.SmoothingMode = Antialiasing ? SmoothingMode.AntiAlias : SmoothingMode.HighSpeed;
            // Tooltip positions are rebuilt from scratch on each paint, and are filled in by the
            // series drawing calls that follow.
            pointTooltipData = new Dictionary<int, Dictionary<int, PointInfo>>();
            // Filled series are painted first so the grid and the ordinary series stay visible
            // over them.
            DrawFilledSeries(g, transform, axisInfo.GetEffectiveRange());
            Pen pen = new Pen(gridColor);
            SolidBrush brush = new SolidBrush(gridLabelsColor);
            DrawDrawChartTitle(Title, brush,
                new Point(begining.X, begining.Y - horizontalAligment.TickLabelMaxHeight), chartWidth, titleAligment, g);
            DrawVerticalAxisLabel(GetYLabelWithUnit(), brush, begining, chartWidth, verticalAligment, g);
            DrawHorizontalAxisLabel(GetXLabelWithUnit(), brush, begining, chartWidth, chartWidth, horizontalAligment, g);
            int fontSize = ScaleFont(tickLabelsMaxFontSize);
            Font font = new Font(fontName, fontSize);
            StringFormat format = new StringFormat();

            pen.Color = gridColor;
            pen.Width = 2f;
            pen.DashStyle = DashStyle.Solid;
            // The outer circle and the two axes through the center use a 2-pixel solid pen. The
            // inner rings below use a thinner pen in the grid style.
            g.DrawEllipse(pen, new Rectangle(begining.X, begining.Y, chartWidth, chartWidth));
            pen.Width = 2f;
            g.DrawLine(pen, begining.X, center.Y, begining.X + chartWidth, center.Y);
            g.DrawLine(pen, center.X, begining.Y, center.X, begining.Y + chartWidth);

            pen.Width = 1f;
            pen.DashStyle = gridStyle;
            pen.Color = gridColor;
            int ringX = center.X;
            int ringY = center.Y;
            int ringSize = 0;
            // Worked example: chartWidth 304 and DivisionFactor 4 give ringStep floor(152 / 4) =
            // 38. The loop then draws inner rings of diameter 76, 152 and 228, and the outer
            // circle of 304 is already drawn.
            int ringStep = (int) Math.Floor((double) chartWidth * 0.5 / (double) axisInfo.DivisionFactor);
            for (int i = 1; i < axisInfo.DivisionFactor; i++)
            {
                ringX -= ringStep;
                ringY -= ringStep;
                ringSize += 2 * ringStep;
                g.DrawEllipse(pen, new Rectangle(ringX, ringY, ringSize, ringSize));
            }

            brush.Color = gridLabelsColor;
            double labelOffset = fontSize * 0.8;
            // Labels sit on a circle just outside the outer ring, pushed out by 0.8 of the font
            // size.
            int labelRadius = (int) (radius + labelOffset);
            for (int angle = 0; angle < 360; angle += anglestep_)
            {
                double radians = ToRadians(angle);
                double dx = labelRadius * Math.Cos(radians);
                double dy = labelRadius * Math.Sin(radians);
                double posX = center.X + dx;
                // Screen Y grows downward, so the sine is subtracted to make angles run
                // counterclockwise.
                double posY = center.Y - dy;
                int labelAngle = (Draw180LabelOnly && angle > 180) ? angle - 360 : angle;
                string label = labelAngle.ToString() + "°";
                SizeF size = g.MeasureString(label, font);

                // The four axis angles are placed by hand. At 270 the text is centered below the
                // point, at 0 it is centered vertically to the right, at 90 it sits centered
                // above, and at 180 it sits to the left.
                if (angle == 270 || angle == -90)
                {
                    posX -= size.Width / 2f;
                }
                else if (angle == 0)
                {
                    posY -= size.Height / 2f;
                }
                else if (angle == 90)
                {
                    posX -= size.Width / 2f;
                    posY -= size.Height;
                }
                else if (angle == 180 || angle == -180)
                {
                    posX -= size.Width;
                    posY -= size.Height / 2f;
                }
                else if (posX > center.X && posY < center.Y)
                {
                    double cornerX = dx + size.Width / 2f;
                    double cornerY = dy - size.Height / 2f + size.Height;
                    double cornerAngle =
                        ToDegrees(Math.Asin(cornerY / Math.Sqrt(cornerY * cornerY + cornerX * cornerX)));
                    double shifted = 2 * angle - cornerAngle;
                    posX = center.X + labelRadius * Math.Cos(ToRadians(shifted));
                    posY = center.Y - labelRadius * Math.Sin(ToRadians(shifted)) - size.Height;
                }
                else if (posX < center.X && posY < center.Y)
                {
                    double cornerX = dx + size.Width / 2f - size.Width;
                    double cornerY = dy - size.Height / 2f + size.Height;
                    double cornerAngle =
                        ToDegrees(Math.Asin(cornerY / Math.Sqrt(cornerY * cornerY + cornerX * cornerX)));
                    double shifted = 2 * angle - (180.0 - cornerAngle);
                    posX = center.X + labelRadius * Math.Cos(ToRadians(shifted));
                    posY = center.Y - labelRadius * Math.Sin(ToRadians(shifted));
                    posX -= size.Width;
                    posY -= size.Height;
                }
                else if (posX < center.X && posY > center.Y)
                {
                    double cornerX = dx + size.Width / 2f - size.Width;
                    double cornerY = dy - size.Height / 2f;
                    double cornerAngle =
                        ToDegrees(Math.Asin(cornerY / Math.Sqrt(cornerY * cornerY + cornerX * cornerX)));
                    double shifted = 2 * angle - (180.0 - cornerAngle);
                    posX = center.X + labelRadius * Math.Cos(ToRadians(shifted)) - size.Width;
                    posY = center.Y - labelRadius * Math.Sin(ToRadians(shifted));
                }
                else if (posX > center.X && posY > center.Y)
                {
                    double cornerX = dx + size.Width / 2f;
                    double cornerY = dy - size.Height / 2f;
                    double cornerAngle =
                        ToDegrees(Math.Asin(cornerY / Math.Sqrt(cornerY * cornerY + cornerX * cornerX)));
                    double shifted = 2 * angle - (360.0 + cornerAngle);
                    posX = center.X + labelRadius * Math.Cos(ToRadians(shifted));
                    posY = center.Y - labelRadius * Math.Sin(ToRadians(shifted));
                }

                g.DrawString(label, font, brush, (float) posX, (float) posY, format);
                // Each spoke runs from the center to the outer circle at the label's angle, drawn
                // with the thin grid-style pen.
                posX = center.X + radius * Math.Cos(radians);
                posY = center.Y - radius * Math.Sin(radians);
                g.DrawLine(pen, center.X, center.Y, (float) posX, (float) posY);
            }

            pen.Width = 2f;
            pen.DashStyle = DashStyle.Solid;
            pen.Color = gridColor;
            // Short tick marks on the vertical axis, one per ring step going up from the center.
            // The condition stops before the outer circle.
            for (int tickY = center.Y; tickY > begining.Y; tickY -= ringStep)
            {
                g.DrawLine(pen, center.X - tickMarkSize, tickY, center.X + tickMarkSize, tickY);
            }

            // Ordinary series are drawn after the grid, and the tick values after them, so the
            // numbers stay readable.
            DrawSeries(g, transform, axisInfo.GetEffectiveRange());

            // There are DivisionFactor + 1 values, from axis Min at the center upward by Step, one
            // per ring. With 4 divisions this gives 5 labels, the last one level with the top of
            // the outer circle.
            decimal tickValue = axisInfo.Min;
            int tickLabelY = center.Y;
            for (int i = 0; i <= axisInfo.DivisionFactor; i++)
            {
                // The unformatted string is measured only to center the formatted text vertically
                // on the ring.
                SizeF size = g.MeasureString(tickValue.ToString(), font);
                float top = tickLabelY - size.Height / 2f;
                brush.Color = gridLabelsColor;
                string text = string.Format(numberFormat, tickValue);
                g.DrawString(text, font, brush, center.X + tickMarkSize, top, format);
                tickValue += axisInfo.Step;
                tickLabelY -= ringStep;
            }

            font.Dispose();
            brush.Dispose();
            pen.Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawSeries(Graphics g, PolarTransform transform, Tuple<double, double> effectiveRange)
        {
            Pen pen = new Pen(Color.White);
            SolidBrush solidBrush = new SolidBrush(Color.White);
            Colors colors = new Colors();
            int seriesIndex = 0;
            // Each non-fill series becomes one GraphicsPath of lines and arcs, plus an optional
            // polyline or curve through its points. The path is drawn after all of the series'
            // items are handled.
            foreach (ChartSeries datum in Data)
            {
                // A missing color is taken from the palette and written back to the series, so the
                // same color is kept on later paints.
                if (datum.Color == Color.Empty)
                {
                    datum.Color = colors.GetNextColor();
                }

                pen.Color = datum.Color;
                pen.Width = datum.LineWidth;
                solidBrush.Color = datum.Color;
                GraphicsPath graphicsPath = new GraphicsPath();
                List<PointF> linePoints = new List<PointF>();
                int itemIndex = 0;
                ChartPoint lastpoint = null;
                foreach (ChartSeriesItem item in datum)
                {
                    // Fill series are skipped item by item here, since DrawFilledSeries already
                    // painted them. They still pass the color step above.
                    if (datum.Fill)
                    {
                        continue;
                    }

                    if (item is ChartLine)
                    {
                        ChartLine chartLine = (ChartLine) item;
                        double y1 = ClampValue(chartLine.Y1, effectiveRange);
                        double y2 = ClampValue(chartLine.Y2, effectiveRange);
                        // ClampValue returns NaN for values above the range, and those line ends
                        // are pinned to the outer circle.
                        if (double.IsNaN(y1))
                        {
                            y1 = effectiveRange.Item2;
                        }

                        if (double.IsNaN(y2))
                        {
                            y2 = effectiveRange.Item2;
                        }

                        Point lineStart = transform.ToPoint(chartLine.X1, y1);
                        Point lineEnd = transform.ToPoint(chartLine.X2, y2);
                        graphicsPath.AddLine(lineStart, lineEnd);
                        AddTooltipForPoint(lineStart, new ChartPoint(chartLine.X1, y1), datum, itemIndex, seriesIndex);
                        AddTooltipForPoint(lineEnd, new ChartPoint(chartLine.X2, y2), datum, itemIndex, seriesIndex);
                    }
                    else if (item is ChartArc)
                    {
                        ChartArc chartArc = (ChartArc) item;
                        double arcValue = ClampValue(chartArc.Value, effectiveRange);
                        if (double.IsNaN(arcValue))
                        {
                            arcValue = effectiveRange.Item2;
                        }

                        // A value at the axis Min gives a radius of 0 and a zero-width rectangle,
                        // so no arc or tooltip is added.
                        Rectangle rectangle = transform.GetBoundingRectangle(arcValue);
                        if (rectangle.Width != 0)
                        {
                            float sweep = (float) -(chartArc.EndAngle - chartArc.StartAngle);
                            // The sweep is negated because screen Y points down. The floor of 0.1°
                            // in either direction stops AddArc from getting a zero sweep.
                            sweep = (sweep < 0f) ? Math.Min(sweep, -0.1f) : Math.Max(sweep, 0.1f);
                            graphicsPath.AddArc(rectangle, (float) -chartArc.StartAngle, sweep);
                            Point arcStart = transform.ToPoint(chartArc.StartAngle, arcValue);
                            Point arcEnd = transform.ToPoint(chartArc.EndAngle, arcValue);
                            AddTooltipForPoint(arcStart, new ChartPoint(chartArc.StartAngle, arcValue), datum, itemIndex, seriesIndex);
                            AddTooltipForPoint(arcEnd, new ChartPoint(chartArc.EndAngle, arcValue), datum, itemIndex, seriesIndex);
                        }
                    }
                    else if (item is ChartPoint)
                    {
                        // The clamped value is written to this new object, not to the item in the
                        // series.
                        ChartPoint chartPoint = new ChartPoint((ChartPoint) item);
                        chartPoint.YValue = ClampValue(chartPoint.YValue, effectiveRange);
                        // A point above the range breaks the connecting line at the rim. Any
                        // pending run of two or more points is closed with the rim point and drawn
                        // with DrawCurve whatever DrawSplines says, and a new run starts from the
                        // rim point.
                        if (double.IsNaN(chartPoint.YValue))
                        {
                            Point rimPoint = transform.ToPoint(chartPoint.XValue, effectiveRange.Item2);
                            if (datum.DrawPointLines)
                            {
                                if (linePoints.Count > 1)
                                {
                                    linePoints.Add(rimPoint);
                                    g.DrawCurve(pen, linePoints.ToArray());
                                    linePoints = new List<PointF>();
                                    linePoints.Add(rimPoint);
                                }
                                else if (lastpoint != null && double.IsNaN(lastpoint.YValue) &&
                                         double.IsNaN(chartPoint.YValue))
                                {
                                    linePoints.Clear();
                                    linePoints.Add(rimPoint);
                                }
                            }
                        }
                        else
                        {
                            Point position = transform.ToPoint(chartPoint.XValue, chartPoint.YValue);
                            if (datum.DrawPointShapes && !double.IsNaN(chartPoint.YValue))
                            {
                                // A 3x3 marker centered on the point's pixel.
                                g.FillRectangle(solidBrush, position.X - 1, position.Y - 1, 3, 3);
                            }

                            AddTooltipForPoint(position, chartPoint, datum, itemIndex, seriesIndex);
                            if (datum.DrawPointLines)
                            {
                                linePoints.Add(position);
                            }
                        }

                        // lastpoint holds the clamped copy, so its YValue is NaN when the previous
                        // point was above the range.
                        lastpoint = chartPoint;
                    }
                    else if (item is ChartLabel)
                    {
                        ChartLabel chartLabel = (ChartLabel) item;
                        double labelValue = ClampValue(chartLabel.Value, effectiveRange);
                        // Labels above the range are not drawn. Labels below it are clamped to the
                        // center.
                        if (!double.IsNaN(labelValue))
                        {
                            Point labelPosition = transform.ToPoint(chartLabel.Angle, labelValue);
                            int fontSize = ScaleFont(tickLabelsMaxFontSize);
                            Font font = new Font(fontName, fontSize);
                            SizeF sizeF = g.MeasureString(chartLabel.Text, font);
                            float top = (float) labelPosition.Y - sizeF.Height / 2f;
                            g.DrawString(chartLabel.Text, font, solidBrush, (float) labelPosition.X, top,
                                new StringFormat());
                            font.Dispose();
                        }
                    }

                    itemIndex++;
                }

                // The last run of points is drawn after the loop, as a smooth curve when
                // DrawSplines is set and as straight segments otherwise.
                if (linePoints.Count > 1)
                {
                    if (DrawSplines)
                    {
                        g.DrawCurve(pen, linePoints.ToArray());
                    }
                    else
                    {
                        g.DrawLines(pen, linePoints.ToArray());
                    }
                }

                g.DrawPath(pen, graphicsPath);
                seriesIndex++;
            }

            pen.Dispose();
            solidBrush.Dispose();
        }

        public bool DrawSplines
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return drawsplines_;
            }
            
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                drawsplines_ = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawFilledSeries(Graphics g, PolarTransform transform, Tuple<double, double> effectiveRange)
        {
            Pen pen = new Pen(Color.White);
            SolidBrush solidBrush = new SolidBrush(Color.White);
            int seriesIndex = 0;
            foreach (ChartSeries datum in Data)
            {
                if (!datum.Fill)
                {
                    continue;
                }

                pen.Color = datum.Color;
                solidBrush.Color = datum.Color;
                GraphicsPath graphicsPath = new GraphicsPath();
                int itemIndex = 0;
                foreach (ChartSeriesItem item in datum)
                {
                    if (item is ChartLine)
                    {
                        ChartLine chartLine = (ChartLine) item;
                        double y1 = ClampValue(chartLine.Y1, effectiveRange);
                        double y2 = ClampValue(chartLine.Y2, effectiveRange);
                        if (double.IsNaN(y1))
                        {
                            y1 = effectiveRange.Item2;
                        }

                        if (double.IsNaN(y2))
                        {
                            y2 = effectiveRange.Item2;
                        }

                        Point lineStart = transform.ToPoint(chartLine.X1, y1);
                        Point lineEnd = transform.ToPoint(chartLine.X2, y2);
                        graphicsPath.AddLine(lineStart, lineEnd);
                        if (datum.DrawPointShapes)
                        {
                            // Markers here are 4x4 starting one pixel up and left of the end
                            // point, so they are not centered the way the 3x3 markers in
                            // DrawSeries are.
                            g.FillRectangle(solidBrush, lineStart.X - 1, lineStart.Y - 1, 4, 4);
                            g.FillRectangle(solidBrush, lineEnd.X - 1, lineEnd.Y - 1, 4, 4);
                        }

                        AddTooltipForPoint(lineStart, new ChartPoint(chartLine.X1, y1), datum, itemIndex, seriesIndex);
                        AddTooltipForPoint(lineEnd, new ChartPoint(chartLine.X2, y2), datum, itemIndex, seriesIndex);
                        continue;
                    }

                    if (item is ChartArc)
                    {
                        ChartArc chartArc = (ChartArc) item;
                        double arcValue = ClampValue(chartArc.Value, effectiveRange);
                        if (double.IsNaN(arcValue))
                        {
                            arcValue = effectiveRange.Item2;
                        }

                        Rectangle rectangle = transform.GetBoundingRectangle(arcValue);
                        if (rectangle.Width != 0)
                        {
                            graphicsPath.AddArc(rectangle, (float) -chartArc.StartAngle,
                                (float) -(chartArc.EndAngle - chartArc.StartAngle));
                            Point arcStart = transform.ToPoint(chartArc.StartAngle, arcValue);
                            Point arcEnd = transform.ToPoint(chartArc.EndAngle, arcValue);
                            if (datum.DrawPointShapes)
                            {
                                g.FillRectangle(solidBrush, arcStart.X - 1, arcStart.Y - 1, 4, 4);
                                g.FillRectangle(solidBrush, arcEnd.X - 1, arcEnd.Y - 1, 4, 4);
                            }

                            AddTooltipForPoint(arcStart, new ChartPoint(chartArc.StartAngle, arcValue), datum, itemIndex, seriesIndex);
                            AddTooltipForPoint(arcEnd, new ChartPoint(chartArc.EndAngle, arcValue), datum, itemIndex, seriesIndex);
                        }
                    }
                }

                g.FillRegion(solidBrush, new Region(graphicsPath));
                seriesIndex++;
            }

            pen.Dispose();
            solidBrush.Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private double ClampValue(double value, Tuple<double, double> range)
        {
            // Values below the range go to the minimum and so to the center. Values above it
            // become NaN for the callers to handle. A NaN input fails both comparisons and comes
            // back as NaN.
            if (value < range.Item1)
            {
                return range.Item1;
            }

            return (value > range.Item2) ? double.NaN : value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double ToRadians(double deg)
        {
            return deg * 3.1415926535897931 / 180.0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double ToDegrees(double rad)
        {
            return rad * 180.0 / 3.1415926535897931;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Point GetCenter(Point begining, int size)
        {
            int halfSize = size / 2;
            return new Point(begining.X + halfSize, begining.Y + halfSize);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected Point GetBegining(int chartWidth)
        {
            // Centers the square plot area in the control. The result can be negative when the
            // control is smaller than chartWidth.
            return new Point((Width - chartWidth) / 2, (Height - chartWidth) / 2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected int GetChartWidth(int axisDivisionFactor, int spaceForTitle, int spaceForAxisLabels)
        {
            // The largest diameter that fits: the height minus title and axis-label space, and the
            // width minus axis-label space on both sides.
            int diameter = Math.Min(Height - spaceForTitle - spaceForAxisLabels, Width - 2 * spaceForAxisLabels);
            // Worked example: diameter 305 and factor 4 give floor(305 * 0.5 / 4) = 38, so the
            // width is 2 * 38 * 4 = 304, which is divisible by 2 * 4.
            return 2 * (int) Math.Floor((double) diameter * 0.5 / (double) axisDivisionFactor) * axisDivisionFactor;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6f, 13f);
            Name = "PolarChart";
            ResumeLayout(false);
        }

        /// <summary>
        /// Maps polar data to pixels for one paint, fixed to one center, outer radius and axis
        /// range.
        /// </summary>
        private class PolarTransform
        {
            private readonly AxisRangeInfo axisInfo_;
            private readonly double valueRange_;
            private readonly Point center_;
            private readonly double maxRadius_;

            /// <summary>
            /// The point passed as begining is stored as the center, and DrawChart passes the
            /// circle's center here.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public PolarTransform(Point begining, double maxRadius, AxisRangeInfo axisInfo)
            {
                maxRadius_ = maxRadius;
                axisInfo_ = axisInfo;
                center_ = begining;
                // Axis Max minus Min, used in ValueToRadius. DrawChart rejects ranges whose
                // minimum is not below the maximum.
                valueRange_ = (double) (axisInfo.Max - axisInfo.Min);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public PointF ConvertDataPoint(DataPoint dpoint)
            {
                // Only the first Y value of the data point is used as the radial value.
                return ToPointF(dpoint.XValue, dpoint.YValues[0]);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public PointF ToPointF(double angle, double value)
            {
                double radius = ValueToRadius(value);
                double x = center_.X + radius * Math.Cos(PolarChart.ToRadians(angle));
                double y = center_.Y - radius * Math.Sin(PolarChart.ToRadians(angle));
                return new PointF((float) x, (float) y);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Point ToPoint(double angle, double value)
            {
                double radius = ValueToRadius(value);
                double x = center_.X + radius * Math.Cos(PolarChart.ToRadians(angle));
                double y = center_.Y - radius * Math.Sin(PolarChart.ToRadians(angle));
                // The coordinates are truncated to whole pixels, not rounded.
                return new Point((int) x, (int) y);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private float ValueToRadius(double value)
            {
                // Linear scale from the axis Min at radius 0 to the axis Max at maxRadius_. With
                // Min 0, Max 100 and a radius of 152, a value of 50 gives 76.
                return (float) ((value - (double) axisInfo_.Min) * maxRadius_ / valueRange_);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Rectangle GetBoundingRectangle(double value)
            {
                // The square holding the circle for this value, used as the ellipse bounds for
                // AddArc. The radius is truncated to an integer first.
                int radius = (int) ValueToRadius(value);
                return new Rectangle(center_.X - radius, center_.Y - radius, 2 * radius, 2 * radius);
            }
        }
    }
}
