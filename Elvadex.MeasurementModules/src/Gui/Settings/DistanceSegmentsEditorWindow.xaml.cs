/*
 * Drives a WPF dialog for editing a table of distance segments, each with Start, Stop and Step
 * values plus optional device parameters shown as extra columns. Assigning Segments builds the
 * grid columns, binds the rows, sets which menu items are enabled and records a hash of the
 * segments as the unchanged baseline. Cell edits pass through CellEditEnding, which parses the
 * text into the matching parameter and keeps neighbouring rows joined end to end. The OK button
 * checks for red-marked cells and then for overlapping ranges. If the hash has changed since the
 * baseline, it requires a successful save before closing. Loading, importing and resetting replace
 * the whole segment list.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.Gui;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Parameters;
using Microsoft.Win32;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Interaction logic for DistanceSegmentsEditorWindow.xaml
    /// </summary>
    public partial class DistanceSegmentsEditorWindow : Window
    {
        /// <summary>
        /// Returns true if this dialog has been canceled.
        /// </summary>
        public bool IsCanceled { get; private set; }

        // Color used for marking cells
        readonly Brush _errorColor = Brushes.Red;

        /// <summary>
        /// Returns or sets the distance segments.
        /// </summary>
        public DistanceSegments Segments
        {
            get => _segments;
            set
            {
                // The setter rebuilds the grid, sets the menu states and takes a new hash
                // baseline. Assigning the property after editing therefore drops any record of
                // earlier changes.
                _segments = value;
                BuildGridDataSource(_segments);

                // Locked segments keep their fixed rows: every menu item that would add, remove or
                // replace rows is disabled.
                MenuItemLoad.IsEnabled = !Segments.IsLocked;
                MenuItemImportFromFile.IsEnabled = !Segments.IsLocked;
                MenuItemImportFromClipboard.IsEnabled = !Segments.IsLocked;
                MenuItemReset.IsEnabled = !Segments.IsLocked;
                MenuItemInsertRow.IsEnabled = !Segments.IsLocked;
                MenuItemDeleteRow.IsEnabled = !Segments.IsLocked;
                // OK starts disabled while any visible cell is still marked red by
                // SetCellErrorLabel.
                ButtonOk.IsEnabled = Validated();

                // ButtonMsg compares against this hash to decide whether closing needs a save
                // first.
                _hashInitial = ObjectUtils.GetDataContractHash(_segments);
            }
        }

        /// <summary>
        /// The import handlers write this field directly and skip the setter, so the menu states
        /// and the hash baseline stay as they were.
        /// </summary>
        private DistanceSegments _segments;

        // View column index positions
        readonly int _startColumnIndex = 1;
        /// <summary>
        /// These indexes match the column order built in BuildGridDataSource: Id 0, Start 1, Stop
        /// 2, Step 3, with parameter columns from 4 on.
        /// </summary>
        readonly int _stopColumnIndex = 2;
        readonly int _stepColumnIndex = 3;

        /// <summary>
        /// This is the data-contract hash of the segments as last assigned or saved. A different
        /// current hash means there are unsaved changes.
        /// </summary>
        string _hashInitial;

        #region Contructors

        /// <summary>
        /// Instantiates this window.
        /// </summary>
        public DistanceSegmentsEditorWindow()
        {
            InitializeComponent();
            // Only a successful OK clears this flag, so closing the window any other way reports a
            // cancel.
            IsCanceled = true;
        }

        #endregion

        #region Handlers

        /// <summary>
        /// This method replaces all columns with Id, Start, Stop, Step and one column per visible
        /// parameter of the first segment, then binds the rows. A null or empty list returns early
        /// and leaves the previous columns and rows showing.
        /// </summary>
        private void BuildGridDataSource(DistanceSegments seg)
        {
            if (seg == null || seg.Count == 0) return;

            // Clearing is required because this runs again on every assignment, load and import.
            SegmentsGrid.Columns.Clear();

            // Id
            DataGridTextColumn dgc = CreateColumn("#", "Id", true);
            // The Id column is created read-only whatever the lock state.
            dgc.Width = 30;
            SegmentsGrid.Columns.Add(dgc);

            // Start
            SegmentsGrid.Columns.Add(CreateColumn("Start", "Start.ValueAsString", seg.IsLocked));

            // Stop
            SegmentsGrid.Columns.Add(CreateColumn("Stop", "Stop.ValueAsString", seg.IsLocked));

            // Step
            SegmentsGrid.Columns.Add(CreateColumn("Step", "Step.ValueAsString", seg.IsLocked));

            // Dynamic Settings
            if (seg[0].Parameters != null)
            {
                // ncol counts hidden parameters too, so each path indexes the real list position.
                // With parameters A visible, B hidden and C visible, the columns bind
                // Parameters[0] and Parameters[2].
                int ncol = 0;

                foreach (IDeviceParameter p in seg[0].Parameters)
                {
                    if (p.IsVisible)
                    {
                        SegmentsGrid.Columns.Add(CreateColumn(p.Name, "Parameters[" + ncol + "].ValueAsString", seg.IsLocked));
                    }

                    ++ncol;
                }
            }


            // Items are bound only after the columns exist. Every row uses the column layout taken
            // from the first segment's parameters.
            SegmentsGrid.ItemsSource = seg;
        }

        /// <summary>
        /// The two-way binding writes typed text back through ValueAsString. ValidatesOnExceptions
        /// turns a setter exception into a validation error, and NotifyOnValidationError raises the
        /// Validation.Error event, whose signature SetCellErrorLabel matches.
        /// </summary>
        private DataGridTextColumn CreateColumn(string header, string member, bool readOnly)
        {
            DataGridTextColumn column = new DataGridTextColumn
            {
                Header = header
            };

            Binding binding = new Binding(member)
            {
                ValidatesOnExceptions = true,
                Mode = BindingMode.TwoWay,
                NotifyOnValidationError = true
            };

            column.Binding = binding;
            // Fixed column order keeps DisplayIndex equal to the indexes GetElementByIndex
            // expects, because CellEditEnding looks up the column by DisplayIndex.
            column.CanUserReorder = false;
            column.IsReadOnly = readOnly;
            return column;
        }

        // Returns the value of a specified cell
        private string GetCell(int y, int x)
        {
            // First chance to get the value is to retrieve it as TextBlock content - temporary cell content.
            DataGridCell e = (DataGridCell) DataGridHelper.GetCell(SegmentsGrid, y, x);

            // A cell in edit mode holds a TextBox with the uncommitted text, which is what
            // CellEditEnding needs to read.
            if (e.Content is TextBox)
            {
                TextBox t = (TextBox) e.Content;
                return t.Text;
            }

            if (e.Content is TextBlock)
            {
                TextBlock t = (TextBlock) e.Content;
                return t.Text;
            }

            // Any other cell content yields null.
            return null;
        }

        // Get param from cell index
        IDeviceParameter GetElementByIndex(int y, int x)
        {
            // The Id column has no parameter.
            if (x < 1)
            {
                return null;
            }

            // We need the actual DataContext - IList segment element to CommitEdit() changes..
            DistanceSegment s = (DistanceSegment) SegmentsGrid.Items[y];

            // The three fixed columns map straight to the segment's own parameters.
            if (x == _startColumnIndex)
            {
                return s.Start;
            }

            if (x == _stopColumnIndex)
            {
                return s.Stop;
            }

            if (x == _stepColumnIndex)
            {
                return s.Step;
            }

            // Columns after Step map to the visible entries in Parameters, in order.
            // Hidden parameters add no column, so they are skipped here.
            int n = x - _stepColumnIndex - 1;

            // The decrement runs only for visible parameters because of the short-circuit. For x =
            // 5, n starts at 1, so the first visible parameter is skipped and the second is
            // returned.
            foreach (IDeviceParameter p in s.Parameters)
            {
                if (p.IsVisible && n-- == 0)
                {
                    return p;
                }
            }

            // An index beyond the visible parameters gives null, and the callers treat that as
            // nothing to edit.
            return null;
        }

        // Ok button.
        private void ButtonMsg(object sender, RoutedEventArgs e)
        {
            // Checks run in order: red cells first, then ranges, then saving.
            if (!Validated())
            {
                ApplicationMessageHandler.ShowMessage("Please correct the input errors.", "", MessageBoxButton.OK,
                    MessageBoxImage.None);
            }
            else
            {
                if (!ValidatedRanges())
                {
                    ApplicationMessageHandler.ShowMessage("Segments must not overlap and start values must be less than stop values.", "",
                        MessageBoxButton.OK, MessageBoxImage.None);
                }
                else
                {
                    // Changed segments must be saved before closing.
                    if (_hashInitial != ObjectUtils.GetDataContractHash(_segments) && SaveSegments() == null)
                    {
                        // If the save dialog is cancelled or fails, the window stays open with
                        // IsCanceled still true.
                        return;
                    }

                    IsCanceled = false;
                    Close();
                }
            }
        }

        // Cancel button.
        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // IsCanceled keeps the true value set in the constructor.
            Close();
        }

        // Cells validation
        private bool Validated()
        {
            // Each row and column is scanned for a cell whose TextBlock foreground is the error
            // brush set by SetCellErrorLabel. Cells that GetCell returns as null are skipped.
            int N = SegmentsGrid.Items.Count;
            int M = SegmentsGrid.Columns.Count;

            for (int r = 0; r < N; ++r)
            {
                for (int c = 0; c < M; ++c)
                {
                    DataGridCell cell = (DataGridCell) DataGridHelper.GetCell(SegmentsGrid, r, c);

                    if (cell != null && cell.Content is TextBlock)
                    {
                        TextBlock text = (TextBlock) cell.Content;

                        if (text.Foreground.Equals(_errorColor))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        // Checks start <= stop in every segment and that segments do not overlap
        private bool ValidatedRanges()
        {
            decimal? start, stop, nextStart, nextStop;

            // All values are compared in metres, so rows entered in different units compare
            // correctly. Each pair of rows is checked once.
            int count = _segments.Count;

            // Foreach row
            for (int index = 0; index < count; ++index)
            {
                start = ((DeviceParameter<DistanceMagnitude>) _segments[index].Start).Magnitude.GetValue(DistanceUnit.m);
                stop = ((DeviceParameter<DistanceMagnitude>) _segments[index].Stop).Magnitude.GetValue(DistanceUnit.m);

                // Equal start and stop values pass; only a reversed range fails.
                if (start > stop)
                {
                    return false;
                }

                // Foreach other row
                for (int nextIndex = index + 1; nextIndex < count; ++nextIndex)
                {
                    nextStart = ((DeviceParameter<DistanceMagnitude>) _segments[nextIndex].Start).Magnitude.GetValue(DistanceUnit.m);
                    nextStop = ((DeviceParameter<DistanceMagnitude>) _segments[nextIndex].Stop).Magnitude.GetValue(DistanceUnit.m);

                    if (nextStart > nextStop)
                    {
                        return false;
                    }

                    // Strict comparisons let segments touch end to end, so a Stop may equal the
                    // next Start. Any partial overlap fails. Two identical ranges also fail,
                    // through a separate equality check.
                    if (start == nextStart && stop == nextStop)
                    {
                        return false;
                    }

                    // For example, 0–10 followed by 10–20 passes, because 10 is not strictly
                    // inside either range. 0–10 followed by 5–20 fails here at nextStart = 5.
                    if (start > nextStart && start < nextStop)
                    {
                        return false;
                    }

                    if (stop > nextStart && stop < nextStop)
                    {
                        return false;
                    }

                    // Together with the check on nextStop, this catches a range that encloses the
                    // other. For 0–20 and 5–10, the start 5 lies inside 0–20.
                    if (nextStart > start && nextStart < stop)
                    {
                        return false;
                    }

                    if (nextStop > start && nextStop < stop)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        // Add a validation error visual clue (in this case, coloring text in red).
        private void SetCellErrorLabel(object s, ValidationErrorEventArgs e)
        {
            // Removals and other actions only undo the red mark. They do this once the TextBlock
            // has no validation error left.
            if (e.Action != ValidationErrorEventAction.Added)
            {
                // A corrected value loses its red mark once no error is left on the TextBlock.
                if (e.OriginalSource is TextBlock && !Validation.GetHasError((TextBlock) e.OriginalSource))
                {
                    ((TextBlock) e.OriginalSource).ClearValue(TextBlock.ForegroundProperty);
                    ((TextBlock) e.OriginalSource).ClearValue(FrameworkElement.ToolTipProperty);
                }

                return;
            }

            // A new error paints the text red and shows the error message as the tooltip.
            // Validated later detects the red colour.
            if (e.OriginalSource is TextBlock)
            {
                TextBlock c = (TextBlock) e.OriginalSource;
                c.Foreground = _errorColor;
                c.ToolTip = e.Error.ErrorContent.ToString();
            }
        }

        // Insert a new segment before current cell
        private void InsertRow(object sender, RoutedEventArgs e)
        {
            // Without a selection there is no position to insert at, so the handler does nothing.
            if (SegmentsGrid.SelectedIndex <= -1)
            {
                return;
            }

            // A pending cell edit is committed first, so it lands on its segment before the list
            // changes.
            SegmentsGrid.CommitEdit();

            // The new segment takes the selected index, which pushes the selected row down by one.
            Segments.InsertNewSegment(SegmentsGrid.SelectedIndex);
            SegmentsGrid.Items.Refresh();
        }

        // Delete selected segment
        private void DeleteRow(object sender, RoutedEventArgs e)
        {
            // Selected rows are removed until one segment is left. The remaining selected rows
            // stay.
            SegmentsGrid.CommitEdit();

            foreach (DistanceSegment item in SegmentsGrid.SelectedItems)
            {
                // List must never reach 0...
                if (Segments.Count <= 1)
                {
                    break;
                }

                Segments.Remove(item);
            }

            SegmentsGrid.Items.Refresh();
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // This is re-evaluated each time the menu opens because the row count changes after
            // inserts and deletes.
            MenuItemDeleteRow.IsEnabled = !Segments.IsLocked && Segments.Count > 1;
        }

        // Load factory default sgements.
        private void MenuItemReset_OnClick(object sender, RoutedEventArgs e)
        {
            // Going through the setter rebuilds the grid and takes the defaults as the new hash
            // baseline, so OK will not ask to save them.
            Segments = DistanceSegments.CreateDefault();
            SegmentsGrid.Items.Refresh();
        }

        private void MenuItemLoadAll_OnClick(object sender, RoutedEventArgs e)
        {
            DistanceSegments s = null;

            // Load file
            if ((s = Elvadex.Common.ObjectUtils.LoadDataContractFromFile<DistanceSegments>("cfs",
                "Segments File", ModuleController.SaveLoadDirectory)) != null)
            {
                // A loaded file is always unlocked so its rows can be edited. The setter then
                // rebuilds the grid and the baseline.
                s.IsLocked = false;
                Segments = s;
            }
        }


        private void MenuItemSaveAll_OnClick(object sender, RoutedEventArgs e)
        {
            // Saving from the menu also updates the hash baseline, so a later OK closes without
            // asking again.
            SaveSegments();
        }

        // Returns the saved file path, or null if nothing was saved.
        private string SaveSegments()
        {
            // Save file
            string filepath = ObjectUtils.SaveDataContractToFile(Segments, "cfs", "Segments File", ModuleController.SaveLoadDirectory, Segments.Name);

            // A null path means nothing was written, and the name, directory and baseline stay
            // unchanged.
            if (filepath != null)
            {
                Globals.FileOpenPaths.FactorFilePath = Path.GetDirectoryName(filepath);
                // The segment set takes the chosen file name. The next line writes the file again
                // so that the saved content carries this name.
                Segments.Name = Path.GetFileNameWithoutExtension(filepath);
                ObjectUtils.SaveDataContract(Segments, filepath);
                // The new baseline includes the updated Name, so the current state now counts as
                // saved.
                _hashInitial = ObjectUtils.GetDataContractHash(Segments);
            }

            return filepath;
        }

        private void MenuItemImport_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog d = new OpenFileDialog
                {
                    Filter = "Text File|*.txt",
                    Title = "Import data",
                    Multiselect = false
                };

                bool? result = d.ShowDialog();
                string text;

                if (result == true && !string.IsNullOrEmpty(d.FileName))
                {
                    // Cancelling the dialog or leaving the file name empty returns before any
                    // parsing.
                    text = FileIO.ReadTextFromFile(d.FileName);
                }
                else
                {
                    return;
                }

                // Parse failures reach the catch and are reported, leaving the current segments in
                // place. A successful import differs from the baseline, so OK will ask to save.
                _segments = DistanceSegments.Parse(text);
                BuildGridDataSource(_segments);
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }
        }

        private void MenuItemClipboardImport_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only plain text on the clipboard is imported; anything else is ignored.
                if (Clipboard.ContainsText(TextDataFormat.Text))
                {
                    // Insert Text format data manually!
                    string sval = Clipboard.GetText(TextDataFormat.Text);
                    _segments = DistanceSegments.Parse(sval);
                    BuildGridDataSource(_segments);
                }
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }
        }

        /// <summary>
        /// After a committed edit, this handler parses the typed text into the parameter. Changing
        /// a boundary also moves the neighbouring row's matching boundary and sets this row's Step
        /// maximum to the new span.
        /// </summary>
        private void SegmentsGrid_OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Format & save measure unit value input.
            int row, col;
            IDeviceParameter param;
            Hardware.Drivers.Parameter.FrequencyRange last = null;
            Hardware.Drivers.Parameter.FrequencyRange prevFrom = null;
            Hardware.Drivers.Parameter.FrequencyRange prevTo = null;

            decimal? prev = null;

            // Cancelled edits leave the parameter untouched.
            if (e.EditAction != DataGridEditAction.Commit)
            {
                return;
            }

            // The row comes from the selection and the column from the current column's display
            // position.
            row = SegmentsGrid.SelectedIndex;
            col = SegmentsGrid.CurrentColumn?.DisplayIndex ?? -1;

            // No current column
            if (col == -1)
            {
                return;
            }

            param = GetElementByIndex(row, col);

            if (param == null)
            {
                return;
            }

            try
            {
                // Format editable input from input string.
                param.ValueAsString = GetCell(row, col);

                // Editing Stop on any row but the last also moves the next row's Start. With rows
                // 0–10 and 10–20, setting row 0's Stop to 12 makes row 1 start at 12. Row 0's Step
                // maximum becomes 12 − 0 = 12 in the default unit.
                if (col == _stopColumnIndex && row < SegmentsGrid.Items.Count - 1)
                {
                    // Next segment starts where this one stops
                    GetElementByIndex(row + 1, _startColumnIndex).ValueAsString = param.ValueAsString;

                    prevFrom = (Hardware.Drivers.Parameter.FrequencyRange) GetElementByIndex(row, _startColumnIndex);
                    last = (Hardware.Drivers.Parameter.FrequencyRange) param;
                    prev = last.Magnitude.ValueInDefaultUnit - prevFrom.Magnitude.ValueInDefaultUnit;

                    prevTo = (Hardware.Drivers.Parameter.FrequencyRange) GetElementByIndex(row, _stepColumnIndex);
                    prevTo.Max.Value = prev;
                    prevTo.Max.Unit = last.Magnitude.DefaultUnit;

                    // Rebinding the source makes the grid redraw the neighbouring row whose value
                    // was changed in code.
                    SegmentsGrid.ItemsSource = null;
                    SegmentsGrid.ItemsSource = _segments;
                }
                else if (col == _startColumnIndex && row > 0)
                {
                    // Previous segment stops where this one starts
                    GetElementByIndex(row - 1, _stopColumnIndex).ValueAsString = param.ValueAsString;

                    // Editing Start on any row but the first also moves the previous row's Stop.
                    // With rows 0–10 and 10–20, setting row 1's Start to 12 gives a Step maximum
                    // of 20 − 12 = 8 for row 1.
                    last = (Hardware.Drivers.Parameter.FrequencyRange) param;
                    prevFrom = (Hardware.Drivers.Parameter.FrequencyRange) GetElementByIndex(row, _stopColumnIndex);
                    prev = prevFrom.Magnitude.ValueInDefaultUnit - last.Magnitude.ValueInDefaultUnit;

                    prevTo = (Hardware.Drivers.Parameter.FrequencyRange) GetElementByIndex(row, _stepColumnIndex);
                    prevTo.Max.Value = prev;
                    prevTo.Max.Unit = prevFrom.Magnitude.DefaultUnit;

                    SegmentsGrid.ItemsSource = null;
                    SegmentsGrid.ItemsSource = _segments;
                }
            }
            catch
            {
                // Reach here if syntax error.
            }
        }

        private void MenuItemHelp_OnClick(object sender, RoutedEventArgs e)
        {
            TextViewer v = new TextViewer();
            v.Owner = this;
            v.Title = "Help";
            // The help text is read from the module's resources under this key and shown in a
            // modal viewer owned by this window.
            v.Text = Elvadex.MeasurementModules.Properties.Resources.ResourceManager.GetString("How_import_distance_segments_table");
            v.ShowDialog();
        }

        #endregion
    }
}
