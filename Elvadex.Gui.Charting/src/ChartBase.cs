/*
 * ChartBase is a WinForms base control for charts. It holds the series data, axis limits, labels
 * and units, and turns data ranges and the control size into tick values, measured label sizes,
 * scaled fonts and margin layouts. CalculateDomainRange and CalculateValuesRange give the min/max
 * pairs that the CalculateAxisData variants take. Their AxisRangeInfo carries the widest and
 * tallest tick text, which matches what CalculateVerticalAligment and CalculateHorizontalAligment
 * take in. The shared pixel map pointTooltipData, filled through AddTooltipForPoint, is read on
 * every mouse move to show tooltips and on clicks to raise ChartItemClickedMouseClicked. Export to
 * file or clipboard crops to the plot rectangle held in chartBegining and chartSize.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Elvadex.Gui.Charting
{
	public partial class ChartBase : UserControl
	{
		#region Constants

		/// <summary>
		/// The order of these six pairs fixes the 1-based FilterIndex mapping in
		/// GetImageFormatFromSaveDialog (1 = Emf through 6 = Jpeg), so reordering them changes
		/// which format gets saved. That method also rejects any dialog whose Filter is not exactly
		/// this string.
		/// </summary>
		public const string imageFileFilter = "Emf Image|*.emf|Wmf Image|*.wmf|Png Image|*.png|Bitmap Image|*.bmp|Gif Image|*.gif|JPeg Image|*.jpg";

		#endregion

		#region Protected Fields

		/// <summary>
		/// Percentage of the scaled font size added on top of it to form the axis-label and title
		/// margins; a 13 pt font gives (int)(13 + 13 * 20 / 100) = 15.
		/// </summary>
		protected readonly int axisLabelPaddingPerc;
		protected readonly ChartSeriesCollection DataList;
		protected readonly string fontName;
		protected readonly Color gridColor;
		protected readonly Color gridLabelsColor;
		protected readonly DashStyle gridStyle;
		protected readonly int minChartSize;
		/// <summary>
		/// Half-width in pixels of the square registered around each drawn point for hit-testing; 2
		/// gives a 5 × 5 pixel target.
		/// </summary>
		protected readonly int pointTooltipRegion;
		/// <summary>
		/// Tick label margins are the scaled font size minus this percentage of it; an 11 pt font
		/// gives (int)(11 - 9.35) = 1 pixel.
		/// </summary>
		protected readonly int tickLabelPaddingPerc;
		protected int tickLabelsMaxFontSize;
		protected readonly int tickMarkSize;
		protected readonly ToolTip tooltip;
		protected bool autoincludeZero;
		protected int axisLabelsMaxFontSize;
		protected int chartAxisStepIfFontLessThan;
		/// <summary>
		/// The plot rectangle's top-left corner and size; raster export and clipboard copy crop to
		/// exactly this rectangle.
		/// </summary>
		protected Point chartBegining;
		protected Size chartSize;
		protected CustomAxisTicksData customDomainAxisTicks;
		protected CustomAxisTicksData customRangeAxisTicks;
		protected Color markerColor;
		protected ChartSeriesItem markerPoint;
		protected int maxAxisDivisionFactor;
		protected MenuItem miCopyToClipboard;
		protected MenuItem miResetZoom;
		protected MenuItem miSaveChartAsImage;
		protected string numberFormat;
		/// <summary>
		/// Maps pixel X, then pixel Y, to the data point registered there. It is not created in
		/// this class, so it must be assigned before AddTooltipForPoint runs; GetTooltipForPoint
		/// tolerates null.
		/// </summary>
		protected Dictionary<int, Dictionary<int, PointInfo>> pointTooltipData;
		protected string title;
		protected int titleLabelMaxFontSize;
		/// <summary>
		/// The point under the cursor as of the last mouse move, or null; the click handler raises
		/// the item-clicked event with this value.
		/// </summary>
		protected PointInfo tooltipPoint;
		protected bool tooltipVisible;
		protected string xAxisLabel;
		/// <summary>
		/// The NaN set in the constructor means "not set". When a value is set, the range
		/// calculations only use it to widen the data range, never to narrow it.
		/// </summary>
		protected double xAxisMax;
		protected double xAxisMin;
		protected bool xAxisTightScaling;
		protected string yAxisLabel;
		protected double yAxisMax;
		protected double yAxisMin;
		protected ZoomController ZoomController;
		private string xAxisUnit;

		private string yAxisUnit;

		#endregion

		#region Private Fields

		/// <summary>
		/// Backing delegate for ChartItemClickedMouseClicked, changed only through the
		/// compare-exchange loops in its accessors.
		/// </summary>
		private ChartItemClickedHandler chartItemClicked;
		private System.ComponentModel.IContainer components;

		#endregion

		#region Ctor

		/// <summary>
		/// Defaults are assigned before InitializeComponent. CreateContextMenuItems must run before
		/// CreateContextMenu, because the menu adds the items it created. Both are virtual, so a
		/// derived override runs here before the derived constructor body.
		/// </summary>
		public ChartBase()
		{
			tickMarkSize = 4;
			pointTooltipRegion = 2;
			tickLabelPaddingPerc = 85 ;
			axisLabelPaddingPerc = 20 ;
			markerColor = Color.Red;
			tooltip = new ToolTip();
			xAxisMin = double.NaN;
			xAxisMax = double.NaN;
			yAxisMin = double.NaN;
			yAxisMax = double.NaN;
			gridStyle = DashStyle.Dot;
			chartAxisStepIfFontLessThan = 6;
			minChartSize = 200;
			maxAxisDivisionFactor = 10;
			gridColor = Color.Gray;
			gridLabelsColor = Color.Black;
			fontName = "Verdana";
			numberFormat = "{0:G4}";
			titleLabelMaxFontSize = 16;
			tickLabelsMaxFontSize = 11;
			axisLabelsMaxFontSize = 13;

			InitializeComponent();

			// Painting to an off-screen buffer avoids flicker on the frequent Refresh calls.
			DoubleBuffered = true;

			MouseMove += OnMouseMove;
			MouseClick += OnMouseClick;
			ZoomController = ZoomController.AddTo(this);

			CreateContextMenuItems();
			ContextMenu = CreateContextMenu();

			DataList = new ChartSeriesCollection(this);
		}

		#endregion

		#region Public Properties

		public Color MarkerColor
		{
			get { return markerColor; }
			set { markerColor = value; }
		}

		public bool AutoincludeZero
		{
			get { return autoincludeZero; }
			set { autoincludeZero = value; }
		}

		public double XAxisMin
		{
			get { return xAxisMin; }
			set { xAxisMin = value; }
		}

		public double XAxisMax
		{
			get { return xAxisMax; }
			set { xAxisMax = value; }
		}

		public double YAxisMin
		{
			get { return yAxisMin; }
			set { yAxisMin = value; }
		}

		public double YAxisMax
		{
			get { return yAxisMax; }
			set { yAxisMax = value; }
		}

		public string XAxisUnit
		{
			get { return xAxisUnit; }
			set { xAxisUnit = value; }
		}

		public string YAxisUnit
		{
			get { return yAxisUnit; }
			set { yAxisUnit = value; }
		}

		public bool XAxisTightScaling
		{
			get { return xAxisTightScaling; }
			set { xAxisTightScaling = value; }
		}

		public string XAxisLabel
		{
			get { return xAxisLabel; }
			set { xAxisLabel = value; }
		}

		public string YAxisLabel
		{
			get { return yAxisLabel; }
			set { yAxisLabel = value; }
		}

		public string Title
		{
			get { return title; }
			set { title = value; }
		}

		/// <summary>
		/// Maksymalna wielkość czcionki podpisów na osiach.
		/// Jeżeli przy danym rozmiarze wykresu czcionka byłaby mniejsza
		/// niż ta podana, wtedy zastosowana zostanie pochodna tej wielkości.
		/// </summary>
		public int TickLabelsMaxFontSize
		{
			get { return tickLabelsMaxFontSize; }
			set { tickLabelsMaxFontSize = value; }
		}

		public ChartSeriesCollection Data
		{
			get { return DataList; }
		}

		/// <summary>
		/// The add and remove accessors read the current delegate, build the combined or reduced
		/// list, and store it only if the field still holds what was read. If another thread
		/// changed it in between, they retry, so concurrent subscriptions are not lost.
		/// </summary>
		public event ChartItemClickedHandler ChartItemClickedMouseClicked
		{
			add
			{
				ChartItemClickedHandler oldValue, temp;

				do
				{
					oldValue = chartItemClicked;
					temp = (ChartItemClickedHandler)Delegate.Combine(oldValue, value);
				}
				while (oldValue != Interlocked.CompareExchange(ref chartItemClicked, temp, oldValue));
			}
			remove
			{
				ChartItemClickedHandler oldValue, temp;

				do
				{
					oldValue = chartItemClicked;
					temp = (ChartItemClickedHandler)Delegate.Remove(oldValue, value);
				}
				while (oldValue != Interlocked.CompareExchange(ref chartItemClicked, temp, oldValue));
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Raises the event only when the last mouse move landed on a registered point; clicks on
		/// empty space are ignored.
		/// </summary>
		private void OnMouseClick(object sender, MouseEventArgs e)
		{
			if (chartItemClicked != null && tooltipPoint != null)
				chartItemClicked(tooltipPoint);
		}

		/// <summary>
		/// Called from a non-UI thread, this re-enters itself on the UI thread through Invoke,
		/// which blocks the caller until the repaint finishes. A ThreadAbortException inside that
		/// call is swallowed.
		/// </summary>
		public override void Refresh()
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(() =>
				{
					try
					{
						Refresh();
					}
					catch (ThreadAbortException)
					{
					}
				}));
				return;
			}
			base.Refresh();
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Finds the largest number of digits after the decimal point in the invariant-culture text
		/// of the numbers. A fraction of exactly ".0" is skipped. For example, [1.5, 2.25, 3.0]
		/// gives digit counts 1, 2 and skipped, so the result is "{0:N2}". An empty list gives
		/// "{0:N0}". Decimal keeps trailing zeros, so 2.50 counts as 2 places.
		/// </summary>
		protected string DetermineNumberFormat(List<decimal> numbers)
		{
			var decimalPlaces = 0;

			foreach (var number in numbers)
			{
				var s = number.ToString(CultureInfo.InvariantCulture.NumberFormat);

				var idx = s.IndexOf(".");

				if (idx > -1)
				{
					var desc = s.Length - 1 - idx;

					if (desc == 1 && s[idx + 1] == '0')
					{
						continue;
					}
					else
					{
						decimalPlaces = Math.Max(decimalPlaces, desc);
					}
				}
			}

			return "{0:N" + decimalPlaces.ToString() + "}";
		}

		/// <summary>
		/// Builds the three menu items that CreateContextMenu places. Each handler calls the
		/// matching method at click time: SaveToFile, CopyToClipboard or ZoomController.Reset.
		/// </summary>
		protected virtual void CreateContextMenuItems()
		{
			miSaveChartAsImage = new MenuItem("Save As Image...");
			miSaveChartAsImage.Click += (sender, args) => SaveToFile();
			miCopyToClipboard = new MenuItem("Copy to Clipboard...");
			miCopyToClipboard.Click += (sender, args) => CopyToClipboard();
			miResetZoom = new MenuItem("Reset Zoom");
			miResetZoom.Click += (sender, args) => ZoomController.Reset();
		}

		/// <summary>
		/// The previous marker is always cleared first, so at most one item carries IsMarker.
		/// Indexes that are negative or out of range leave no marker at all.
		/// </summary>
		public void SetMarker(int seriesIndex, int itemIndex)
		{
			ResetMarker();

			if (seriesIndex >= 0 && itemIndex >= 0 && Data.Count > seriesIndex && Data[seriesIndex].Count > itemIndex)
			{
				markerPoint = Data[seriesIndex][itemIndex];
				markerPoint.IsMarker = true;
			}
		}

		public void ResetMarker()
		{
			if (markerPoint != null)
			{
				markerPoint.IsMarker = false;
			}
			markerPoint = null;
		}

		/// <summary>
		/// Returns false whenever no marker is set, even if the item's own IsMarker flag is still
		/// true.
		/// </summary>
		public bool IsMarkerPoint(ChartSeriesItem dataPoint)
		{
			if (dataPoint == null || markerPoint == null)
				return false;

			return dataPoint.IsMarker;
		}

		protected void DrawMarkerShape(Graphics g, int x, int y)
		{
			var markerColorBrush = new SolidBrush(MarkerColor);
			var pen = new Pen(Color.Orange);
			// A downward-pointing triangle 10 px wide and 7 px tall with its tip on (x, y); x =
			// 100, y = 50 gives corners (95, 43), (105, 43) and (100, 50).
			var description = new Point[] { new Point(x - 5, y - 7), new Point(x + 5, y - 7), new Point(x, y) };
			g.FillPolygon(markerColorBrush, description);
			markerColorBrush.Dispose();
			pen.Dispose();

		}

		/// <summary>
		/// Menu order is Reset Zoom, a separator (a WinForms MenuItem captioned "-"), Copy, then
		/// Save.
		/// </summary>
		protected virtual ContextMenu CreateContextMenu()
		{
			var contextMenu = new ContextMenu();
			contextMenu.MenuItems.Add(miResetZoom);
			contextMenu.MenuItems.Add(new MenuItem("-"));
			contextMenu.MenuItems.Add(miCopyToClipboard);
			contextMenu.MenuItems.Add(miSaveChartAsImage);
			return contextMenu;
		}

		/// <summary>
		/// Centers the text over the whole control, not the plot area, in a fixed 12 pt font.
		/// </summary>
		protected void DrawMessage(Graphics g, string message)
		{
			var messageFont = new Font(fontName, 12);
			var messageSize = g.MeasureString(message, messageFont);
			var measureBrush = new SolidBrush(gridLabelsColor);
			var messageFormat = new StringFormat();

			g.DrawString(
				message,
				messageFont,
				measureBrush,
				(Width - messageSize.Width) / 2,
				(Height - messageSize.Height) / 2,
				messageFormat);
		}

		/// <summary>
		/// Hit-tests the exact cursor pixel on every move. On a miss it hides any shown tooltip. On
		/// a hit it shows "x; y; series name" formatted with numberFormat, 3 px below and right of
		/// the cursor, and switches to a cross cursor.
		/// </summary>
		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			tooltipPoint = GetTooltipForPoint(e.X, e.Y);

			if (tooltipPoint == null)
			{
				HideTooltipIfVisible();
				return;
			}

			Cursor = Cursors.Cross;

			var x = string.Format(numberFormat, tooltipPoint.Point.XValue);
			var y = string.Format(numberFormat, tooltipPoint.Point.YValue);

			tooltip.Show(
				x + "; " + y + "; " + tooltipPoint.Series.Name,
				this,
				e.X + 3,
				e.Y + 3);
			tooltipVisible = true;
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);

			HideTooltipIfVisible();
		}

		/// <summary>
		/// The tooltipVisible flag keeps repeated misses from clearing the tooltip and resetting
		/// the cursor on every mouse move.
		/// </summary>
		private void HideTooltipIfVisible()
		{
			if (tooltipVisible)
			{
				tooltipVisible = false;

				tooltip.RemoveAll();

				Cursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// Both zoom methods repaint the whole control through Refresh, so they may be called from
		/// a worker thread.
		/// </summary>
		public void DrawZoomFrame()
		{
			Refresh();
		}

		public void DrawZoomedData()
		{
			Refresh();
		}



		/// <summary>
		/// OverwritePrompt is off because the FileOk handler first forces the extension to match
		/// the chosen format and then asks itself. For example, "chart.png" saved with the JPeg
		/// filter becomes "chart.jpeg". Declining the prompt sets e.Cancel, which keeps the dialog
		/// open. Other exceptions are logged to the console and shown in a message box.
		/// </summary>
		public void SaveToFile()
		{
			var sfd = new SaveFileDialog();
			sfd.Filter = imageFileFilter;
			sfd.Title = "Save an Image File";
			sfd.FileOk += (sender, e) =>
				{
					try
					{
						var s = ((SaveFileDialog)sender);
						if (s.FileName != "")
						{
							var imgFormat = GetImageFormatFromSaveDialog(s);
							s.FileName = Path.ChangeExtension(s.FileName, imgFormat.ToString().ToLower());
							if (File.Exists(s.FileName))
							{
								if (MessageBox.Show("File " + s.FileName + " already exists. \nDo you want to replace it?", null, MessageBoxButtons.OKCancel) != DialogResult.OK)
								{
									e.Cancel = true;
									return;
								}
							}
							SaveToFile(s.FileName, imgFormat);
						}
					}
					catch (Exception ex)
					{
						Console.WriteLine(ex);
						MessageBox.Show(ex.Message, "Save image error", MessageBoxButtons.OK);
					}
				};
			sfd.OverwritePrompt = false;
			sfd.ShowDialog();
		}

		/// <summary>
		/// Gets the image format from save dialog.
		/// </summary>
		/// <param name="saveFileDialog">The save file dialog.</param>
		/// <returns>The specific image format.</returns>
		public static ImageFormat GetImageFormatFromSaveDialog(SaveFileDialog saveFileDialog)
		{
			// FilterIndex is 1-based. An index outside 1–6 falls back to Png.
			if (saveFileDialog.Filter != imageFileFilter)
			{
				throw new ArgumentException("The save file dialog doesn't contains here defined file filter.");
			}

			ImageFormat imgFormat = ImageFormat.Png;

			switch (saveFileDialog.FilterIndex)
			{
				case 1:
					imgFormat = ImageFormat.Emf;
					break;
				case 2:
					imgFormat = ImageFormat.Wmf;
					break;
				case 3:
					imgFormat = ImageFormat.Png;
					break;
				case 4:
					imgFormat = ImageFormat.Bmp;
					break;
				case 5:
					imgFormat = ImageFormat.Gif;
					break;
				case 6:
					imgFormat = ImageFormat.Jpeg;
					break;
			}

			return imgFormat;
		}


		public void SaveToFile(string file, ImageFormat imageFormat)
		{
			// Metafile formats record a fresh paint pass into a metafile created against the
			// screen device context. The HDC must be released before the Graphics that produced it
			// is disposed.
			if (imageFormat.Equals(ImageFormat.Emf) || imageFormat.Equals(ImageFormat.Wmf))
			{
				var graph = CreateGraphics();
				var hdc = (IntPtr)graph.GetHdc();
				var metafile = new Metafile(file, hdc);
				var metaGraph = Graphics.FromImage(metafile);
				OnPaint(new PaintEventArgs(metaGraph, new Rectangle(0, 0, 0, 0)));
				metaGraph.Dispose();
				metafile.Dispose();
				graph.ReleaseHdc();
				graph.Dispose();
			}
			else
			{
				// With no plot size known yet, the chart is painted once before cropping.
				if (chartSize.Width == 0)
				{
					OnPaint(new PaintEventArgs(CreateGraphics(), new Rectangle(0, 0, 0, 0)));
				}
				// Raster formats render the whole control with DrawToBitmap and keep only the plot
				// rectangle. For example, a plot at (60, 40) of size 700 × 400 keeps the pixels x
				// 60–759 and y 40–439.
				var sourceRect = new Rectangle(chartBegining.X, chartBegining.Y, chartSize.Width, chartSize.Height);
				var controlImage = new Bitmap(Width, Height);
				DrawToBitmap(controlImage, new Rectangle(0, 0, Width, Height));
				var targetImage = controlImage.Clone(sourceRect, controlImage.PixelFormat);
				targetImage.Save(file, imageFormat);
			}
		}

		/// <summary>
		/// The format is fixed to Emf, so the chart is recorded by replaying OnPaint into a
		/// metafile backed by an in-memory stream, clipped to the plot rectangle. The metafile is
		/// then handed to ClipboardMetafileHelper with this control's window handle.
		/// </summary>
		protected void CopyToClipboard()
		{
			var ImgFormat = ImageFormat.Emf;
			Rectangle sourceRect = new Rectangle(chartBegining.X, chartBegining.Y, chartSize.Width, chartSize.Height);
			if (ImgFormat.Equals(ImageFormat.Emf) || ImgFormat.Equals(ImageFormat.Wmf))
			{
				Metafile metafile;
				using (var str = new MemoryStream())
				{
					var graph = CreateGraphics();
					metafile = new Metafile(str, graph.GetHdc());
					var metaGraph = Graphics.FromImage(metafile);
					OnPaint(new PaintEventArgs(metaGraph, sourceRect));
					metaGraph.Dispose();
					graph.ReleaseHdc();
					graph.Dispose();
				}
				ClipboardMetafileHelper.PutEnhMetafileOnClipboard(this.Handle, metafile);
				metafile.Dispose();
			}
			else
			{
				var controlImage = new Bitmap(Width, Height);
				DrawToBitmap(controlImage, new Rectangle(0, 0, Width, Height));
				var img = controlImage.Clone(sourceRect, controlImage.PixelFormat);
				var data = new DataObject();
				data.SetData(DataFormats.Bitmap, img);
				Clipboard.SetDataObject(data);
			}
		}

		/// <summary>
		/// Scales the maximum font by the ratio of this control's diagonal to that of a 1024 × 768
		/// area (1280 px), and never goes above the maximum. A 512 × 384 control has a 640 px
		/// diagonal, so 11 becomes (int)5.5 = 5; anything larger than 1024 × 768 keeps 11.
		/// </summary>
		protected int ScaleFont(int maxFontSize)
		{
			var chartDiagonal = Math.Sqrt(1024 * 1024 + 768 * 768);
			var thisDiagonal = Math.Sqrt(Width * Width + Height * Height);
			return Math.Min((int)((maxFontSize * thisDiagonal) / chartDiagonal), maxFontSize);
		}

		/// <summary>
		/// Centers the title over the plot width and places its bottom edge TitleMargin above the
		/// plot's top. A null title draws nothing; an empty one is still measured and drawn.
		/// </summary>
		protected void DrawDrawChartTitle(string text, Brush brush, Point plotBegining, int plotWidth, ChartTitleAligmentData aligmentData, Graphics g)
		{
			if (text == null)
				return;

			var font = new Font(fontName, aligmentData.FontSize);

			var format = new StringFormat();

			var textSize = g.MeasureString(text, font);

			g.DrawString(
				text,
				font,
				brush,
				plotBegining.X + (plotWidth - textSize.Width) / 2,
				plotBegining.Y - aligmentData.TitleMargin - textSize.Height,
				format);
		}

		/// <summary>
		/// After a -90° rotation, world (x, y) appears on screen at (y, -x), so the text reads
		/// bottom to top. The negative x value is the screen Y of the text's lower end. With a plot
		/// top of 40, a height of 400 and a text width of 100, x = -290, so the text spans screen Y
		/// 290 up to 190, centered on 240. The world Y becomes the screen X, placed
		/// GetAxisLabelPosition pixels left of the plot. The final +90° rotation restores the
		/// transform for later drawing.
		/// </summary>
		protected void DrawVerticalAxisLabel(string text, Brush brush, Point plotBegining, int plotHeight, VerticalAxisAligmentData verticalMarginData, Graphics g)
		{
			if (string.IsNullOrEmpty(text))
				return;

			var font = new Font(fontName, verticalMarginData.AxisLabelFontSize);

			var format = new StringFormat();

			var textSize = g.MeasureString(text, font);

			g.RotateTransform(-90);

			g.DrawString(
				text,
				font,
				brush,
				-(plotBegining.Y + (plotHeight - textSize.Width) / 2f + textSize.Width),
				plotBegining.X - verticalMarginData.GetAxisLabelPosition(), format);

			g.RotateTransform(90);
		}

		/// <summary>
		/// Centers the label under the plot, with its top GetAxisLabelPosition pixels below the
		/// plot's bottom edge.
		/// </summary>
		protected void DrawHorizontalAxisLabel(string text, Brush brush, Point plotBegining, int plotWidth, int plotHeight, HorizontalAxisAligmentData horizontalMarginData, Graphics g)
		{
			if (string.IsNullOrEmpty(text))
				return;

			var font = new Font(fontName, horizontalMarginData.AxisLabelFontSize);

			var format = new StringFormat();

			var textSize = g.MeasureString(text, font);

			g.DrawString(
				text,
				font,
				brush,
				plotBegining.X + (plotWidth - textSize.Width) / 2,
				plotBegining.Y + plotHeight + horizontalMarginData.GetAxisLabelPosition(),
				format);
		}

		/// <summary>
		/// Without a title, 5% of the control height is reserved as TitleHeight with zero margin.
		/// With a title, its size is measured in the scaled title font. The margin is font + 20% of
		/// it, so 16 pt gives 19 px.
		/// </summary>
		protected ChartTitleAligmentData CalculateChartTitleAligment(Graphics g)
		{
			var axisMarginData = new ChartTitleAligmentData();

			if (Title == null)
			{
				axisMarginData.TitleHeight = (int)(Height * 0.05);
				return axisMarginData;
			}

			var titleLabelFontSize = ScaleFont(titleLabelMaxFontSize);
			var titleLabelFont = new Font(fontName, titleLabelFontSize);

			var titleSize = g.MeasureString(string.Format(numberFormat, Title), titleLabelFont);

			axisMarginData.TitleHeight = (int)titleSize.Height;
			axisMarginData.TitleWidth = (int)titleSize.Width;
			axisMarginData.TitleMargin = (int)(titleLabelFontSize + titleLabelFontSize * axisLabelPaddingPerc / 100d);
			axisMarginData.FontSize = titleLabelFontSize;

			return axisMarginData;
		}

		/// <summary>
		/// AxisLabelWidth takes the measured height of the Y label text because that label is drawn
		/// rotated, so its height becomes horizontal width. Tick and axis-label fonts are scaled
		/// separately from their own maximums.
		/// </summary>
		protected VerticalAxisAligmentData CalculateVerticalAligment(float tickTextMaxWidth, Graphics g)
		{
			var axisMarginData = new VerticalAxisAligmentData(tickMarkSize);

			// Create vertical data -------------------------------------------
			var verticalMargin = ScaleFont(tickLabelsMaxFontSize);
			axisMarginData.TickLabelMaxWidth = (int)tickTextMaxWidth;
			axisMarginData.TickLabelMargin = (int)(verticalMargin - verticalMargin * tickLabelPaddingPerc / 100d);
			axisMarginData.TickLabelFontSize = verticalMargin;

			var axisLabelsFontSize = ScaleFont(axisLabelsMaxFontSize);
			var axisLabelFont = new Font(fontName, axisLabelsFontSize);

			axisMarginData.AxisLabelWidth = (int)Math.Ceiling(g.MeasureString(GetYLabelWithUnit(), axisLabelFont).Height);
			axisMarginData.AxisLabelMargin = (int)(axisLabelsFontSize + axisLabelsFontSize * axisLabelPaddingPerc / 100d);
			axisMarginData.AxisLabelFontSize = axisLabelsFontSize;

			return axisMarginData;
		}

		/// <summary>
		/// Mirrors the vertical layout, but the axis label is drawn unrotated, so its measured
		/// height is used directly as vertical space.
		/// </summary>
		protected HorizontalAxisAligmentData CalculateHorizontalAligment(float tickTextHeight, Graphics g)
		{
			var axisMarginData = new HorizontalAxisAligmentData(tickMarkSize);

			// Create horizontal data ---------------------------------------
			var horizontalMargin = ScaleFont(tickLabelsMaxFontSize);
			axisMarginData.TickLabelMaxHeight = (int)tickTextHeight;
			axisMarginData.TickLabelMargin = (int)(horizontalMargin - horizontalMargin * tickLabelPaddingPerc / 100d);
			axisMarginData.TickLabelFontSize = horizontalMargin;

			var axisLabelsFontSize = ScaleFont(axisLabelsMaxFontSize);
			var axisLabelFont = new Font(fontName, axisLabelsFontSize);

			axisMarginData.AxisLabelHeight = (int)Math.Ceiling(g.MeasureString(GetXLabelWithUnit(), axisLabelFont).Height);
			axisMarginData.AxisLabelMargin = (int)(axisLabelsFontSize + axisLabelsFontSize * axisLabelPaddingPerc / 100d);
			axisMarginData.AxisLabelFontSize = axisLabelsFontSize;

			return axisMarginData;
		}

		/// <summary>
		/// "Time" with unit "s" gives "Time [s]". A null unit adds no suffix. A null label with a
		/// unit gives just " [s]".
		/// </summary>
		protected string GetXLabelWithUnit()
		{
			var postFix = XAxisUnit == null ? "" : (" [" + XAxisUnit + "]");
			return XAxisLabel + postFix;
		}

		protected string GetYLabelWithUnit()
		{
			var postFix = YAxisUnit == null ? "" : (" [" + YAxisUnit + "]");
			return YAxisLabel + postFix;
		}

		/// <summary>
		/// Scans the X value of every item, but only when Data is non-empty. With nothing found,
		/// the range defaults to 1..100. AutoincludeZero lowers min to at most 0 when max is
		/// positive, and otherwise raises max to at least 0. For example, X values 3..8 become 0..8
		/// and -8..-3 become -8..0.
		/// </summary>
		protected Tuple<double, double> CalculateDomainRange(List<ChartSeries> seriesList)
		{
			var maxValue = double.NegativeInfinity;
			var minValue = double.PositiveInfinity;
			if (Data.Count != 0)
			{
				foreach (var series in seriesList)
				{
					foreach (var item in series)
					{
						maxValue = Math.Max(item.XValue, maxValue);
						minValue = Math.Min(item.XValue, minValue);
					}
				}
			}
			maxValue = double.IsNegativeInfinity(maxValue) ? 100 : maxValue;
			minValue = double.IsPositiveInfinity(minValue) ? 1 : minValue;
			minValue = double.IsNaN(xAxisMin) ? minValue : Math.Min(xAxisMin, minValue);
			maxValue = double.IsNaN(xAxisMax) ? maxValue : Math.Max(xAxisMax, maxValue);
			if (maxValue > 0)
			{
				minValue = autoincludeZero ? Math.Min(minValue, 0) : minValue;
			}
			else
			{
				maxValue = autoincludeZero ? Math.Max(maxValue, 0) : maxValue;
			}
			return new Tuple<double, double>(minValue, maxValue);
		}
		/// <summary>
		/// Same rules as the domain range, but each item contributes its MinYValue and MaxYValue,
		/// so an item spanning a band of values widens the range by the whole band.
		/// </summary>
		protected Tuple<double, double> CalculateValuesRange(List<ChartSeries> seriesList)
		{
			var maxValue = double.NegativeInfinity;
			var minValue = double.PositiveInfinity;
			if (Data.Count != 0)
			{
				foreach (var series in seriesList)
				{
					foreach (var item in series)
					{
						maxValue = Math.Max(item.MaxYValue, maxValue);
						minValue = Math.Min(item.MinYValue, minValue);
					}
				}
			}
			maxValue = double.IsNegativeInfinity(maxValue) ? 100 : maxValue;
			minValue = double.IsPositiveInfinity(minValue) ? 1 : minValue;
			minValue = double.IsNaN(yAxisMin) ? minValue : Math.Min(yAxisMin, minValue);
			maxValue = double.IsNaN(yAxisMax) ? maxValue : Math.Max(yAxisMax, maxValue);
			if (maxValue > 0)
			{
				minValue = autoincludeZero ? Math.Min(minValue, 0) : minValue;
			}
			else
			{
				maxValue = autoincludeZero ? Math.Max(maxValue, 0) : maxValue;
			}
			return new Tuple<double, double>(minValue, maxValue);
		}

		/// <summary>
		/// Registers the point on every pixel of a (2r+1)² square around its screen position. Where
		/// squares of nearby points overlap, the point registered first keeps the shared pixels,
		/// because existing keys are never overwritten.
		/// </summary>
		protected void AddTooltipForPoint(Point graphicPoint, ChartPoint dataPoint, ChartSeries series, int pointIndex, int seriesIndex)
		{
			Dictionary<int, PointInfo> valueData;
			for (int x = graphicPoint.X - pointTooltipRegion; x <= graphicPoint.X + pointTooltipRegion; x++)
			{
				if (!pointTooltipData.ContainsKey(x))
				{
					valueData = new Dictionary<int, PointInfo>(Math.Max((2 * pointTooltipRegion + 1) * (2 * pointTooltipRegion + 1), 0));
					pointTooltipData.Add(x, valueData);
				}
				else
				{
					valueData = pointTooltipData[x];
				}

				for (int y = graphicPoint.Y - pointTooltipRegion; y <= graphicPoint.Y + pointTooltipRegion; y++)
				{
					if (!valueData.ContainsKey(y))
					{
						valueData.Add(y, new PointInfo(dataPoint, series, pointIndex, seriesIndex));
					}
				}
			}
		}

		/// <summary>
		/// Exact pixel lookup with no search; returns null when the map has not been built or
		/// nothing is registered at (x, y).
		/// </summary>
		public PointInfo GetTooltipForPoint(int x, int y)
		{
			if (pointTooltipData != null)
			{
				if (pointTooltipData.ContainsKey(x))
				{
					Dictionary<int, PointInfo> valueData = pointTooltipData[x];
					if (valueData.ContainsKey(y))
					{
						return valueData[y];
					}
				}
			}
			return null;
		}

		public void SetCustomRangeAxisTicks(decimal min, decimal max, decimal step)
		{
			customRangeAxisTicks = new CustomAxisTicksData(min, max, step);
		}

		protected void SetCustomDomainAxisTicks(decimal min, decimal max, decimal step)
		{
			customDomainAxisTicks = new CustomAxisTicksData(min, max, step);
		}

		protected class CustomAxisTicksData
		{
			public decimal Min { get; private set; }
			public decimal Max { get; private set; }
			public decimal Step { get; private set; }

			public CustomAxisTicksData(decimal min, decimal max, decimal step)
			{
				Min = min;
				Max = max;
				Step = step;
			}
		}

		/// <summary>
		/// Lists ticks from Max down to Min in Step decrements, and reports Ceiling((Max - Min) /
		/// Step) as the division count. For example, 0..10 step 3 gives ticks 10, 7, 4, 1 and 4
		/// divisions, so Min itself need not appear. Step must be positive, since zero throws
		/// DivideByZeroException at the division.
		/// </summary>
		protected AxisRangeInfo CreateCustomAxisData(CustomAxisTicksData ticksData, Graphics g)
		{
			var max = (int)Math.Ceiling((ticksData.Max - ticksData.Min) / ticksData.Step);
			var valuesText = new List<decimal>();

			for (var i = ticksData.Max; i >= ticksData.Min; i -= ticksData.Step)
			{
				valuesText.Add(i);
			}

			var tickLabelsFontSize = ScaleFont(tickLabelsMaxFontSize);
			var verticalLabelFont = new Font(fontName, tickLabelsFontSize);

			var axisValueMaxTextWidth = 0f;
			var axisValueMaxTextHeight = 0f;

			foreach (var v in valuesText)
			{
				var textSize = g.MeasureString(string.Format(numberFormat, v), verticalLabelFont);

				axisValueMaxTextWidth = Math.Max(textSize.Width, axisValueMaxTextWidth);

				axisValueMaxTextHeight = Math.Max(textSize.Height, axisValueMaxTextHeight);

			}

			return new AxisRangeInfo(ticksData.Min, ticksData.Max, ticksData.Step, max, valuesText, axisValueMaxTextWidth, axisValueMaxTextHeight);
		}

		/// <summary>
		/// Linear axes choose a "nice" step. The raw step range / factor is split into a power of
		/// ten (scale) and a mantissa. A mantissa rounding up above 5 becomes 10, one rounding up
		/// to 4 or 5 becomes 5, and others round up to the next 0.5. Ends snap outward to multiples
		/// of the step. For example, 3..87 with factor 10 gives a mantissa of 8.4, so the step is
		/// 10, the axis runs 0..90, and there are 9 divisions. With g null, the tick list stays
		/// empty and the text sizes stay 0.
		/// </summary>
		protected AxisRangeInfo CalculateAxisData(double min, double max, int maxAxisDivisionFactor, bool log, bool tightScaling, Graphics g)
		{
			if (log)
			{
				return CalculateLogAxisData(min, max, maxAxisDivisionFactor, tightScaling, g);
			}

			// A zero-width range would give a zero step and scale, so it is widened by ±10% of the
			// value, or to -1..1 when the value is 0.
			if (max == min)
			{
				if (max != 0)
				{
					var delta = Math.Abs(max) * 0.1;
					max = max + delta;
					min = min - delta;
				}
				else
				{
					min = -1;
					max = 1;
				}
			}

			var range = new decimal(max - min);
			decimal axisStep = Math.Abs(range / maxAxisDivisionFactor);
			decimal scale = GetDecimalScale((double)axisStep);
			axisStep = range / scale / maxAxisDivisionFactor;

			var roundedStep = Math.Ceiling(axisStep);

			if (roundedStep > 5)
			{
				axisStep = 10;
			}
			else if (roundedStep >= 4)
			{
				axisStep = 5;
			}
			else
			{
				axisStep = Math.Ceiling(axisStep / 0.5m) * 0.5m;
			}

			axisStep = axisStep * scale;

			var stepValue = (double)axisStep;
			decimal minValue = (decimal)Math.Floor(min / stepValue) * axisStep;
			decimal maxValue = (decimal)Math.Ceiling(max / stepValue) * axisStep;
			var divisions = (int)Math.Ceiling((maxValue - minValue) / axisStep);

			var valuesText = new List<decimal>();

			var tickLabelsFontSize = ScaleFont(tickLabelsMaxFontSize);

			var verticalLabelFont = new Font(fontName, tickLabelsFontSize);

			var axisValueMaxTextWidth = 0f;
			var axisValueMaxTextHeight = 0f;

			if (g != null)
			{
				var tickValue = maxValue;
				for (int i = 0; i <= divisions; i++)
				{
					valuesText.Add(tickValue);

					var textSize = g.MeasureString(string.Format(numberFormat, tickValue), verticalLabelFont);

					axisValueMaxTextWidth = Math.Max(textSize.Width, axisValueMaxTextWidth);

					axisValueMaxTextHeight = Math.Max(textSize.Height, axisValueMaxTextHeight);

					tickValue -= axisStep;
				}
			}

			return new AxisRangeInfo(minValue, maxValue, axisStep, divisions, valuesText, axisValueMaxTextWidth, axisValueMaxTextHeight);
		}

		/// <summary>
		/// Uses the same step selection, but a zero range at 0 widens only to ±0.1. With
		/// tightScaling, the exact data ends stay as the first and last ticks, and the inner ticks
		/// fall on multiples of the step. Otherwise the ends snap outward. Divisions is reported as
		/// -1. g must not be null, because measureValue calls it on every tick.
		/// </summary>
		protected AxisRangeInfo CalculateAxisData1(double min, double max, int maxAxisDivisionFactor, bool log, bool tightScaling, Graphics g)
		{
			if (log)
			{
				return CalculateLogAxisData(min, max, maxAxisDivisionFactor, tightScaling, g);
			}

			if (max == min)
			{
				var delta = Math.Abs(max) * 0.1;
				if (max == 0)
				{
					delta = 0.1;
				}
				max = max + delta;
				min = min - delta;
			}

			decimal maxValue = new decimal(max);
			decimal minValue = new decimal(min);

			var range = maxValue - minValue;
			decimal axisStep = Math.Abs(range / maxAxisDivisionFactor);
			decimal scale = GetDecimalScale((double)axisStep);
			axisStep = range / scale / maxAxisDivisionFactor;

			var roundedStep = Math.Ceiling(axisStep);

			if (roundedStep > 5)
			{
				axisStep = 10;
			}
			else if (roundedStep >= 4)
			{
				axisStep = 5;
			}
			else
			{
				axisStep = Math.Ceiling(axisStep / 0.5m) * 0.5m;
			}

			axisStep = axisStep * scale;

			var tickLabelsFontSize = ScaleFont(tickLabelsMaxFontSize);

			var verticalLabelFont = new Font(fontName, tickLabelsFontSize);

			var axisValueMaxTextHeight = 0f;
			var axisValueMaxTextWidth = 0f;

			RangeCallback measureValue = o =>
			{
				var textSize = g.MeasureString(string.Format(numberFormat, o), verticalLabelFont);

				axisValueMaxTextWidth = Math.Max(textSize.Width, axisValueMaxTextWidth);

				axisValueMaxTextHeight = Math.Max(textSize.Height, axisValueMaxTextHeight);
			};

			var valuesText = new List<decimal>();

			decimal firstTick;
			if (tightScaling)
			{
				firstTick = Math.Ceiling(minValue / axisStep) * axisStep;
			}
			else
			{
				// Tight example: 3..87 with step 10 collects 3, 10, 20, …, 80, 87. Non-tight gives
				// 0..90 and collects 0, 10, …, 80, 90. Either list is then reversed to run from
				// top to bottom like the other axis methods.
				maxValue = Math.Ceiling(maxValue / axisStep) * axisStep;
				minValue = Math.Floor(minValue / axisStep) * axisStep;
				firstTick = minValue;
			}

			if (minValue != firstTick)
			{
				valuesText.Add(minValue);
				measureValue(minValue);
			}

			for (var tickValue = firstTick; tickValue < maxValue; tickValue += axisStep)
			{
				valuesText.Add(tickValue);
				measureValue(tickValue);
			}

			valuesText.Add(maxValue);
			measureValue(maxValue);

			valuesText.Reverse();

			return new AxisRangeInfo(minValue, maxValue, axisStep, -1, valuesText, axisValueMaxTextWidth, axisValueMaxTextHeight);
		}

		/// <summary>
		/// Here min and max are base-10 exponents. The axis spans from the power of ten at or below
		/// 10^min to one decade above the decade holding 10^max. For example, min 0.5 and max 2.3
		/// (about 3.16 and 199.5) give 1..1000 with 3 divisions and ticks 1000, 100, 10, 1. Even
		/// max 2 gives 1000.
		/// </summary>
		protected AxisRangeInfo CalculateLogAxisData(double min, double max, int maxAxisDivisionFactor, bool tightScaling, Graphics g)
		{
			var minValue = Math.Pow(10, min);
			var maxValue = Math.Pow(10, max);

			var axisMin = GetDecimalScale(minValue);
			var axisMax = 10 * GetDecimalScale(maxValue);

			var minEffective = new decimal(Math.Log10((double)axisMin));
			var maxEffective = new decimal(Math.Log10((double)axisMax));

			var divisions = (int)(maxEffective - minEffective);
			var logBase = 10;

			var valuesText = new List<decimal>();

			var tickValue = axisMax;
			for (int i = 0; i <= divisions; i++)
			{
				valuesText.Add(tickValue);
				tickValue = tickValue / logBase;
			}

			// Tight scaling drops each outer decade the data does not reach and puts the exact
			// data ends in place of the first and last ticks. In the example above, the axis
			// becomes 10..100 with 2 divisions and ticks 199.5…, 100, 10, 3.16…, and the effective
			// range is the raw exponents. If both decades are dropped and nothing is left, only
			// the two data ends remain.
			if (tightScaling)
			{
				if ((double)axisMin < minValue)
				{
					axisMin = axisMin * 10;
					divisions--;
				}

				if ((double)axisMax > maxValue)
				{
					axisMax = axisMax / 10;
					divisions--;
				}

				if (divisions >= 0)
				{
					divisions++;
					valuesText[0] = new decimal(maxValue);
					valuesText[valuesText.Count - 1] = new decimal(minValue);
				}
				else
				{
					divisions = 0;
					valuesText = new List<decimal> { new decimal(maxValue), new decimal(minValue) };
				}

				minEffective = new decimal(min);
				maxEffective = new decimal(max);
			}

			var tickLabelsFontSize = ScaleFont(tickLabelsMaxFontSize);

			var verticalLabelFont = new Font(fontName, tickLabelsFontSize);

			var axisValueMaxTextWidth = 0f;
			var axisValueMaxTextHeight = 0f;

			if (g != null)
			{
				foreach (var v in valuesText)
				{
					var textSize = g.MeasureString(string.Format(numberFormat, v), verticalLabelFont);

					axisValueMaxTextWidth = Math.Max(textSize.Width, axisValueMaxTextWidth);

					axisValueMaxTextHeight = Math.Max(textSize.Height, axisValueMaxTextHeight);
				}
			}

			var info = new AxisRangeInfo(axisMin, axisMax, new decimal(logBase), divisions, valuesText, axisValueMaxTextWidth, axisValueMaxTextHeight);
			info.MinEffective = minEffective;
			info.MaxEffective = maxEffective;

			return info;
		}

		/// <summary>
		/// Largest power of ten not above |number|: 8.4 gives 1, 0.23 gives 0.1 and 250 gives 100.
		/// Zero gives log10 = −∞ and so a scale of 0.
		/// </summary>
		public static decimal GetDecimalScale(double number)
		{
			var exp = Math.Log10(Math.Abs(number));
			return (decimal)Math.Pow(10, Math.Floor(exp));
		}

		#endregion

		#region IDisposable Members

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// The default size is 832 × 504. SuspendLayout and ResumeLayout(false) apply these
		/// properties without forcing an immediate layout pass.
		/// </summary>
		private void InitializeComponent()
		{
			SuspendLayout();
			// ChartBase
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Name = "ChartBase";
			Size = new Size(832, 504);
			ResumeLayout(false);
		}

		#endregion



		#region Nested classes

		/// <summary>
		/// Horizontal space to the left of the plot, from the plot edge outward: tick mark, tick
		/// margin, tick labels, tick margin, axis-label margin, rotated axis label, axis-label
		/// margin. With a label width of 16, a label margin of 15, tick text 40 wide, a tick margin
		/// of 1 and a 4 px mark, the total is 92 and the axis label starts 77 px left of the plot.
		/// </summary>
		protected class VerticalAxisAligmentData
		{
			private readonly int tickMarkSize;

			public VerticalAxisAligmentData(int tickMarkSize)
			{
				this.tickMarkSize = tickMarkSize;
			}

			public int TickLabelMargin { get; set; }
			public int TickLabelMaxWidth { get; set; }
			public int TickLabelFontSize { get; set; }
			public int AxisLabelWidth { get; set; }
			public int AxisLabelMargin { get; set; }
			public int AxisLabelFontSize { get; set; }

			public int GetTotalSpaceNeeded()
			{
				return AxisLabelWidth + AxisLabelMargin * 2 + TickLabelMaxWidth + TickLabelMargin * 2 + tickMarkSize;
			}

			/// <summary>
			/// Offset left of the plot at which a tick label of the given width starts so that its
			/// right end is TickLabelMargin beyond the tick mark.
			/// </summary>
			public int GetTickLabelPosition(int tickTextWidth)
			{
				return TickLabelMargin + tickTextWidth + tickMarkSize;
			}

			public int GetAxisLabelPosition()
			{
				return AxisLabelWidth + AxisLabelMargin + TickLabelMaxWidth + TickLabelMargin * 2 + tickMarkSize;
			}
		}

		/// <summary>
		/// Vertical space below the plot, stacked the same way as the vertical layout but using
		/// text heights; GetAxisLabelPosition is the offset from the plot's bottom edge to the top
		/// of the axis label.
		/// </summary>
		protected class HorizontalAxisAligmentData
		{
			private readonly int tickMarkSize;

			public HorizontalAxisAligmentData(int tickMarkSize)
			{
				this.tickMarkSize = tickMarkSize;
			}

			public int TickLabelMargin { get; set; }
			public int TickLabelMaxHeight { get; set; }
			public int TickLabelFontSize { get; set; }
			public int AxisLabelHeight { get; set; }
			public int AxisLabelMargin { get; set; }
			public int AxisLabelFontSize { get; set; }

			public int GetTotalSpaceNeeded()
			{
				return TickLabelMargin * 2 + TickLabelMaxHeight + AxisLabelHeight + AxisLabelMargin * 2 + tickMarkSize;
			}

			public int GetTickLabelPosition()
			{
				return TickLabelMargin + tickMarkSize;
			}

			public int GetAxisLabelPosition()
			{
				return tickMarkSize + TickLabelMargin * 2 + TickLabelMaxHeight + AxisLabelMargin;
			}
		}

		/// <summary>
		/// The total reserves the title margin above and below the title. With no title the margin
		/// is 0, so only the 5% of control height is reserved.
		/// </summary>
		protected class ChartTitleAligmentData
		{
			public int TitleHeight { get; set; }
			public int TitleWidth { get; set; }
			public int TitleMargin { get; set; }
			public int FontSize { get; set; }

			public int GetTotalSpaceNeeded()
			{
				return TitleMargin * 2 + TitleHeight;
			}
		}

		#endregion

		/// <summary>
		/// Lets CalculateAxisData1 measure each tick value with one shared closure that updates the
		/// running widest and tallest text sizes.
		/// </summary>
		private delegate void RangeCallback(object o);
	}

}
