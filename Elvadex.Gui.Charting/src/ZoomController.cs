/*
 * Lets the user drag a rectangle on a chart to zoom, and clips the chart's series to the current
 * value range. AddTo wires the mouse handlers. A left press starts a selection, each move records
 * the new corner and asks the chart to draw the frame, and release commits the selection if it is
 * at least 2 by 2 pixels. While a selection is in progress, ProcessChartData turns the drag into a
 * pixel rectangle clipped to the plot and into value bounds, which the release copies into the
 * public zoom values. Once zoomed, ProcessChartData returns new series holding only in-range
 * points, plus points where lines cross the range edges.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Geometry;

namespace Elvadex.Gui.Charting
{
    public class ZoomController
    {
        /// <summary>
        /// Chart asked to draw the frame during a drag and to redraw the data when the zoom
        /// changes.
        /// </summary>
        private ChartBase chartControl;
        /// <summary>
        /// Set when a selection is committed and cleared only by Reset; while false,
        /// ProcessChartData returns the input list unchanged.
        /// </summary>
        private bool zoomed = false;
        private bool roiSelectionInProgress = false;
        private Point startingZoomPoint;
        private Point endingZoomPoint;
        private Point plotLocation;
        private Size chartSize;
        private Rectangle zoomRect;
        /// <summary>
        /// Value bounds of the current drag, recomputed by ProcessChartData; they are copied to the
        /// zoom fields only on release.
        /// </summary>
        private double xMinValue;
        private double yMinValue;
        private double zoomYMinValue;
        private double zoomXMinValue;
        private double zoomXMaxValue;
        private double xMaxValue;
        private double yMaxValue;
        private double zoomYMaxValue;

        /// <summary>
        /// Creates a controller and subscribes it to the component's mouse events; the caller keeps
        /// the returned instance to query the zoom and call ProcessChartData.
        /// </summary>
        public static ZoomController AddTo(ChartBase component)
        {
            ZoomController zoomController = new ZoomController(component);

            component.MouseMove += zoomController.OnMouseMove;
            component.MouseDown += zoomController.OnMouseDown;
            component.MouseUp += zoomController.OnMouseUp;
            component.MouseClick += zoomController.OnMouseClick;

            return zoomController;
        }

        private ZoomController(ChartBase component)
        {
            chartControl = component;
        }

        public void OnMouseClick(object sender, MouseEventArgs e)
        {
            return;
        }

        public void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // Start and end coincide until the first move, and the rectangle is emptied so a press
            // and release with no recomputation fails the size check in OnMouseUp.
            startingZoomPoint = e.Location;
            endingZoomPoint = e.Location;
            zoomRect = new Rectangle(0, 0, 0, 0);
            roiSelectionInProgress = true;
        }

        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!roiSelectionInProgress)
            {
                return;
            }

            endingZoomPoint = e.Location;
            // Only the corner is stored here; the rectangle and value bounds are computed in
            // ProcessChartData.
            chartControl.DrawZoomFrame();
        }

        public void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (!roiSelectionInProgress)
            {
                return;
            }

            // Cleared before the size test so that a rejected small selection still ends the drag.
            roiSelectionInProgress = false;

            // Rejects clicks and slivers; because the rectangle is clipped to the plot, a drag
            // wholly outside it gives zero or negative size and is rejected too.
            if (zoomRect.Width < 2 || zoomRect.Height < 2)
            {
                return;
            }

            // Freezes the last computed drag bounds as the zoom; later drags change the working
            // fields but not these until the next accepted release.
            zoomXMinValue = xMinValue;
            zoomXMaxValue = xMaxValue;
            zoomYMinValue = yMinValue;
            zoomYMaxValue = yMaxValue;
            Console.WriteLine("Zoom region: x <{0};{1}>  y <{2};{3}>", new object[] { zoomXMinValue, zoomXMaxValue, zoomYMinValue, zoomYMaxValue });
            zoomed = true;
            chartControl.DrawZoomedData();
        }

        /// <summary>
        /// Stores the plot position and size, converts the drag while a selection is in progress,
        /// then returns either the input list itself (not zoomed) or filtered copies.
        /// </summary>
        public List<ChartSeries> ProcessChartData(Point plotBeginning, Size plotSize, AxisRangeInfo xAxisRange, AxisRangeInfo yAxisRange, List<ChartSeries> seriesCollection)
        {
            plotLocation = plotBeginning;
            chartSize = plotSize;

            double xMin = (double)xAxisRange.MinEffective;
            double xMax = (double)xAxisRange.MaxEffective;
            double yMin = (double)yAxisRange.MinEffective;
            double yMax = (double)yAxisRange.MaxEffective;

            if (roiSelectionInProgress)
            {
                // Orders the two corners and clips them to the plot area, so the drag may run in
                // any direction.
                int left = Math.Max(Math.Min(startingZoomPoint.X, endingZoomPoint.X), plotBeginning.X);
                int top = Math.Max(Math.Min(startingZoomPoint.Y, endingZoomPoint.Y), plotBeginning.Y);
                int right = Math.Min(Math.Max(startingZoomPoint.X, endingZoomPoint.X), plotBeginning.X + plotSize.Width);
                int bottom = Math.Min(Math.Max(startingZoomPoint.Y, endingZoomPoint.Y), plotBeginning.Y + plotSize.Height);

                zoomRect = new Rectangle(left, top, right - left, bottom - top);

                double xRange = xMax - xMin;
                double yRange = yMax - yMin;

                // Maps pixels linearly to values: with plot x 50, width 200 and range 0 to 10,
                // left 100 gives 0 + 10 * 50 / 200 = 2.5.
                xMinValue = xMin + xRange * (left - plotBeginning.X) / plotSize.Width;
                xMaxValue = xMin + xRange * (right - plotBeginning.X) / plotSize.Width;

                // Screen y grows downward, so offsets are measured up from the plot bottom: with
                // plot y 20, height 100 and range 0 to 100, top 40 gives 80 and bottom 70 gives
                // 50, so y runs 50 to 80.
                double topOffset = yRange * (plotSize.Height - (top - plotBeginning.Y)) / plotSize.Height;
                double bottomOffset = yRange * (plotSize.Height - (bottom - plotBeginning.Y)) / plotSize.Height;

                yMinValue = yMin + Math.Min(topOffset, bottomOffset);
                yMaxValue = yMin + Math.Max(topOffset, bottomOffset);
            }

            if (!zoomed)
            {
                return seriesCollection;
            }

            List<ChartSeries> zoomedCollection = new List<ChartSeries>();

            foreach (ChartSeries series in seriesCollection)
            {
                // Each input series gets a new ChartSeries built from it, filled only with the
                // points kept below.
                ChartSeries zoomedSeries = new ChartSeries(series);
                zoomedCollection.Add(zoomedSeries);

                ChartPoint previousPoint = null;

                foreach (ChartSeriesItem item in series)
                {
                    // Items that are not ChartPoint are skipped and never become previousPoint.
                    ChartPoint point = item as ChartPoint;
                    if (point == null)
                    {
                        continue;
                    }

                    // Stops once the previous point lies past xMax, since points are expected in
                    // ascending x order.
                    if (previousPoint != null && previousPoint.XValue > xMax)
                    {
                        break;
                    }

                    // Points left of xMin are never added, but they still become previousPoint so
                    // the segment entering the range can be clipped.
                    if (point.XValue >= xMin)
                    {
                        bool insideRange = point.XValue >= xMin && point.XValue <= xMax && point.YValue >= yMin && point.YValue <= yMax;

                        // For line series, each range edge crossed by the segment from the
                        // previous point, strictly between the two x values, gets an extra point
                        // on that edge so drawn lines reach the border.
                        if (series.DrawPointLines && previousPoint != null)
                        {
                            LineSegment segment = new LineSegment(previousPoint.XValue, previousPoint.YValue, point.XValue, point.YValue);
                            int firstCrossing = zoomedSeries.Count;

                            double crossX = xMin;
                            double crossY = segment.CalcY(xMin);
                            if (crossY <= yMax && crossY >= yMin && crossX > previousPoint.XValue && crossX < point.XValue)
                            {
                                zoomedSeries.Add(new ChartPoint(crossX, crossY, true));
                            }

                            crossX = xMax;
                            crossY = segment.CalcY(xMax);
                            if (crossY <= yMax && crossY >= yMin && crossX > previousPoint.XValue && crossX < point.XValue)
                            {
                                zoomedSeries.Add(new ChartPoint(crossX, crossY, true));
                            }

                            crossX = segment.CalcX(yMax);
                            crossY = yMax;
                            if (crossX <= xMax && crossX >= xMin && crossX > previousPoint.XValue && crossX < point.XValue)
                            {
                                zoomedSeries.Add(new ChartPoint(crossX, crossY, true));
                            }

                            crossX = segment.CalcX(yMin);
                            crossY = yMin;
                            if (crossX <= xMax && crossX >= xMin && crossX > previousPoint.XValue && crossX < point.XValue)
                            {
                                zoomedSeries.Add(new ChartPoint(crossX, crossY, true));
                            }

                            // The crossings are found edge by edge, so they are put in x order.
                            zoomedSeries.Sort(firstCrossing, zoomedSeries.Count - firstCrossing, new ChartSeriesItemXComparer());
                        }

                        if (insideRange)
                        {
                            zoomedSeries.Add(point);
                        }
                        else if (point.XValue >= xMax)
                        {
                            // An out-of-range point at or past xMax ends this series; any crossing
                            // into it was already added above.
                            break;
                        }
                    }

                    previousPoint = point;
                }
            }

            return zoomedCollection;
        }

        /// <summary>
        /// Ends any drag and the zoom, then asks the chart to redraw; the zoom values keep their
        /// last numbers.
        /// </summary>
        public void Reset()
        {
            roiSelectionInProgress = false;
            zoomed = false;
            chartControl.DrawZoomedData();
        }

        public bool Zoomed
        {
            get
            {
                return zoomed;
            }
        }

        public bool RoiSelectionInProgress
        {
            get
            {
                return roiSelectionInProgress;
            }
        }

        /// <summary>
        /// Clipped drag rectangle in chart pixels, updated only by ProcessChartData during a
        /// selection.
        /// </summary>
        public Rectangle ZoomRectangle
        {
            get
            {
                return zoomRect;
            }
        }

        /// <summary>
        /// Lower x bound of the last committed zoom, kept after Reset, so it matters only while
        /// Zoomed is true.
        /// </summary>
        public double XMinZoomValue
        {
            get
            {
                return zoomXMinValue;
            }
        }

        public double XMaxZoomValue
        {
            get
            {
                return zoomXMaxValue;
            }
        }

        public double YMinZoomValue
        {
            get
            {
                return zoomYMinValue;
            }
        }

        public double YMaxZoomValue
        {
            get
            {
                return zoomYMaxValue;
            }
        }
    }
}
