/*
 * Runs the NSA result calculation for one measurement position and holds the factor-edit handler
 * used by subclasses. ComputeResults compares a position's active trace with the reference
 * position's active trace, both taken through MeasurementLogic, so MeasurementLogic must be set
 * before any results are computed. The subclass supplies the calculator through
 * GetResultsCalculator. That calculator's NSA, deviation and theory series are written into the
 * trace's three result fields. The nested handler copies frequency range and distance from edited
 * factor data into the measurement settings, then raises a settings change.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Settings;

namespace Elvadex.MeasurementModules.NSA_FAR.Measurement_Setup
{
    /// <summary>
    /// Base for NSA/FAR setups. The logic reference and Name are data contract members, so they
    /// travel with the serialized setup.
    /// </summary>
    [Serializable]
    [DataContract]
    abstract public class MeasurementSetup
    {
        /// MEMBERS ///////////////////////////////////////////////////
        [DataMember]
        private Measurement_Logic.MeasurementLogic _measurementLogic;

        /// PROPERTIES ////////////////////////////////////////////////
        [DataMember]
        public string Name { get; protected set; }

        /// <summary>
        /// Gives access to the shared measurement data, including the reference position, that
        /// ComputeResults reads.
        /// </summary>
        public Measurement_Logic.MeasurementLogic MeasurementLogic
        {
            get { return _measurementLogic; }
            set { _measurementLogic = value; }
        }

        public abstract void CheckMeasurementSettings();

        /// <summary>
        /// Returns null when the setup has no schema editing panel of its own.
        /// </summary>
        public virtual UserControl GetSchemaEditingPanel()
        {
            return null;
        }

        /// <summary>
        /// Returns a new empty list each call, so a caller may add to it without affecting other
        /// calls.
        /// </summary>
        public virtual List<UIElement> GetSettingsUiElements()
        {
            List<System.Windows.UIElement> items = new List<System.Windows.UIElement>();
            return items;
        }

        /// <summary>
        /// Subclasses pick the calculator that ComputeResults uses for the given position id and
        /// the pair of series.
        /// </summary>
        public abstract IResultCalculator GetResultsCalculator(string posId, XYDataSeries referenceSeries, XYDataSeries series);

        /// <summary>
        /// Computes result data for the position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="ignoreException">if set to <c>true</c> ignore any exceptions.</param>
        public virtual void ComputeResults(MeasurementPositionData<XYDataSeries> position, bool ignoreException)
        {
            if (position.ActiveTrace == null) return;

            // With ignoreException set, any failure clears all three result fields, so no partial
            // or stale results stay on the trace.
            if (ignoreException)
            {
                try
                {
                    ComputeResults(position);
                }
                catch
                {
                    position.ActiveTrace.ResultData = null;
                    position.ActiveTrace.ResultsData1 = null;
                    position.ActiveTrace.ResultData2 = null;
                }
            }
            else
            {
                ComputeResults(position);
            }
        }

        /// <summary>
        /// Results are computed only when the data meets every check. If the units differ, or are
        /// not dBuV or dBuV/m, the method returns without touching the trace's existing results.
        /// </summary>
        private void ComputeResults(MeasurementPositionData<XYDataSeries> position)
        {
            //Only compute results for non-reference position with a sample.
            if (!position.IsReference && position.ActiveTrace != null && MeasurementLogic.MeasurementData.ReferencePosition.ActiveTrace != null)
            {
                //Get data series.
                var referenceSeries = MeasurementLogic.MeasurementData.ReferencePosition.ActiveTrace.DataSeries;
                var series = position.ActiveTrace.DataSeries;

                if ((referenceSeries != null) && (series != null))
                {
                    //Check that series are the same length.
                    if (referenceSeries.Count != series.Count)
                    {
                        // A point-by-point comparison needs equal lengths; this is the only check
                        // that throws rather than silently skipping.
                        throw new InvalidOperationException("Unable to calculate result, traces differs in size.");
                    }

                    //Check that series unit are the same for both series.
                    if (referenceSeries.YUnit == series.YUnit)
                    {
                        if (referenceSeries.YUnit == LogUnit.dBuV.ToText() || referenceSeries.YUnit == LogUnit.dBuVperm.ToText())
                        {
                            IResultCalculator resultCalculator = GetResultsCalculator(position.Id, referenceSeries, series);

                            XYDataSeries nsaSeriesdB = resultCalculator.GetNSA();
                            XYDataSeries idealSeries = resultCalculator.GetTheory();
                            // The deviation is computed from the NSA series just produced, so
                            // GetNSA must run first.
                            XYDataSeries deviationSeries = resultCalculator.GetDSA(nsaSeriesdB);

                            // ResultData holds NSA in dB, ResultsData1 the deviation from theory,
                            // and ResultData2 the theoretical curve.
                            position.ActiveTrace.ResultData = nsaSeriesdB;
                            position.ActiveTrace.ResultsData1 = deviationSeries;
                            position.ActiveTrace.ResultData2 = idealSeries;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Callback holder that applies the first edited factor's data to the measurement settings
        /// once editing finishes.
        /// </summary>
        protected class DualAntennaFactorDataPostEditHandler
        {
            List<FactorData> factorListData;
            Measurement_Logic.Settings.MeasurementSettings measurementSettings;

            public DualAntennaFactorDataPostEditHandler(List<FactorData> factorListData, Measurement_Logic.Settings.MeasurementSettings measurementSettings)
            {
                this.factorListData = factorListData;
                this.measurementSettings = measurementSettings;
            }

            public void FactorEditingFinished(EntryActionHandler value)
            {
                try
                {
                    if (value.isSuccess)
                    {
                        // Only the first entry of the list is used. An empty list throws here and
                        // is reported by the catch below.
                        var factor = factorListData[0];

                        // The settings are assumed to be FrequencyScanMeasurementSettings,
                        // otherwise the cast throws. A locked frequency range is left as the user
                        // set it.
                        if (!factor.IsEmpty() && !((FrequencyScanMeasurementSettings)measurementSettings).FrequencyRange.IsLocked)
                        {
                            ((FrequencyScanMeasurementSettings)measurementSettings).FrequencyRange.Start.Magnitude = (FrequencyMagnitude)factor.DataSeriesCollection[0].MinFrequency;
                            ((FrequencyScanMeasurementSettings)measurementSettings).FrequencyRange.Stop.Magnitude = (FrequencyMagnitude)factor.DataSeriesCollection[0].MaxFrequency;
                        }

                        // The distance is copied only when the factor's info contains a
                        // "Measurement Distance" pair, independent of the range lock.
                        var measurementDistance = factor.DataInfo.GetPair("Measurement Distance");
                        if (measurementDistance != null)
                        {
                            ((FrequencyScanMeasurementSettings)measurementSettings).Distance.ValueAsString = measurementDistance.Value;
                        }

                        measurementSettings.FireSettingChanged(factor);
                    }
                }
                catch(Exception ex)
                {
                    // Any failure is shown as an error instead of propagating to the editor.
                    ApplicationMessageHandler.ShowError("Invalid factor data", ex);
                }
            }        
        }
    }
}
