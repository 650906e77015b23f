/*
 * Shows a list of frequency segments in an editable grid and returns it to the caller once the
 * values pass validation. Assigning FrequencySegments builds the columns from the first segment:
 * id, Start, Stop, an optional Step, then each visible device parameter. Committed cell edits are
 * written into the matching parameter, and Stop/Start values are copied to the neighbouring rows
 * so adjacent segments stay joined. Binding errors paint a cell's TextBlock red, and
 * CheckInputErrors treats that colour as the record of bad input. OK also rejects overlapping
 * segments, and it asks for a save when the data-contract hash differs from the last snapshot.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.Gui;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Parameters;
using FrequencyRange = Elvadex.Hardware.Drivers.Parameter.FrequencyRange;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Interaction logic for FrequencySegmentsEditorWindow.xaml
    /// </summary>
    public partial class FrequencySegmentsEditorWindow : Window
    {
        /// <summary>
        /// The only shared marker between SegmentsGrid_ValidationError, which paints a bad cell,
        /// and CheckInputErrors, which finds it by comparing against this same brush instance.
        /// </summary>
        private readonly Brush FORECOLOR_INVALIDINPUT = Brushes.Red;

        //checking gui columns order
        private readonly int COLUMN_INDEX_START = 1;
        /// <summary>
        /// Display indices in the grid built by SetColumns, where index 0 is the "#" column.
        /// </summary>
        private readonly int COLUMN_INDEX_STOP = 2;
        /// <summary>
        /// Only valid when the Step column exists; without it, display index 3 holds the first
        /// visible parameter instead.
        /// </summary>
        private readonly int COLUMN_INDEX_STEP = 3;

        /// <summary>
        /// The import handlers assign this field directly, so the property setter's menu updates
        /// and hash snapshot do not run for them.
        /// </summary>
        private FrequencySegments mFrequencySegments;
        /// <summary>
        /// A data-contract hash taken whenever segments are assigned through the property or saved;
        /// OK compares against it to detect unsaved changes.
        /// </summary>
        private string hashCodeOnOpen;


        public FrequencySegmentsEditorWindow()
        {
            InitializeComponent();
            // Stays true unless OkButton_Click gets through all its checks, so every other way of
            // closing reports a cancel.
            IsCanceled = true;
            IsStepColumnVisible = true;
        }


        public bool IsCanceled { get; private set; }
        public bool IsStepColumnVisible { get; set; }


        /// <summary>
        /// True hides the import, reset and help entries, leaves out the Step column, shifts
        /// GetParameter's mapping and skips the save prompt on OK. The state has no field of its
        /// own: it is read back from MenuItemReset's visibility. Set it, like IsStepColumnVisible,
        /// before assigning FrequencySegments, because SetColumns reads both only when it builds
        /// the columns.
        /// </summary>
        public bool ParameterValueSegmentsEditingMode
        {
            get
            {
                return MenuItemReset.Visibility == Visibility.Collapsed;
            }
            set
            {
                Visibility v;
                if (value)
                {
                    v = Visibility.Collapsed;
                }
                else
                {
                    v = Visibility.Visible;
                }

                ImportSeparator.Visibility = v;
                MenuItemImportFromFile.Visibility = v;
                MenuItemImportFromClipboard.Visibility = v;
                ResetSeparator.Visibility = v;
                MenuItemReset.Visibility = v;
                MenuItemHelp.Visibility = v;
            }
        }

        public FrequencySegments FrequencySegments
        {
            get
            {
                return mFrequencySegments;
            }
            // The value must not be null, because IsLocked is read from it below. Assigning
            // through this setter also takes a new hash snapshot, so the assigned data counts as
            // unchanged.
            set
            {
                mFrequencySegments = value;
                SetColumns(mFrequencySegments);
                ButtonOk.IsEnabled = CheckInputErrors();
                bool isEditable = !FrequencySegments.IsLocked;
                MenuItemLoad.IsEnabled = isEditable;
                MenuItemReset.IsEnabled = isEditable;
                MenuItemImportFromFile.IsEnabled = isEditable;
                MenuItemImportFromClipboard.IsEnabled = isEditable;
                MenuItemInsertRow.IsEnabled = isEditable;
                MenuItemDeleteRow.IsEnabled = isEditable;
                hashCodeOnOpen = ObjectUtils.GetDataContractHash(mFrequencySegments);
            }
        }


        /// <summary>
        /// A null or empty list returns early and leaves the grid's previous columns and
        /// ItemsSource in place. Columns come from segment 0 only, so every segment is expected to
        /// share its parameter layout.
        /// </summary>
        private void SetColumns(FrequencySegments segments)
        {
            if (segments == null || segments.Count == 0)
            {
                return;
            }

            SegmentsGrid.Columns.Clear();

            DataGridTextColumn col;
            // The id column is always read-only, whatever the lock state.
            col = UI("#", "Id", true);
            col.Width = new DataGridLength(30);
            SegmentsGrid.Columns.Add(col);

            SegmentsGrid.Columns.Add(UI("Start", "Start.ValueAsString", segments.IsLocked));
            SegmentsGrid.Columns.Add(UI("Stop", "Stop.ValueAsString", segments.IsLocked));

            // GetParameter mirrors this condition when it maps display indices back to parameters.
            if (!ParameterValueSegmentsEditingMode && IsStepColumnVisible)
            {
                SegmentsGrid.Columns.Add(UI("Step", "Step.ValueAsString", segments.IsLocked));
            }

            FrequencySegment segment = segments[0];
            if (segment.Parameters != null)
            {
                // Counts every parameter, hidden ones included, so the binding path points at the
                // real list position. For parameters [hidden A, visible B], B's column binds
                // Parameters[1].
                int dynamicParametersBasePropertyIndex = 0;
                foreach (IDeviceParameter current in segment.Parameters)
                {
                    if (current.IsVisible)
                    {
                        // Falls back to DeviceType when no setup position name is present.
                        string toolTip = current.DevicesSetupPositionName;
                        if (toolTip == null)
                        {
                            toolTip = current.DeviceType;
                        }

                        SegmentsGrid.Columns.Add(UI(current.Name, "Parameters[" + dynamicParametersBasePropertyIndex + "].ValueAsString", segments.IsLocked, toolTip));
                    }

                    dynamicParametersBasePropertyIndex++;
                }
            }

            SegmentsGrid.ItemsSource = segments;
        }


        /// <summary>
        /// Builds a two-way text column. ValidatesOnExceptions and NotifyOnValidationError turn an
        /// exception from a ValueAsString setter into a validation error event instead of letting
        /// it propagate.
        /// </summary>
        private DataGridTextColumn UI(string HeaderText, string IndexBindingPath, bool isReadOnly, string ToolTip = null)
        {
            DataGridTextColumn column = new DataGridTextColumn
            {
                Header = HeaderText
            };
            Binding binding = new Binding(IndexBindingPath)
            {
                ValidatesOnExceptions = true,
                Mode = BindingMode.TwoWay,
                NotifyOnValidationError = true
            };
            column.Binding = binding;
            // Fixed column order keeps each DisplayIndex equal to its build order, which
            // GetParameter and the column index fields depend on.
            column.CanUserReorder = false;
            column.IsReadOnly = isReadOnly;
            if (ToolTip != null)
            {
                // DataGridColumn is not a FrameworkElement, so the tooltip is attached through a
                // header style.
                Style style = new Style(typeof(DataGridColumnHeader));
                style.Setters.Add(new Setter(FrameworkElement.ToolTipProperty, new System.Windows.Controls.ToolTip
                {
                    Content = ToolTip
                }));
                column.HeaderStyle = style;
            }

            return column;
        }

        /// <summary>
        /// A cell in edit mode holds a TextBox, and a displayed cell holds a TextBlock; any other
        /// content yields null.
        /// </summary>
        private string GetCellText(int rowIndex, int columnIndex)
        {
            switch (DataGridHelper.GetCell(SegmentsGrid, rowIndex, columnIndex).Content)
            {
                case TextBox textBox:
                    return textBox.Text;
                case TextBlock textBlock:
                    return textBlock.Text;
                default:
                    return null;
            }
        }


        /// <summary>
        /// Maps a column display index to the segment's parameter. Column 0 is the "#" id column,
        /// which has no parameter. With the Step column, display index 4 is the first visible
        /// parameter and 5 is the second. Without it, index 3 is the first visible parameter.
        /// </summary>
        private IDeviceParameter GetParameter(int rowIndex, int columnIndex)
        {
            if (columnIndex < 1)
            {
                return null;
            }

            FrequencySegment segment = (FrequencySegment)SegmentsGrid.Items[rowIndex];
            if (columnIndex == COLUMN_INDEX_START)
            {
                return segment.Start;
            }

            if (columnIndex == COLUMN_INDEX_STOP)
            {
                return segment.Stop;
            }

            if (ParameterValueSegmentsEditingMode || !IsStepColumnVisible)
            {
                return GetVisibleParameter(segment, columnIndex - COLUMN_INDEX_STEP);
            }

            if (columnIndex == COLUMN_INDEX_STEP)
            {
                return segment.Step;
            }

            return GetVisibleParameter(segment, columnIndex - COLUMN_INDEX_STEP - 1);
        }

        /// <summary>
        /// The post-decrement runs only for visible entries, because the &amp;&amp; short-circuits
        /// on hidden ones. For index 1 and [visible A, hidden B, visible C]: A tests 1 and drops to
        /// 0, B is skipped, C tests 0 and is returned. The method returns null when there are fewer
        /// visible entries than the index.
        /// </summary>
        private static IDeviceParameter GetVisibleParameter(FrequencySegment segment, int visibleIndex)
        {
            foreach (IDeviceParameter current in segment.Parameters)
            {
                if (current.IsVisible && visibleIndex-- == 0)
                {
                    return current;
                }
            }

            return null;
        }


        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        /// <summary>
        /// The checks run in order: red-marked cells first, then range ordering and overlap, then
        /// the save prompt.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckInputErrors())
            {
                ApplicationMessageHandler.ShowMessage("Please correct the input errors.", "", MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }

            if (!ValidateValues())
            {
                ApplicationMessageHandler.ShowMessage("Segments must not overlap and start values must be less than stop values.", "", MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }

            // Outside parameter-value mode, changed data must be saved before closing; cancelling
            // the save dialog keeps the window open with IsCanceled still true.
            if (!ParameterValueSegmentsEditingMode && hashCodeOnOpen != ObjectUtils.GetDataContractHash(mFrequencySegments) && GetSelectedFileName() == null)
            {
                return;
            }

            IsCanceled = false;
            Close();
        }


        /// <summary>
        /// Only TextBlock content is inspected, so a cell still open in a TextBox editor is not
        /// counted. Returns true when no red mark is found.
        /// </summary>
        private bool CheckInputErrors()
        {
            int rowCount = SegmentsGrid.Items.Count;
            int columnCount = SegmentsGrid.Columns.Count;
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < columnCount; j++)
                {
                    DataGridCell cell = DataGridHelper.GetCell(SegmentsGrid, i, j);
                    if (cell != null && cell.Content is TextBlock content && content.Foreground.Equals(FORECOLOR_INVALIDINPUT))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Compares every pair of segments in GHz, so segment order does not matter. Lifted
        /// comparisons with a null bound are false, so null bounds pass these tests. Strict
        /// inequalities let ranges touch: [1,2] and [2,3] pass, while [1,3] and [2,4] fail on stop
        /// 3 lying inside (2,4). A segment whose start equals its stop passes.
        /// </summary>
        private bool ValidateValues()
        {
            for (int i = 0; i < mFrequencySegments.Count; i++)
            {
                decimal? start = mFrequencySegments[i].Start.Magnitude.GetValue(FrequencyUnit.GHz);
                decimal? stop = mFrequencySegments[i].Stop.Magnitude.GetValue(FrequencyUnit.GHz);
                if (start > stop)
                {
                    return false;
                }

                // Each later segment's own start > stop is also tested here, which covers the last
                // segment, since the outer loop only tests its own row.
                for (int j = i + 1; j < mFrequencySegments.Count; j++)
                {
                    decimal? otherStart = mFrequencySegments[j].Start.Magnitude.GetValue(FrequencyUnit.GHz);
                    decimal? otherStop = mFrequencySegments[j].Stop.Magnitude.GetValue(FrequencyUnit.GHz);
                    if (otherStart > otherStop)
                    {
                        return false;
                    }

                    if (start.HasValue && stop.HasValue && start == otherStart && stop == otherStop)
                    {
                        return false;
                    }

                    if (start > otherStart && start < otherStop)
                    {
                        return false;
                    }

                    if (stop > otherStart && stop < otherStop)
                    {
                        return false;
                    }

                    // This test and the next catch containment, which the first two miss: for
                    // [1,5] and [2,3], otherStart 2 lies inside (1,5).
                    if (otherStart > start && otherStart < stop)
                    {
                        return false;
                    }

                    if (otherStop > start && otherStop < stop)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// An Added error on a TextBlock paints it red and shows the error text as its tooltip.
        /// Errors on other elements are ignored.
        /// </summary>
        private void SegmentsGrid_ValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added && e.OriginalSource is TextBlock)
            {
                TextBlock textBlock = (TextBlock)e.OriginalSource;
                textBlock.Foreground = FORECOLOR_INVALIDINPUT;
                textBlock.ToolTip = e.Error.ErrorContent.ToString();
            }
            // A corrected value loses its red mark once no error is left on the TextBlock.
            else if (e.OriginalSource is TextBlock corrected && !Validation.GetHasError(corrected))
            {
                corrected.ClearValue(TextBlock.ForegroundProperty);
                corrected.ClearValue(FrameworkElement.ToolTipProperty);
            }
        }

        /// <summary>
        /// Does nothing without a selection. CommitEdit writes any pending cell edit before the
        /// list changes, and Refresh makes the grid re-read the list.
        /// </summary>
        private void NewRowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (SegmentsGrid.SelectedIndex > -1)
            {
                SegmentsGrid.CommitEdit();
                mFrequencySegments.InsertNewSegment(SegmentsGrid.SelectedIndex);
                SegmentsGrid.Items.Refresh();
            }
        }

        private void DeleteRowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SegmentsGrid.CommitEdit();

            foreach (FrequencySegment segment in SegmentsGrid.SelectedItems)
            {
                // At least one segment always remains: with three rows all selected, two are
                // removed and the loop stops.
                if (mFrequencySegments.Count <= 1)
                {
                    break;
                }

                mFrequencySegments.Remove(segment);
            }

            SegmentsGrid.Items.Refresh();
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Recomputed each time the menu opens, overriding the setter's lock-only value, so
            // deleting the last remaining row is also blocked here.
            MenuItemDeleteRow.IsEnabled = !mFrequencySegments.IsLocked && mFrequencySegments.Count > 1;
        }


        private void MenuItemReset_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the property setter, which rebuilds the columns and re-snapshots the
            // hash, so a reset alone does not trigger the save prompt on OK.
            FrequencySegments = FrequencySegments.CreateDefault();
            SegmentsGrid.Items.Refresh();
        }

        private void MenuItemLoad_Click(object sender, RoutedEventArgs e)
        {
            string directory = ModuleController.SaveLoadDirectory;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Segments File|*.cfs";
            openFileDialog.Title = "Open file";
            openFileDialog.Multiselect = false;
            if (directory != null && Directory.Exists(directory))
            {
                openFileDialog.InitialDirectory = directory;
            }

            if (openFileDialog.ShowDialog() == true && !string.IsNullOrEmpty(openFileDialog.FileName))
            {
                // A null result leaves the current segments untouched.
                FrequencySegments frequencySegments = ObjectUtils.LoadDataContract<FrequencySegments>(openFileDialog.FileName);
                if (frequencySegments != null)
                {
                    // The file name becomes the segment set's name, and the loaded set is unlocked
                    // so it can be edited.
                    frequencySegments.Name = Path.GetFileNameWithoutExtension(openFileDialog.FileName);
                    frequencySegments.IsLocked = false;
                    FrequencySegments = frequencySegments;
                }
            }
        }

        private void MenuItemSave_Click(object sender, RoutedEventArgs e)
        {
            // The returned path is not needed here.
            GetSelectedFileName();
        }

        /// <summary>
        /// Returns the chosen path, or null when none is returned, in which case nothing else
        /// happens. The name is updated before the contract is written so the file carries the new
        /// name. The hash is re-snapshotted afterwards so OK sees no pending change.
        /// </summary>
        private string GetSelectedFileName()
        {
            string filePath = ObjectUtils.SaveDataContractToFile(FrequencySegments, "cfs", "Segments File", ModuleController.SaveLoadDirectory, FrequencySegments.Name);
            if (filePath != null)
            {
                Globals.FileOpenPaths.FactorFilePath = Path.GetDirectoryName(filePath);
                FrequencySegments.Name = Path.GetFileNameWithoutExtension(filePath);
                ObjectUtils.SaveDataContract(FrequencySegments, filePath);
                hashCodeOnOpen = ObjectUtils.GetDataContractHash(mFrequencySegments);
            }

            return filePath;
        }

        private void MenuItemImportFromFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Filter = "Text File|*.txt",
                    Title = "Import data",
                    Multiselect = false
                };
                if (openFileDialog.ShowDialog() != true)
                {
                    return;
                }

                if (string.IsNullOrEmpty(openFileDialog.FileName))
                {
                    return;
                }

                string text = Elvadex.Common.IO.FileIO.ReadTextFromFile(openFileDialog.FileName);
                // If reading or parsing throws, the handler below shows the error and the previous
                // segments stay in place. Because the setter is bypassed, the hash snapshot is not
                // refreshed, so OK will normally ask for a save.
                mFrequencySegments = FrequencySegments.Parse(text);
                SetColumns(mFrequencySegments);
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }
        }

        private void MenuItemImportFromClipboard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Clipboard.ContainsText(TextDataFormat.Text))
                {
                    string text = Clipboard.GetText(TextDataFormat.Text);
                    mFrequencySegments = FrequencySegments.Parse(text);
                    SetColumns(mFrequencySegments);
                }
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }
        }

        /// <summary>
        /// Only committed edits are handled. The row comes from the selection, and the column comes
        /// from the current column's display index.
        /// </summary>
        private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction != DataGridEditAction.Commit)
            {
                return;
            }

            int rowIndex = SegmentsGrid.SelectedIndex;
            if (SegmentsGrid.CurrentColumn == null)
            {
                return;
            }

            int columnIndex = SegmentsGrid.CurrentColumn.DisplayIndex;
            IDeviceParameter parameter = GetParameter(rowIndex, columnIndex);
            if (parameter == null)
            {
                return;
            }

            try
            {
                // Any exception from here on is swallowed by the empty catch, so a rejected value
                // updates neither the neighbouring rows nor Step.
                parameter.ValueAsString = GetCellText(rowIndex, columnIndex);

                // Keeps segments contiguous: with rows [1–2] and [2–4], setting row 0's Stop to
                // 2.5 also sets row 1's Start to 2.5.
                if (columnIndex == COLUMN_INDEX_STOP)
                {
                    if (rowIndex < SegmentsGrid.Items.Count - 1)
                    {
                        GetParameter(rowIndex + 1, COLUMN_INDEX_START).ValueAsString = parameter.ValueAsString;
                    }

                    FrequencyRange start = (FrequencyRange)GetParameter(rowIndex, COLUMN_INDEX_START);
                    FrequencyRange stop = (FrequencyRange)parameter;
                    FrequencyRange step = ((FrequencySegment)SegmentsGrid.Items[rowIndex]).Step;
                    // The step's upper limit becomes the span in the stop's default unit; a start
                    // of 1 and a stop of 3 give a Max of 2.
                    step.Max.Value = stop.Magnitude.ValueInDefaultUnit - start.Magnitude.ValueInDefaultUnit;
                    step.Max.Unit = stop.Magnitude.DefaultUnit;
                }
                else if (columnIndex == COLUMN_INDEX_START)
                {
                    // Mirrors the Stop case by pushing the new Start into the previous row's Stop.
                    if (rowIndex > 0)
                    {
                        GetParameter(rowIndex - 1, COLUMN_INDEX_STOP).ValueAsString = parameter.ValueAsString;
                    }

                    FrequencyRange start = (FrequencyRange)parameter;
                    FrequencyRange stop = (FrequencyRange)GetParameter(rowIndex, COLUMN_INDEX_STOP);
                    FrequencyRange step = ((FrequencySegment)SegmentsGrid.Items[rowIndex]).Step;
                    step.Max.Value = stop.Magnitude.ValueInDefaultUnit - start.Magnitude.ValueInDefaultUnit;
                    step.Max.Unit = stop.Magnitude.DefaultUnit;
                }
                else
                {
                    return;
                }

                // Rebinding makes the grid re-read the neighbour cells changed above; edits to
                // other columns return earlier and skip it.
                SegmentsGrid.ItemsSource = null;
                SegmentsGrid.ItemsSource = mFrequencySegments;
            }
            catch
            {
            }
        }

        private void HelpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            TextViewer textViewer = new TextViewer();
            textViewer.Owner = this;
            textViewer.Title = "Help";
            // Shows the import instructions stored as a resource string in a modal viewer owned by
            // this window.
            textViewer.Text = Elvadex.MeasurementModules.Properties.Resources.ResourceManager.GetString("How_import_frequency_segments_table");
            textViewer.ShowDialog();
        }
    }
}
