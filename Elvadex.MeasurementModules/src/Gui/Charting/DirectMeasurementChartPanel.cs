/*
 * Charts the traces of the measurement's reference position on top of the base frequency panel. In
 * Positions view it shows only that position's active trace. In Traces or Timeline view it shows
 * all of its traces and highlights the selected trace when the selected position is the reference
 * one. The title comes from the reference position's name, and the series go to
 * ModuleController.DisplayDataInChart and are then returned.
 */
using System;
using System.Collections.Generic;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.Gui.MeasurementControl;

namespace Elvadex.MeasurementModules.Gui.Charting
{
    public class DirectMeasurementChartPanel : FrequencySeriesChartPanel
    {
        public override List<XYDataSeries> Draw(MeasurementData<XYDataSeries> data, MeasurementControlDataInfo measurementControlDataInfo, bool refresh = true)
        {
            // The base draw always runs with refresh true, whatever the caller passed, and its
            // returned list is discarded.
            base.Draw(data, measurementControlDataInfo, true);

            if (measurementControlDataInfo == null)
            {
                // When no info is given, a default one selecting the data's current position
                // stands in.
                measurementControlDataInfo = new MeasurementControlDataInfo { SelectedPosition = data.CurrentPosition };
            }

            List<XYDataSeries> seriesData = new List<XYDataSeries>();
            int[] selectedSeriesIndex = null;

            string title = "";

            MeasurementPositionData<XYDataSeries> posData = data?.ReferencePosition;

            if (posData != null)
            {
                if (measurementControlDataInfo.View == MeasurementDataControlView.Positions)
                {
                    if (posData.ActiveTrace != null)
                    {
                        seriesData.Add(posData.ActiveTrace.DataSeries);
                    }
                }
                else if ((measurementControlDataInfo.View == MeasurementDataControlView.Traces) ||
                        (measurementControlDataInfo.View == MeasurementDataControlView.Timeline))
                {
                    seriesData = posData.GetTracesData();
                // IndexOf gives -1 when the selected trace's series is not in the list, and that
                // value is passed on as the highlight index.
                if ((measurementControlDataInfo.SelectedPosition == posData) && (measurementControlDataInfo.SelectedTrace != null))
                   {
                       selectedSeriesIndex = new int[] {seriesData.IndexOf(measurementControlDataInfo.SelectedTrace.DataSeries)};
                   }
                }

                // Without a reference position the title stays empty, which also clears the
                // previous chart title.
                title = posData.Name + " - Traces";
            }

            Chart.Title = title;
            ModuleController.DisplayDataInChart(Chart, seriesData, false, refresh, selectedSeriesIndex);

            return seriesData;
        }
    }
}
