/*
 * Links a data table panel with a line chart so that a click in either one puts the chart marker
 * on the same point, and raises MeasurementDataChaged whenever the table's current cell moves. The
 * constructor wires the table events, and the Chart setter wires the chart's click event. A chart
 * click maps the point index to a row and the series index to a column, scrolls the table there,
 * then reuses the table-click handler, which undoes that column offset.
 */
using System;
using System.Collections.Generic;
using Elvadex.Common.Gui;
using Elvadex.Gui.Charting;
using Elvadex.MeasurementLogic;
using Elvadex.Common.Data;

namespace Elvadex.MeasurementModules.Gui.Charting
{
	public partial class ChartControlPanel
	{
		public event DataChangedHandler MeasurementDataChaged;

		public ChartControlPanel()
		{
			InitializeComponent();
        	DataTablePanel.DataTable.Table.CurrentCellChanged += new EventHandler<EventArgs>(DataTablePanel_CurrentCellChanged);
			DataTablePanel.DataTable.Table.KeyUp += new System.Windows.Input.KeyEventHandler(Table_KeyUp);
			DataTablePanel.DataTable.CellMouseLeftButtonUp += new DataGridCellClickHandler(DataTableControl_CellMouseLeftButtonUp);
			DataTablePanel.DataTableControl.RemoveContextMenu();
		}

		void Table_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
		}
        void DataTablePanel_CurrentCellChanged(object sender, EventArgs e)
        {
            OnMeasurementDataChaged();
        }

        #region Public Members
        public List<XYDataSeries> Data
		{
			get { return DataTablePanel.Data; }
			set { DataTablePanel.Data = value; }
		}

		public Elvadex.Common.Gui.XYSeriesDataTable DataTable
		{
			get {return DataTablePanel.DataTable;}
		}

		public bool IsDataTableReadOnly
		{
			get {return DataTablePanel.DataTable.IsAmplitudesReadOnly;}
			set {DataTablePanel.DataTable.IsAmplitudesReadOnly = value;}
		}

		LineChart _chart = null;
		public LineChart Chart
		{
			get {return _chart;}
			set
			{
				_chart = value;
				// Removing before adding keeps the handler from being attached twice when the same
				// chart is assigned again.
				_chart.ChartItemClickedMouseClicked -= _lineChart_ChartItemClickedMouseClicked;
				_chart.ChartItemClickedMouseClicked += new ChartItemClickedHandler(_lineChart_ChartItemClickedMouseClicked);
			}
		}

		#endregion

		private void _lineChart_ChartItemClickedMouseClicked(PointInfo o)
		{
			// Column 0 holds x values, so series 0 sits in column 1; for example, PointIndex 4 and
			// SeriesIndex 0 give row 4, column 1.
			CellInfo selectedCell = new CellInfo(o.PointIndex, o.SeriesIndex + 1);
			DataGridUtils.ScrollToCell(DataTablePanel.DataTable.Table, selectedCell.RowIndex, selectedCell.ColumnIndex);
			
			HandleDataTableCellClick(selectedCell);
		}

		void DataTableControl_CellMouseLeftButtonUp(CellInfo o)
		{
			HandleDataTableCellClick(o);
		}

		void HandleDataTableCellClick(CellInfo o)
		{
			int xIndex = o.RowIndex;
			int yIndex = o.ColumnIndex;

			// With no chart assigned, a click has no effect.
			if (Chart != null)
			{
				//Because series data is one column right of the x-axis column index...
				yIndex = o.ColumnIndex - 1;

				Chart.SetMarker(yIndex, xIndex);
				Chart.Refresh();
			}
		}

		protected virtual void OnMeasurementDataChaged()
		{
			// Copying to a local means a subscriber removed between the null check and the call
			// cannot cause a null invocation.
			DataChangedHandler h = MeasurementDataChaged;
			if (h != null)
				h();
		}
	}
}
