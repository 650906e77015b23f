using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

using Microsoft.Win32;

using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.Gui;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Parameters;
using FieldStrengthRange = Elvadex.Hardware.Drivers.Parameter.FieldStrengthRange;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Interaction logic for FieldStrengthSegmentsEditorWindow.xaml
    /// </summary>
    public partial class FieldStrengthSegmentsEditorWindow : Window
    {
        #region Fields (6) 

        private readonly Brush ErrorBrush = Brushes.Red;

        public const FieldStrengthUnit DefaultUnit = FieldStrengthUnit.dBuVperm;

        private FieldStrengthSegments _segments;

        private readonly int _offsetStart = 1;
        private readonly int _offsetStop = 2;
        private readonly int _offsetStep = 3;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Initializes the specified object. 
        /// </summary>
        public FieldStrengthSegmentsEditorWindow()
        {
            InitializeComponent();
        }

        #endregion Constructors 

        #region Properties (2) 

        /// <summary>
        /// Gets a value indicating whether the operation was canceled or not. 
        /// </summary>
        public bool IsCanceled { get; private set; } = true;

        /// <summary>
        /// Gets or sets the segments. 
        /// </summary>
        public FieldStrengthSegments Segments
        {
            get { return _segments; }
            set
            {
                _segments = value;

                InitColumns(_segments);

                // A locked set may still be viewed and saved, but its rows and values cannot be
                // changed from here.
                MenuItemInsertRow.IsEnabled = !_segments.IsLocked;
                MenuItemLoad.IsEnabled = !_segments.IsLocked;
                MenuItemImportFromClipboard.IsEnabled = !_segments.IsLocked;
                MenuItemImportFromFile.IsEnabled = !_segments.IsLocked;
                MenuItemReset.IsEnabled = !_segments.IsLocked;
                MenuItemDeleteRow.IsEnabled = !_segments.IsLocked;
                // OK is disabled whenever an error mark is already visible on assignment.
                ButtonOk.IsEnabled = !AreErrorsFound();
            }
        }

        #endregion Properties 

        #region Methods (19) 

        // Private Methods (19) 
        
        /// <summary>
        /// Inits the columns.
        /// </summary>
        /// <param name="o">The object.</param>
        private void InitColumns(FieldStrengthSegments o)
        {
            // A null or empty set leaves the previous columns and source in place.
            if (o != null && o.Count != 0)
            {
                SegmentsGrid.Columns.Clear();

                SegmentsGrid.Columns.Add(CreateColumn("#", "Id", true));
                // The id column is read-only and narrow; Start, Stop and Step follow at offsets 1
                // to 3.
                SegmentsGrid.Columns[0].Width = 30;

                // Parameter columns are built from the first segment only, so every segment is
                // expected to have the same parameter layout.
                FieldStrengthSegment s = o[0];

                SegmentsGrid.Columns.Add(CreateColumn("Start", "Start.ValueAsString", o.IsLocked));
                SegmentsGrid.Columns.Add(CreateColumn("Stop", "Stop.ValueAsString", o.IsLocked));
                SegmentsGrid.Columns.Add(CreateColumn("Step", "Step.ValueAsString", o.IsLocked));

                if (s.Parameters != null)
                {
                    int index = 0;

                    foreach (IDeviceParameter p in s.Parameters)
                    {
                        if (p.IsVisible)
                        {
                            string tooltip = null;

                            // The setup position name is preferred for the header tooltip, and the
                            // device type is used when there is none.
                            if (p.DevicesSetupPositionName != null)
                            {
                                tooltip = p.DevicesSetupPositionName;
                            }
                            else
                            {
                                tooltip = p.DeviceType;
                            }

                            SegmentsGrid.Columns.Add(CreateColumn(p.Name, "Parameters[" + index + "].ValueAsString", o.IsLocked, tooltip));
                        }

                        // The index advances for hidden parameters too, so the binding path
                        // matches the position in Parameters.
                        index++;
                    }
                }

                SegmentsGrid.ItemsSource = o;
            }
        }

        /// <summary>
        /// Creates the column.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="member">The member.</param>
        /// <param name="readOnly">True if read-only.</param>
        /// <param name="toolTip">The header tool tip.</param>
        /// <returns>DataGridTextColumn</returns>
        private DataGridTextColumn CreateColumn(string header, string member, bool readOnly, string toolTip = null)
        {
            DataGridTextColumn column = new DataGridTextColumn();

            // ValidatesOnExceptions turns exceptions from the ValueAsString setter into validation
            // errors, which raise Validation.Error through NotifyOnValidationError.
            Binding b = new Binding(member)
            {
                ValidatesOnExceptions = true,
                Mode = BindingMode.TwoWay,
                NotifyOnValidationError = true,
            };

            column.Binding = b;
            column.Header = header;

            column.CanUserReorder = false;
            column.IsReadOnly = readOnly;

            if (toolTip != null)
            {
                var cellStyle = new Style(typeof(DataGridColumnHeader));

                cellStyle.Setters.Add(new Setter(ToolTipProperty, new ToolTip { Content = toolTip }));
                column.HeaderStyle = cellStyle;
            }

            return column;
        }

        /// <summary>
        /// Gets the cell string value.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <returns>Value</returns>
        private string GetCellStringValue(int row, int column)
        {
            DataGridCell cell = (DataGridCell)Elvadex.Common.DataGridHelper.GetCell(SegmentsGrid, row, column);

            // The content is a TextBox while the cell is being edited and a TextBlock otherwise.
            if (cell.Content is TextBox)
            {
                return ((TextBox)cell.Content).Text;
            }
            else if (cell.Content is TextBlock)
            {
                return ((TextBlock)cell.Content).Text;
            }

            return null;
        }

        /// <summary>
        /// Gets the device parameter.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <returns>Model</returns>
        private IDeviceParameter GetDeviceParameter(int row, int column)
        {
            if (column < 1)
            {
                return null;
            }

            FieldStrengthSegment c = (FieldStrengthSegment)SegmentsGrid.Items[row];

            if (column == _offsetStart)
            {
                return c.Start;
            }
            else if (column == _offsetStop)
            {
                return c.Stop;
            }
            else if (column == _offsetStep)
            {
                return c.Step;
            }

            // Columns past Step show only the visible parameters, in Parameters order.
            return c.Parameters.Where(p => p.IsVisible).ElementAt(column - _offsetStep - 1);
        }

        /// <summary>
        /// Handles the click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Handles the ok.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if (!AreErrorsFound())
            {
                // No errors were found. Now check if the start and stop values are valid.

                if (AreSegmentsConsistent())
                {
                    // The segments are consistent. Now return them.

                    IsCanceled = false;
                    Close();
                    return;
                }
                else
                {
                    ApplicationMessageHandler.ShowMessage("Segments must not overlap and start frequencies must be less than stop frequencies.", "", MessageBoxButton.OK, MessageBoxImage.None);
                    return;
                }
            }
            else
            {
                ApplicationMessageHandler.ShowMessage("Please correct the input errors.", "", MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }
        }

        /// <summary>
        /// Determines whether every segment starts at or below its stop and no two segments overlap. 
        /// </summary>
        /// <returns>Consistency</returns>
        private bool AreSegmentsConsistent()
        {
            // Every pair is compared once, which is O(n²) in the number of segments.
            for (int i = 0; i < Segments.Count; i++)
            {
                // Both ends are converted to DefaultUnit so that segments entered in different
                // units compare correctly.
                decimal? start = ((FieldStrengthRange)Segments[i].Start).Magnitude.GetValue(DefaultUnit);
                decimal? stop = ((FieldStrengthRange)Segments[i].Stop).Magnitude.GetValue(DefaultUnit);

                // Comparisons on null decimals are false, so a segment whose start or stop has no
                // value passes this check.
                if (start > stop)
                {
                    return false;
                }

                for (int j = i + 1; j < Segments.Count; j++)
                {
                    decimal? otherStart = ((FieldStrengthRange)Segments[j].Start).Magnitude.GetValue(DefaultUnit);
                    decimal? otherStop = ((FieldStrengthRange)Segments[j].Stop).Magnitude.GetValue(DefaultUnit);

                    if (otherStart > otherStop)
                    {
                        return false;
                    }

                    // Two identical segments overlap fully, which the strict checks below miss.
                    if (start.HasValue && stop.HasValue && (start == otherStart) && (stop == otherStop))
                    {
                        return false;
                    }

                    // Each of these four checks uses strict comparisons, so segments that only
                    // touch at an edge, such as 20-40 and 40-60, count as consistent.
                    if ((start > otherStart) && (start < otherStop))
                    {
                        return false;
                    }

                    if ((stop > otherStart) && (stop < otherStop))
                    {
                        return false;
                    }

                    if ((otherStart > start) && (otherStart < stop))
                    {
                        return false;
                    }

                    if ((otherStop > start) && (otherStop < stop))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether [are errors found].
        /// </summary>
        /// <returns>Errors</returns>
        private bool AreErrorsFound()
        {
            int count = SegmentsGrid.Items.Count;
            int colCount = SegmentsGrid.Columns.Count;

            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < colCount; j++)
                {
                    DataGridCell cell = (DataGridCell)Elvadex.Common.DataGridHelper.GetCell(SegmentsGrid, i, j);
                    if (cell != null)
                    {
                        if (cell.Content is TextBlock)
                        {
                            if (((TextBlock)cell.Content).Foreground.Equals(ErrorBrush))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Validations the on validation error.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.ValidationErrorEventArgs"/> instance containing the event data.</param>
        private void ValidationOnValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
            {
                if (e.OriginalSource is TextBlock)
                {
                    TextBlock t = (TextBlock)((FrameworkElement)e.OriginalSource);

                    t.Foreground = ErrorBrush;
                    t.ToolTip = e.Error.ErrorContent.ToString();
                }
            }
            // A corrected value loses its red mark once no error is left on the TextBlock.
            else if (e.OriginalSource is TextBlock && !Validation.GetHasError((TextBlock)e.OriginalSource))
            {
                ((TextBlock)e.OriginalSource).ClearValue(TextBlock.ForegroundProperty);
                ((TextBlock)e.OriginalSource).ClearValue(FrameworkElement.ToolTipProperty);
            }
        }

        /// <summary>
        /// Handles the Click event of the insert row menu item.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonInsert_Click(object sender, RoutedEventArgs e)
        {
            int id = SegmentsGrid.SelectedIndex;

            if (id > -1)
            {
                // Pending edits are committed before the collection changes so that they are not
                // lost or applied to a moved row.
                SegmentsGrid.CommitEdit();
                Segments.InsertNewSegment(id);
                SegmentsGrid.Items.Refresh();
            }
        }

        /// <summary>
        /// Handles the Click event of the delete row menu item.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            SegmentsGrid.CommitEdit();

            // Items are removed from the collection while SelectedItems is enumerated.
            foreach (object o in (IEnumerable)SegmentsGrid.SelectedItems)
            {
                // At least one segment always remains, because the columns are built from the
                // first segment.
                if (Segments.Count <= 1)
                {
                    break;
                }

                Segments.Remove((FieldStrengthSegment)o);
            }

            SegmentsGrid.Items.Refresh();
        }

        /// <summary>
        /// Handles the Opened event of the context menu.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            MenuItemDeleteRow.IsEnabled = !Segments.IsLocked && (Segments.Count > 1);
        }

        /// <summary>
        /// Handles the Click event of the ResetSegments control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ResetSegments_Click(object sender, RoutedEventArgs e)
        {
            // Going through the Segments setter rebuilds the columns and menu states.
            Segments = FieldStrengthSegments.CreateDefault();
            SegmentsGrid.Items.Refresh();
        }

        /// <summary>
        /// Handles the Click event of the LoadSegments control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void LoadSegments_Click(object sender, RoutedEventArgs e)
        {
            FieldStrengthSegments o = ObjectUtils.LoadDataContractFromFile<FieldStrengthSegments>("cfs", "Segments File", ModuleController.SaveLoadDirectory);

            if (o != null)
            {
                // A loaded file is always unlocked so that it can be edited.
                o.IsLocked = false;
                Segments = o;
            }
        }

        /// <summary>
        /// Handles the Click event of the SaveSegments control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void SaveSegments_Click(object sender, RoutedEventArgs e)
        {
            string file = ObjectUtils.SaveDataContractToFile(Segments, "cfs", "Segments File", ModuleController.SaveLoadDirectory,
                Segments.Name);


            if (file != null)
            {
                // The chosen directory is remembered for the next file dialog.
                Globals.FileOpenPaths.FactorFilePath = Path.GetDirectoryName(file);
                Segments.Name = Path.GetFileNameWithoutExtension(file);
                // The data is saved again after Name changes, so the stored name matches the file
                // name.
                ObjectUtils.SaveDataContract(Segments, file);
            }
        }

        /// <summary>
        /// Imports the data.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ImportData_Click(object sender, RoutedEventArgs e)
        {
            string text = null;

            try
            {
                OpenFileDialog dialog = new OpenFileDialog { Filter = "Text File|*.txt" };
                bool? result = null;

                dialog.Title = "Import data";
                dialog.Multiselect = false;

                result = dialog.ShowDialog();

                if (result != true)
                {
                    return;
                }

                string filePath = dialog.FileName;

                if (String.IsNullOrEmpty(filePath))
                {
                    return;
                }

                text = FileIO.ReadTextFromFile(dialog.FileName);

                // Imports assign the field directly, so the menu states and the OK button are not
                // updated as they are through Segments.
                _segments = FieldStrengthSegments.Parse(text);

                InitColumns(_segments);
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }
        }

        /// <summary>
        /// Pastes the data from clipboard.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void PasteData_Click(object sender, RoutedEventArgs e)
        {
            string s = null;

            try
            {
                // The clipboard is read only when it holds text; otherwise nothing happens.
                if (Clipboard.ContainsText(System.Windows.TextDataFormat.Text))
                {
                    s = Clipboard.GetText(TextDataFormat.Text);

                    _segments = FieldStrengthSegments.Parse(s);

                    InitColumns(_segments);
                }
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }
        }

        /// <summary>
        /// Handles the CellEditEnding event of the SegmentsGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DataGridCellEditEndingEventArgs"/> instance containing the event data.</param>
        private void SegmentsGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction != DataGridEditAction.Commit)
            {
                return;
            }

            // SelectedIndex is taken as the edited row; GetDeviceParameter would then index Items
            // with -1 if no row is selected.
            int row = SegmentsGrid.SelectedIndex;

            if (SegmentsGrid.CurrentColumn == null)
            {
                return;
            }

            // DisplayIndex is used as the model column, which holds only because CreateColumn sets
            // CanUserReorder to false.
            int column = SegmentsGrid.CurrentColumn.DisplayIndex;

            IDeviceParameter param = GetDeviceParameter(row, column);

            if (param != null)
            {
                try
                {
                    // The cell text is written back into the model directly, so the model value is
                    // the one the grid holds when the edit commits.
                    param.ValueAsString = GetCellStringValue(row, column);

                    if (column == _offsetStop)
                    {
                        // Auto update start row + 1

                        if (row < SegmentsGrid.Items.Count - 1)
                        {
                            // Editing a Stop copies the value into the next row's Start, keeping
                            // consecutive segments adjacent. For example, Stop 40 in row 2 makes
                            // row 3 start at 40.
                            GetDeviceParameter(row + 1, _offsetStart).ValueAsString = param.ValueAsString;
                        }
                    }
                    else if (column == _offsetStart)
                    {
                        // Auto update stop row - 1

                        if (row > 0)
                        {
                            // Editing a Start copies the value into the previous row's Stop, the
                            // mirror of the Stop case.
                            GetDeviceParameter(row - 1, _offsetStop).ValueAsString = param.ValueAsString;
                        }
                    }
                    else
                    {
                        // Step and device parameter edits need no neighbour update or step limit,
                        // so they end here.
                        return;
                    }

                    FieldStrengthRange stop = (FieldStrengthRange)GetDeviceParameter(row, _offsetStop);

                    decimal? previousStart = ((FieldStrengthRange)GetDeviceParameter(row, _offsetStart)).Magnitude.ValueInDefaultUnit;
                    decimal? previousStop = stop.Magnitude.ValueInDefaultUnit;

                    FieldStrengthRange f = ((FieldStrengthRange)GetDeviceParameter(row, _offsetStep));

                    // The largest allowed step is the width of the segment. For example, start 20
                    // and stop 60 give a maximum step of 40 in the default unit.
                    f.Max.Value = previousStop - previousStart;
                    f.Max.Unit = stop.Magnitude.DefaultUnit;

                    // The source is reset rather than refreshed so that every bound cell,
                    // including the neighbour row just changed, is rebuilt.
                    SegmentsGrid.ItemsSource = null;
                    SegmentsGrid.ItemsSource = _segments;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the help menu item.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            TextViewer tv = new TextViewer();

            tv.Owner = this;
            tv.Title = "Help";
            tv.Text = Elvadex.MeasurementModules.Properties.Resources.ResourceManager.GetString("How_import_fieldstrength_segments_table");

            tv.ShowDialog();
        }

        #endregion Methods 
    }
}
