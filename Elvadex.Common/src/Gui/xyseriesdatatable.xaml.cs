/*
 * Shows a list of XY series in a WPF DataGrid: one X column shared by all series, taken from the
 * first series, then one Y column per series. FillTable rebuilds the columns and row objects
 * whenever Data or a format string is set. Each row holds cell objects that read and write the
 * series by row index, so grid edits land directly in the series. Context-menu handlers insert or
 * delete points in every series and in the row list, then ReindexRowsAndRefresh renumbers the
 * cells to match list positions. Edit-ending checks record non-numeric entries for HasError.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Elvadex.Common.Algo;
using Elvadex.Common.Data;

namespace Elvadex.Common.Gui
{
    /// <summary>
    /// Interaction logic for XYSeriesDataTable.xaml
    /// </summary>
    public partial class XYSeriesDataTable : UserControl
    {
        /// <summary>
        /// Same list reference that Data returns; InsertRow and DeleteMenuItem_OnClick change it in
        /// place, so the caller's list sees added and removed points.
        /// </summary>
        private List<XYDataSeries> data;

        /// <summary>
        /// Both read-only flags are read only when FillTable builds columns, so a change shows
        /// after the next Data or format assignment.
        /// </summary>
        public bool IsFrequencyReadOnly { get; set; } = true;
        public bool IsAmplitudesReadOnly { get; set; } = true;

        public event DataGridCellClickHandler CellMouseLeftButtonUp;
        public event RoutedEventHandler EditingCellLostFocus;
        public event DataChangedHandler<string> DomainUnitChanged;

        /// <summary>
        /// Both formats go into the column bindings' StringFormat; setting either property rebuilds
        /// the whole table.
        /// </summary>
        private string _xValueStringFormat = "G17";
        private string _yValueStringFormat = "0.###";

        /// <summary>
        /// Keys are "columnHash;rowHash" for cells whose last committed text did not parse as a
        /// double; duplicates are not added.
        /// </summary>
        private List<String> _errors = new List<string>();

        public XYSeriesDataTable()
        {
            InitializeComponent();
            FontSize = 11;
            DataTableControl.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
        }

        public string XValueStringFormat
        {
            get { return _xValueStringFormat; }
            set
            {
                _xValueStringFormat = value;
                // FillTable tolerates null data: it clears the columns and returns, so setting a
                // format before Data is harmless.
                FillTable(data);
            }
        }
        public string YValueStringFormat
        {
            get { return _yValueStringFormat; }
            set
            {
                _yValueStringFormat = value;
                FillTable(data);
            }
        }
        
        public bool CopyToClipboardDisabled
        {
            get { return DataTableControl.ClipboardCopyMode == DataGridClipboardCopyMode.None; }
            set
            {
                // Turning the flag off restores IncludeHeader, the mode set in the constructor,
                // not whatever mode was in effect before.
                DataTableControl.ClipboardCopyMode = value
                    ? DataGridClipboardCopyMode.None
                    : DataGridClipboardCopyMode.IncludeHeader;
            }
        }

        public void RemoveContextMenu()
        {
            DataTableControl.ContextMenu = null;
        }

        public string XAxisUnit { get; set; }
        public bool EnableDomainUnitSelector { get; set; }

        public DataGrid Table => DataTableControl;

        public List<XYDataSeries> Data
        {
            get => data;
            set
            {
                data = value;
                FillTable(value);
            }
        }

        /// <summary>
        /// Write-only: every column is first reset to the standard style, so an out-of-range value
        /// such as -1 clears any highlight without setting a new one.
        /// </summary>
        public int HighlightedColumn
        {
            set
            {
                foreach (var column in DataTableControl.Columns)
                {
                    column.CellStyle = (Style)FindResource("DataGridStandardCellStyle");
                }

                if (DataTableControl.Columns.Count <= value || value < 0) return;
                DataTableControl.Columns[value].CellStyle = (Style)FindResource("DataGridHighlightedCellStyle");
            }
        }

        public DataGridSelectionUnit SelectionUnit
        {
            get => DataTableControl.SelectionUnit;
            set => DataTableControl.SelectionUnit = value;
        }

        /// <summary>
        /// Builds one row object per point of the first series, with cells array length Count+1.
        /// Example: three series of five points give cells[0]=X, [1]=Y of series 0, [2] and [3] for
        /// the others, bound as "Cells[0].Value" to "Cells[3].Value".
        /// </summary>
        private void FillTable(List<XYDataSeries> seriesCollection)
        {
            DataTableControl.Columns.Clear();

            // Columns are cleared before this check, so empty or null input leaves an empty grid
            // rather than stale columns.
            if (seriesCollection == null || seriesCollection.Count == 0 || seriesCollection[0] == null) return;

            var unit = seriesCollection[0].XUnit;

            // Frequency X units replace the first series' label with "f" as the header name.
            XName = seriesCollection[0].XLabel;
            var isFreqUnit = FrequencyMagnitude.IsFrequencyUnit(seriesCollection[0].XUnit);
            if (isFreqUnit)
            {
                XName = "f";
            }

            // A set XAxisUnit overrides the first series' unit and is written into every series'
            // XUnit below.
            if (XAxisUnit != null)
            {
                unit = XAxisUnit;
            }

            var rows = new List<DataGridUtils.DataGridRow>();

            var i = 0;
            foreach (var series in seriesCollection)
            {
                // Skipped entries do not advance i, so the next series takes the next free cell
                // slot and the last slot stays null.
                if (series == null) continue;
                series.XUnit = unit;
                if(isFreqUnit)
                {
                    // Removing before adding keeps repeated FillTable calls from stacking
                    // duplicate subscriptions on the same series.
                    series.xUnitChangeHandler -= Series_FrequencyUnitChangeHandler;
                    series.xUnitChangeHandler += Series_FrequencyUnitChangeHandler;
                }
                
                // A missing Y unit is shown as "1" in the header.
                var yUnit = string.IsNullOrEmpty(series.YUnit) ? "1" : series.YUnit;

                if (i == 0)
                {
                    for (var j = 0; j < series.Count; j++)
                    {
                        var cells = new DataGridUtils.IDataGridCell[seriesCollection.Count + 1];
                        // The X cell gets the whole collection because editing X writes the value
                        // into every series.
                        cells[i] = new XDataGridCell(seriesCollection, j);
                        cells[i + 1] = new YDataGridCell(series, j);

                        rows.Add(new DataGridUtils.DataGridRow(cells, j));
                    }
                    if (isFreqUnit && EnableDomainUnitSelector)
                    {
                        // The header carries a unit ComboBox; picking a unit sets XUnit on every
                        // series, which fires their unit-change handlers, then raises
                        // DomainUnitChanged.
                        DataTableControl.Columns.Add(CreateColumn(CreateColumnHeader(Enum.GetNames(typeof(FrequencyUnit)), series.XUnit, (sender,args) =>
                        {
                            var item = ((ComboBox) sender).SelectedItem;
                            string unit;
                            // Items are added as plain strings in CreateColumnHeader, but both
                            // item kinds are handled.
                            if (item is ComboBoxItem cbitem)
                                unit = (string)cbitem.Content;
                            else
                                unit = (string)item;

                            foreach (var s in seriesCollection)
                            {
                                s.XUnit = unit;
                            }
                            DomainUnitChanged?.Invoke(unit);
                        }), $"Cells[{i.ToString()}].Value", IsFrequencyReadOnly, _xValueStringFormat));
                    }
                    else
                    {
                        DataTableControl.Columns.Add(CreateColumn(CreateColumnHeader(series.XUnit), 
                        $"Cells[{i.ToString()}].Value", IsFrequencyReadOnly, _xValueStringFormat));
                    }
                    DataTableControl.Columns.Add(CreateColumn(series.Name + " [" + yUnit + "]", $"Cells[{(i + 1).ToString()}].Value", IsAmplitudesReadOnly, _yValueStringFormat));
                    i += 2;
                    continue;
                }
                
                // A shorter later series throws; a longer one only has its first rows.Count points
                // shown, and the series itself is left unchanged.
                if (series.Count < rows.Count) throw new IndexOutOfRangeException("All table data columns have to have same number of rows.");
                if (series.Count > rows.Count) MessageBox.Show("Trimming the " + series.Name + " series to fit the table.");
                for (var j = 0; j < rows.Count; j++)
                {
                    rows[j].Cells[i] = new YDataGridCell(series, j);
                }

                DataTableControl.Columns.Add(CreateColumn(series.Name + " [" + yUnit + "]", $"Cells[{i.ToString()}].Value", IsAmplitudesReadOnly, _yValueStringFormat));
                i++;
            }

            foreach (var column in DataTableControl.Columns)
            {
                column.CellStyle = (Style)FindResource("DataGridStandardCellStyle");
            }

            // ItemsSource is assigned only after all columns exist, so bindings resolve against
            // the finished column set.
            DataTableControl.ItemsSource = rows;
        }

        private string CreateColumnHeader(string unit)
        {
            // A null unit gives the bare name with no brackets.
            if (unit == null) return XName;
            return XName + " [" + unit + "]";
        }

        /// <summary>
        /// Entries equal to "NA" are skipped. SelectedItem is set before the handler is attached,
        /// so the initial selection does not trigger a unit change.
        /// </summary>
        private object CreateColumnHeader(string[] units, string selected, SelectionChangedEventHandler selectionChangedEventHandler)
        {
            UnitEditingDataGridColumnHeader element = new UnitEditingDataGridColumnHeader();
            element.UnitCombobox.Items.Clear();
            foreach (var unit in units)
            {
                if(!unit.Equals("NA"))
                    element.UnitCombobox.Items.Add(unit);
            }
            element.UnitCombobox.SelectedItem = selected;
            element.UnitCombobox.SelectionChanged += selectionChangedEventHandler;
            element.LabelText.Content = XName;
            return element;
        }

        public string XName { get; set; }

        /// <summary>
        /// Dispatcher.Invoke runs the update on the UI thread, so series may raise the unit change
        /// from any thread. A plain string header is rebuilt with the new unit; a selector header
        /// just gets its ComboBox text.
        /// </summary>
        private void Series_FrequencyUnitChangeHandler(string value)
        {
            Dispatcher.Invoke(() =>
            {
                if (DataTableControl.Columns.Count > 0)
                {
                    if (DataTableControl.Columns[0].Header is string)
                    {
                        DataTableControl.Columns[0].Header = CreateColumnHeader(value);
                    }
                    else if (DataTableControl.Columns[0].Header is UnitEditingDataGridColumnHeader)
                    {
                        ((UnitEditingDataGridColumnHeader)DataTableControl.Columns[0].Header).UnitCombobox.Text = value;
                    }
                }
                
                // Refresh makes the grid re-read cell values, which may now be shown in the new
                // unit.
                DataTableControl.Items.Refresh();
            });
        }

        /// <summary>
        /// Editable columns bind TwoWay with ValidatesOnExceptions. Exceptions thrown by the cell
        /// Value setters, such as an out-of-order X, therefore show as validation errors on the
        /// cell instead of propagating. Because Value is typed object, the edited text reaches the
        /// setters as a string.
        /// </summary>
        private DataGridTextColumn CreateColumn(object header, string path, bool isReadOnly, string stringFormat)
        {
            var column = new DataGridTextColumn
            {
                Header = header,
                IsReadOnly = isReadOnly,
            };

            var binding = new Binding(path);
            binding.ConverterCulture = CultureInfo.CurrentCulture;
            binding.StringFormat = stringFormat;
            if (!isReadOnly)
            {
                binding.ValidatesOnExceptions = true;
                binding.Mode = BindingMode.TwoWay;
                binding.NotifyOnValidationError = true;
            }
            
            column.HeaderStyle = (Style)FindResource("DataGridColumnHeaderCenteredStyle");
            column.CellStyle = (Style)FindResource("DataGridStandardCellStyle");
            column.Binding = binding;
            // Reordering is blocked because DisplayIndex serves as the cell position in
            // InterpolateData and click reporting.
            column.CanUserReorder = false;
            return column;
        }

        private void DataTable_OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            var textBox = e.EditingElement as TextBox;
            if (textBox == null) return;
            // A cleared cell is refilled from its neighbours: column 0 gets CalculateX, and Y
            // columns get the interpolated value, which is NaN for series with fewer than 3
            // points.
            if (string.IsNullOrEmpty(textBox.Text)) textBox.Text = Common.IO.Utils.DoubleToString(InterpolateData(e.Row.GetIndex(), e.Column.DisplayIndex));
            // Unsubscribing first keeps one LostFocus handler per editing TextBox across repeated
            // edits.
            textBox.LostFocus -= editedTextbox_LostFocus;
            textBox.LostFocus += editedTextbox_LostFocus;

            var txtIsNotNumeric = !double.TryParse(textBox.Text, out double _);

            // Entries are added on a parse failure and removed once the same column and row commit
            // a number.
            var errorRef = e.Column.GetHashCode() + ";" + e.Row.GetHashCode();

            if (txtIsNotNumeric)
            {
                if (!_errors.Contains(errorRef))
                {
                    _errors.Add(errorRef);
                }
            }
            else
            {
                _errors.Remove(errorRef);
            }

        }

        public bool HasError => _errors.Count > 0;

        private void InsertBeforeMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // CommitEdit pushes any pending edit into the series before rows shift. SelectedIndex
            // is -1 with no selection, so both Insert Before and Insert After then insert at row
            // 0.
            DataTableControl.CommitEdit();
            var irow = DataTableControl.SelectedIndex;
            irow = Math.Max(0, irow);
            InsertRow(irow);
        }

        private void InsertAfterMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            DataTableControl.CommitEdit();
            var irow = DataTableControl.SelectedIndex + 1;
            irow = Math.Max(0, irow);
            InsertRow(irow);
        }

        private void InsertRow(int irow)
        {
            // With no series at all, a new series is created so the inserted row has somewhere to
            // live.
            if (data.Count == 0) data.Add(new XYDataSeries(null));

            var cells = new DataGridUtils.IDataGridCell[data.Count + 1];
            var j = 0;
            cells[j] = new XDataGridCell(data, irow);
            foreach (var series in data)
            {
                // Every series gets a new point at irow, and its X comes from CalculateX, which
                // already sees the grown first series. Example: X [10, 20, 30] with an insert at 1
                // becomes [10, new, 20, 30], and the new X is (20+10)/2 = 15.
                series.Insert(0, 0, irow);
                series.SetX(irow, CalculateX(irow));
                cells[++j] = new YDataGridCell(series, irow);
            }

            var items = (List<DataGridUtils.DataGridRow>)DataTableControl.ItemsSource;
            if (items == null) DataTableControl.ItemsSource = items = new List<DataGridUtils.DataGridRow>();
            // Only the new row is placed here; ReindexRowsAndRefresh then renumbers the Irow of
            // every cell after it.
            items.Insert(irow, new DataGridUtils.DataGridRow(cells, irow));

            ReindexRowsAndRefresh();
        }

        /// <summary>
        /// Row 0 copies the next X and the last row copies the previous X. A middle row takes the
        /// mean of its neighbours. With 1 point, or 2 points at a middle index, the result is 0.
        /// </summary>
        private decimal CalculateX(int row)
        {
            var series = data[0];

            if (row == 0 && series.Count > 1)
                return series.GetX(1);

            if (row == series.Count - 1 && series.Count > 1)
                return series.GetX(series.Count - 2);

            if (series.Count > 2)
                return (series.GetX(row + 1) + series.GetX(row - 1)) / 2;

            return 0;
        }

        private void DeleteMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            DataTableControl.CommitEdit();
            var selectedRows = new List<int>();
            foreach (DataGridUtils.DataGridRow row in DataTableControl.SelectedItems)
            {
                selectedRows.Add(row.Index);
            }
            selectedRows.Sort();

            var items = (List<DataGridUtils.DataGridRow>)DataTableControl.ItemsSource;
            // Removing from the highest index down keeps the lower indexes valid. Example: with
            // rows 1 and 3 selected, row 3 is removed first, then row 1.
            for (var j = selectedRows.Count - 1; j >= 0; j--)
            {
                items.RemoveAt(selectedRows[j]);
                foreach (var series in data)
                {
                    series.Remove(selectedRows[j]);
                }
            }

            ReindexRowsAndRefresh();
        }

        /// <summary>
        /// Rewrites each X and Y cell's Irow to its list position, so the cells read and write the
        /// right point after inserts and deletes.
        /// </summary>
        private void ReindexRowsAndRefresh()
        {
            var rows = (List<DataGridUtils.DataGridRow>)DataTableControl.ItemsSource;
            for (var i = 0; i < rows.Count; i++)
            {
                for (var j = 0; j < rows[i].Cells.Length; j++)
                {
                    var cell = rows[i].Cells[j];
                    if (cell is XDataGridCell)
                    {
                        ((XDataGridCell)cell).Irow = i;
                        continue;
                    }
                    if (cell is YDataGridCell)
                    {
                        ((YDataGridCell)cell).Irow = i;
                    }
                }
            }
            DataTableControl.ItemsSource = rows;
            try
            {
                DataTableControl.Items.Refresh();
            }
            catch { }
        }

        private void ContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            // Delete is enabled only when at least one row is selected.
            MenuItemDeleteRow.IsEnabled = DataTableControl.SelectedItems.Count > 0;
        }

        /// <summary>
        /// The value is worked out on the straight line through the neighbouring points. The column
        /// index minus 1 picks the series, so this fits column 1 but not any later Y column in the
        /// grid; the X column takes the X that CalculateX gives. Fewer than 3 points gives NaN.
        /// </summary>
        private double InterpolateData(int row, int col)
        {
            if (col < 1) return (double)CalculateX(row);
            var series = data[col - 1];
            if (series.Count < 3) return double.NaN;
            decimal x1, x2, y1, x3, y3;
            // Row 0 uses points 1 and 2 and evaluates at point 0's X, extrapolating backwards.
            if (row < 1)
            {
                x1 = series.GetX(0);
                x2 = series.GetX(row + 1);
                y1 = series.GetY(row + 1);
                x3 = series.GetX(row + 2);
                y3 = series.GetY(row + 2);
            }
            else if (row >= series.Count - 1)
            {
                // The last row, or any row past it, uses points Count-3 and Count-2, evaluated at
                // the last point's X.
                x1 = series.GetX(series.Count - 1);
                x2 = series.GetX(series.Count - 3);
                y1 = series.GetY(series.Count - 3);
                x3 = series.GetX(series.Count - 2);
                y3 = series.GetY(series.Count - 2);
            }
            else
            {
                // A middle row uses its two direct neighbours, evaluated at its own X.
                x1 = series.GetX(row);
                x2 = series.GetX(row - 1);
                y1 = series.GetY(row - 1);
                x3 = series.GetX(row + 1);
                y3 = series.GetY(row + 1);
            }
            var interpolation = new Line((double)x2, (double)x3, (double)y1, (double)y3);
            return interpolation.ComputeY((double)x1);
        }

        private void editedTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            OnEditingCellLostFocus(e);
        }

        protected virtual void OnEditingCellLostFocus(RoutedEventArgs e)
        {
            // Sent with the control itself as sender, not the TextBox.
            EditingCellLostFocus?.Invoke(this, e);
        }

        private void DataTable_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // With no subscriber, the visual-tree walk is skipped entirely.
            if (CellMouseLeftButtonUp == null) return;
            var info = GetClickedCellInfo(e.OriginalSource);
            if (info != null) CellMouseLeftButtonUp(info);
        }

        private CellInfo GetClickedCellInfo(object originalEventSource)
        {
            var temp = (DependencyObject)originalEventSource;
            // Walks up from the clicked element to the nearest cell or column header; header
            // clicks and clicks outside any cell return null.
            while (temp != null && !(temp is DataGridCell) && !(temp is DataGridColumnHeader))
            {
                temp = VisualTreeHelper.GetParent(temp);
            }

            if (temp == null) return null;

            if (temp is DataGridCell)
            {
                var columnIndex = (temp as DataGridCell).Column.DisplayIndex;
                while (temp != null && !(temp is DataGridRow))
                {
                    temp = VisualTreeHelper.GetParent(temp);
                }
                // The column comes from DisplayIndex, and the row comes from
                // DataGridUtils.GetTableRowIndex on the enclosing row container.
                return new CellInfo(DataGridUtils.GetTableRowIndex(temp as DataGridRow), columnIndex);
            }

            return null;
        }

        private class XDataGridCell : DataGridUtils.IDataGridCell
        {
            private int irow;
            private readonly List<XYDataSeries> seriesCollection;

            public XDataGridCell(List<XYDataSeries> seriesCollection, int irow)
            {
                this.seriesCollection = seriesCollection;
                this.irow = irow;
            }

            public object Value
            {
                // X is always read from the first series; the others are expected to hold the same
                // X per row.
                get { return seriesCollection[0].GetX(irow); }
                set
                {
                    // Only string input is acted on; other values are ignored without error.
                    if (value is string)
                    {
                        // NumberStyles.Any with the current culture accepts signs, group
                        // separators and currency symbols. A parse failure throws, and the binding
                        // shows it as a validation error.
                        var val = decimal.Parse((string)value, NumberStyles.Any);
                        if (irow > 0 && val < seriesCollection[0].GetX(irow - 1))
                            throw new ArgumentOutOfRangeException("Entered frequency must be greater or equal than the previous frequency");
                        // X must stay non-decreasing. A next X of exactly 0, as left by an
                        // inserted point, is not treated as an upper bound. Example: with [10, 20,
                        // 30], setting row 1 to 35 throws, while 25 is stored in every series.
                        if (irow < seriesCollection[0].Count - 1 && val > seriesCollection[0].GetX(irow + 1) && seriesCollection[0].GetX(irow + 1) != 0.0M)
                            throw new ArgumentOutOfRangeException("Entered frequency must be smaller or equal than the next frequency");
                        foreach (var series in seriesCollection)
                        {
                            series.SetX(irow, val);
                        }
                    }
                }
            }

            /// <summary>
            /// Rewritten by ReindexRowsAndRefresh whenever rows are inserted or deleted.
            /// </summary>
            public int Irow
            {
                get { return irow; }
                set { irow = value; }
            }
        }

        private class YDataGridCell : DataGridUtils.IDataGridCell
        {
            private int irow;
            private readonly XYDataSeries series;

            public YDataGridCell(XYDataSeries series, int irow)
            {
                this.series = series;
                this.irow = irow;
            }

            public object Value
            {
                get { return series.GetY(irow); }
                set 
                { 
                    // Parses with NumberStyles.Any; a failure throws, which the TwoWay binding
                    // turns into a validation error.
                    series.SetY(irow, decimal.Parse((string)value, NumberStyles.Any));
                }
            }

            public int Irow
            {
                get { return irow; }
                set { irow = value; }
            }
        }
    }

    /// <summary>
    /// Immutable row and column pair passed to CellMouseLeftButtonUp subscribers; ColumnIndex is
    /// the column's DisplayIndex.
    /// </summary>
    public class CellInfo
    {
        public CellInfo(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; }
        public int ColumnIndex { get; }
    }
}
