/*
 * Remembers the measurement data and control info passed to Draw and hands the drawing itself to
 * an optional IChartDrawing. It also adds a frequency-unit submenu to the chart's context menu.
 * Picking a unit writes it to the module's shared UI state and calls Refresh, which redraws from
 * the stored data and raises DataRefresh with the resulting series. Helpers collect one series per
 * active position into DisplayData, or collect auxiliary data per position, optionally leaving out
 * the reference position. Refresh and the helpers read the fields Draw stores, so Draw must have
 * run first.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementModules.Gui.MeasurementControl;
using Elvadex.MeasurementLogic.Data;
using Elvadex.Gui.Charting;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System;
using System.Windows;

namespace Elvadex.MeasurementModules.Gui.Charting
{
    /// <summary>
    /// User control for data drawing on LineChart
    /// </summary>
    public partial class FrequencySeriesChartPanel : System.Windows.Controls.UserControl, IChartDrawing
    {
        #region Events
        /// <summary>
        /// Raised only by Refresh, not by direct Draw calls, with the list Draw returned, which may
        /// be null.
        /// </summary>
        public event DataChangedHandler<List<XYDataSeries>> DataRefresh;
        #endregion

        #region Fields
        /// <summary>
        /// Stored by Draw and reread by Refresh and every collecting helper.
        /// </summary>
        protected MeasurementData<XYDataSeries> _data;
        protected MeasurementControlDataInfo _measurementControlDataInfo;
        /// <summary>
        /// When false, positions flagged IsReference are skipped by both the series and the
        /// auxiliary-data collectors.
        /// </summary>
        protected bool includeReferencePositionInDisplay;
        protected MenuItem unitsMenu;
        protected MenuItem unitsMenuSeparator;
        public readonly Color BackgroudDataColor;
        #endregion

        #region Properties
        public string ChartTitle { get; set; }

        public bool IncludeReferencePositionInDisplay
        {
            get { return includeReferencePositionInDisplay; }
            set { includeReferencePositionInDisplay = value; }
        }
        /// <summary>
        /// When set, supplies the series colour instead of the position's TracesColor, but only for
        /// positions whose TracesColor is not empty.
        /// </summary>
        public Func<MeasurementPositionData<XYDataSeries>, Color> PositionSerieColorGetter { get; set; }
        /// <summary>
        /// Does the actual drawing; while null, Draw only stores its arguments and returns null.
        /// </summary>
        public IChartDrawing ChartDrawing { get; set; }

        /// <summary>
        /// The cast throws if ChartPanel holds a chart that is not a LineChart.
        /// </summary>
        public LineChart Chart => (LineChart)ChartPanel.Chart;
        #endregion

        #region Constructor
        public FrequencySeriesChartPanel()
        {
            BackgroudDataColor = Color.LightGray;
            InitializeComponent();
            // Runs after InitializeComponent because it reaches the context menu through Chart and
            // ChartPanel.
            AddFrequencyUnitSwitching();
            this.IncludeReferencePositionInDisplay = true;
        }
        #endregion

        #region IChartDrawing
        /// <summary>
        /// Stores the arguments before delegating, so a later Refresh replays the same data;
        /// refresh is passed through unchanged.
        /// </summary>
        public virtual List<XYDataSeries> Draw(MeasurementData<XYDataSeries> data, MeasurementControlDataInfo measurementControlDataInfo, bool refresh = true)
        {
            _data = data;
            _measurementControlDataInfo = measurementControlDataInfo;

            if (ChartDrawing != null)
                return ChartDrawing.Draw(data, measurementControlDataInfo, refresh);
            else
                return null;
        }
        #endregion

        #region Methods
        protected void AddFrequencyUnitSwitching()
        {
            MenuItem mi;
            // In WinForms a MenuItem whose text is "-" renders as a separator line.
            unitsMenuSeparator = new MenuItem("-");
            Chart.ContextMenu.MenuItems.Add(unitsMenuSeparator);
            unitsMenu = new MenuItem("Frequency unit");
            Chart.ContextMenu.MenuItems.Add(unitsMenu);

            mi = new MenuItem("Hz");
            // Each unit item sets the module-wide unit and then redraws from the stored data.
            mi.Click += (o, x) => { ModuleController.Module.UiState.FrequencyUnit = FrequencyUnit.Hz; this.Refresh(); };
            unitsMenu.MenuItems.Add(mi);

            mi = new MenuItem("kHz");
            mi.Click += (o, x) => { ModuleController.Module.UiState.FrequencyUnit = FrequencyUnit.kHz; this.Refresh(); };
            unitsMenu.MenuItems.Add(mi);

            mi = new MenuItem("MHz");
            mi.Click += (o, x) => { ModuleController.Module.UiState.FrequencyUnit = FrequencyUnit.MHz; this.Refresh(); };
            unitsMenu.MenuItems.Add(mi);

            mi = new MenuItem("GHz");
            mi.Click += (o, x) => { ModuleController.Module.UiState.FrequencyUnit = FrequencyUnit.GHz; this.Refresh(); };
            unitsMenu.MenuItems.Add(mi);
        }

        /// <summary>
        /// Detaches the separator and submenu added by AddFrequencyUnitSwitching.
        /// </summary>
        public void RemoveFrequencyUnitSwitching()
        {
            Chart.ContextMenu.MenuItems.Remove(unitsMenuSeparator);
            Chart.ContextMenu.MenuItems.Remove(unitsMenu);
        }

        public void Refresh()
        {
            List<XYDataSeries> series = Draw(_data, _measurementControlDataInfo, true);
            if (DataRefresh != null)
                DataRefresh.Invoke(series);
        }

        /// <summary>
        /// Walks positions in order and keeps the series of active positions whose getter result is
        /// non-null. Example: A active, B inactive, C active and selected gives series [A, C] and
        /// SelectedIndex 1. The index stays -1 when the selected position is filtered out. Colours
        /// are written onto the returned series objects themselves.
        /// </summary>
        protected DisplayData GetPositionsActiveTracesData(Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> seriesGetter)
        {
            List<XYDataSeries> series = new List<XYDataSeries>();
            int selectedIndex = -1;
            foreach (MeasurementPositionData<XYDataSeries> position in _data.PositionsData)
            {
                if (!position.IsReference || IncludeReferencePositionInDisplay)
                {
                    XYDataSeries ds = seriesGetter.Invoke(position);
                    if (position.Active && ds != null)
                    {
                        // Series.Count is read before Add, so it equals the index this series will
                        // take.
                        if (position == _measurementControlDataInfo.SelectedPosition)
                            selectedIndex = series.Count;
                        series.Add(ds);
                        if (!position.TracesColor.IsEmpty)
                        {
                            if (PositionSerieColorGetter != null)
                                ds.Color = PositionSerieColorGetter(position);
                            else
                                ds.Color = position.TracesColor;
                        }
                    }
                }
            }
            return new DisplayData(series, selectedIndex);
        }


        protected DisplayData GetPositionsActiveTracesData()
        {
            // The null-conditional makes positions without an ActiveTrace yield null, so the loop
            // skips them.
            return GetPositionsActiveTracesData(position => position.ActiveTrace?.DataSeries);
        }


        protected DisplayData GetPositionsActiveTracesResultsData()
        {
            return GetPositionsActiveTracesData(position => position.ActiveTrace?.ResultData);
        }

        protected DisplayData GetPositionsActiveTracesResultsData1()
        {
            return GetPositionsActiveTracesData(position => position.ActiveTrace?.ResultsData1);
        }

        protected DisplayData GetPositionsActiveTracesResultsData2()
        {
            return GetPositionsActiveTracesData(position => position.ActiveTrace?.ResultData2);
        }

        /// <summary>
        /// Unlike the series helpers, this ignores Active and keeps every position with auxiliary
        /// data, applying only the reference filter. The cast through object throws if
        /// AuxiliaryData is not a T.
        /// </summary>
        public List<T> GetPositionsAuxiliaryData<T>()
        {
            List<T> values = new List<T>();
            foreach (MeasurementPositionData<XYDataSeries> data in _data.PositionsData)
            {
                if (data.AuxiliaryData != null)
                {
                    if (data.IsReference)
                    {
                        if (IncludeReferencePositionInDisplay)
                            values.Add((T)(object)data.AuxiliaryData);
                    }
                    else
                        values.Add((T)(object)data.AuxiliaryData);
                }
            }
            return values;
        }
        #endregion

        #region Inner class(es)
        /// <summary>
        /// Pairs the collected series with the index of the selected position's series, or -1.
        /// </summary>
        protected class DisplayData
        {
            public readonly List<XYDataSeries> DataSeries;
            public readonly int SelectedIndex;

            public DisplayData(List<XYDataSeries> dataSeries, int selectedIndex)
            {
                DataSeries = dataSeries;
                SelectedIndex = selectedIndex;
            }
        }
        #endregion

    }
}
