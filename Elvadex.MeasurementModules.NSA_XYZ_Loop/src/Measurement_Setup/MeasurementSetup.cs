/*
 * Base for serializable measurement setups that hold a measurement logic object and turn each
 * position's trace into result data. ComputeResults compares a position's active trace with the
 * reference position's trace, asks the subclass for an IResultCalculator, and stores its DSA and
 * measured series on the position's trace. MeasurementLogic must be assigned before results are
 * computed, because the private overload reads the reference position through it. A nested handler
 * copies frequency range, antenna heights and distance from edited theoretical factor data back
 * into the settings.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings;
using Elvadex.MeasurementLogic.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Controls;
using System.Windows;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic;
using FrequencyRange = Elvadex.Hardware.Drivers.Parameter.FrequencyRange;

namespace Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Setup
{
    [Serializable]
    [DataContract]
    public abstract class MeasurementSetup
    {
        private string name;
        /// <summary>
        /// Serialized together with Name; the MeasurementLogic property exposes this field but is
        /// not itself a data member.
        /// </summary>
        [DataMember] 
        private Measurement_Logic.MeasurementLogic _measurementLogic;

        [DataMember]
        public string Name
        {
            get { return name; }
            protected set { name = value; }
        }

        public Measurement_Logic.MeasurementLogic MeasurementLogic
        {
            get { return _measurementLogic; }
            set { _measurementLogic = value; }
        }

        /// <summary>
        /// Can return null if measurement does not have schema.
        /// </summary>
        public virtual UserControl GetSchemaEditingPanel()
        {
            return null;
        }

        public virtual List<UIElement> GetSettingsUiElements()
        {
            return new List<UIElement>();
        }

        /// <summary>
        /// Computes result data for specified measurement position.
        /// </summary>
        public virtual void ComputeResults(MeasurementPositionData<XYDataSeries> position, bool ignoreException)
        {
            if (position.ActiveTrace == null)
            {
                return;
            }

            // With ignoreException set, any failure during the computation clears both result
            // fields instead of propagating, so the position shows no stale results.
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
                }
            }
            else
            {
                ComputeResults(position);
            }
        }

        private void ComputeResults(MeasurementPositionData<XYDataSeries> position)
        {
            // The reference position is never compared with itself, and nothing is computed until
            // the reference position has an active trace.
            if (position.IsReference || position.ActiveTrace == null || MeasurementLogic.MeasurementData.ReferencePosition.ActiveTrace == null)
            {
                return;
            }

            XYDataSeries referenceSeries = MeasurementLogic.MeasurementData.ReferencePosition.ActiveTrace.DataSeries;
            XYDataSeries series = position.ActiveTrace.DataSeries;

            if (referenceSeries != null && series != null)
            {
                // Equal point counts are required here; matching X values are checked later by the
                // calculator.
                if(referenceSeries.Count != series.Count)
                {
                    throw new InvalidOperationException("Unable to calculate result, traces differs in size.");
                }

                // Results are produced only when both traces share the same Y unit and that unit
                // is dB or dBm; otherwise the existing result fields are left untouched.
                if (referenceSeries.YUnit == series.YUnit)
                {
                    if (referenceSeries.YUnit == LogUnit.dB.ToText() || referenceSeries.YUnit == LogUnit.dBm.ToText())
                    {
                        IResultCalculator resultData = GetResultsCalculator(position.Id, referenceSeries, series);

                        // ResultData gets the DSA series and ResultsData1 gets the subclass's
                        // measured series.
                        position.ActiveTrace.ResultData = resultData.GetDSA();
                        position.ActiveTrace.ResultsData1 = resultData.GetMeasuredData();
                    }
                }
            }
        }

        public abstract void CheckMeasurementSettings();

        /// <summary>
        /// Subclasses build the calculator for a position id from the reference and active series.
        /// </summary>
        public abstract IResultCalculator GetResultsCalculator(string posId, XYDataSeries referenceSeries, XYDataSeries series);

        /// <summary>
        /// Handler for factor data editing.
        /// </summary>
        protected class SiteRefNSAFactorDataPostEditHandler
        {
            private List<FactorData> factorListData;
            private MeasurementSettings measurementSettings;

            public SiteRefNSAFactorDataPostEditHandler(List<FactorData> factorListData, MeasurementSettings measurementSettings)
            {
                this.factorListData = factorListData;
                this.measurementSettings = measurementSettings;
            }

            /// <summary>
            /// Only a successful edit is applied. The first factor entry must be Theoretical_NSIL,
            /// and a failed cast or any other exception is shown as an error rather than thrown.
            /// </summary>
            public void FactorEditingFinished(EntryActionHandler value)
            {
                try
                {
                    if (value.isSuccess)
                    {
                        Theoretical_NSIL factorData = (Theoretical_NSIL)factorListData[0];

                        if (factorData.IsEmpty() == false)
                        {
                            // A locked frequency range is kept; otherwise start and stop follow
                            // the first data series' minimum and maximum frequency.
                            if ((measurementSettings.FrequencyRange as DeviceParameterRange<FrequencyRange>).IsLocked == false)
                            {
                                (measurementSettings.FrequencyRange as RangeParameter<FrequencyRange>).Start.Magnitude = factorData.DataSeriesCollection[0].MinFrequency;
                                (measurementSettings.FrequencyRange as RangeParameter<FrequencyRange>).Stop.Magnitude = factorData.DataSeriesCollection[0].MaxFrequency;
                            }

                            // Heights and distance are copied through their string values.
                            measurementSettings.AntennaHeightSettings.RxHeight.ValueAsString = factorData.GetRXHeight().ValueAsString;
                            measurementSettings.AntennaHeightSettings.TxHeight.ValueAsString = factorData.GetTXHeight().ValueAsString;

                            measurementSettings.Distance.ValueAsString = factorData.GetTXDistance().ValueAsString;
                        }

                        // Listeners are notified after every successful edit, even when the factor
                        // data is empty and nothing was copied.
                        measurementSettings.FireSettingChanged(null);
                    }
                }
                catch (Exception ex)
                {
                    ApplicationMessageHandler.ShowError("Invalid factor data", ex);
                }
            }
        }
    }
}
