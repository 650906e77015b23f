/*
 * Defines an abstract base for a measurement setup. It carries a serialized name and a measurement
 * logic object, and it offers default UI hooks that subclasses can override. A nested handler
 * copies the frequency range, transmit antenna heights and distance from an edited factor entry
 * into the measurement settings. ComputeResults compares a position's active trace against the
 * reference position's trace. It uses a calculator supplied by the subclass and stores three
 * result series on that trace. MeasurementLogic must be assigned before results are computed,
 * because the reference trace is read through it.
 */
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Elvadex.Common;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers;

namespace Elvadex.MeasurementModules.NSA_SAC.Measurement_Setup {
    /// <summary>
    /// Only members marked DataMember take part in data-contract serialization, which here means
    /// the logic field and Name.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class MeasurementSetup {

        [DataMember]
        private Measurement_Logic.MeasurementLogic _measurementLogic;

        [DataMember]
        public string Name { get; protected set; }

        public Measurement_Logic.MeasurementLogic MeasurementLogic {
            get { return _measurementLogic; }
            set { _measurementLogic = value; }
        }


        /// <summary>
        /// The base class has no editing panel and returns null; callers must handle that.
        /// </summary>
        public virtual UserControl GetSchemaEditingPanel() {
            return null;
        }

        /// <summary>
        /// Each call returns a new empty list, so callers may add to it without affecting other
        /// calls.
        /// </summary>
        public virtual List<UIElement> GetSettingsUiElements() {
            return new List<UIElement>();
        }


        /// <summary>
        /// Pushes values from edited dual antenna factor data back into the settings once an edit
        /// finishes successfully.
        /// </summary>
        protected class DualAntennaFactorDataPostEditHandler {

            private readonly MeasurementSettings _measurementSettings;

            private readonly List<FactorData> _factorListData;

            public DualAntennaFactorDataPostEditHandler(List<FactorData> factorListData, MeasurementSettings measurementSettings) {
                _factorListData = factorListData;
                _measurementSettings = measurementSettings;
            }

            /// <summary>
            /// Only the first list entry is used, and it is cast to DAF_OATS. An empty list, an
            /// entry of another type or missing data all throw. The catch block reports these as
            /// invalid factor data instead of letting them propagate.
            /// </summary>
            public void FactorEditingFinished(EntryActionHandler value)
            {
                try {
                    if (value.isSuccess) {
                        DAF_OATS daf = (DAF_OATS)_factorListData[0];
                        // The frequency range is replaced only when the factor data has content
                        // and the range is not locked. Heights and distance are copied in either
                        // case.
                        if (!daf.IsEmpty() && !_measurementSettings.FrequencyRange.IsLocked) {
                            _measurementSettings.FrequencyRange.Start.Magnitude = daf.DataSeriesCollection[0].MinFrequency;
                            _measurementSettings.FrequencyRange.Stop.Magnitude = daf.DataSeriesCollection[0].MaxFrequency;
                        }
                        _measurementSettings.TransmitAntennaHeightSettings.HorizontalLower.ValueAsString = daf.GetTXHeight(NSASACPositions.HLC).ValueAsString;
                        _measurementSettings.TransmitAntennaHeightSettings.HorizontalUpper.ValueAsString = daf.GetTXHeight(NSASACPositions.HUC).ValueAsString;
                        _measurementSettings.TransmitAntennaHeightSettings.VerticalLower.ValueAsString = daf.GetTXHeight(NSASACPositions.VLC).ValueAsString;
                        _measurementSettings.TransmitAntennaHeightSettings.VerticalUpper.ValueAsString = daf.GetTXHeight(NSASACPositions.VUC).ValueAsString;
                        _measurementSettings.Distance.ValueAsString = daf.GetTXDistance().ValueAsString;

                        // The change notification comes after every field is written, so listeners
                        // see a consistent set of values.
                        _measurementSettings.FireSettingChanged(daf);
                    }
                } catch (Exception e) {
                    ApplicationMessageHandler.ShowError("Invalid factor data", e);
                }
            }
        }

        public abstract void CheckMeasurementSettings();

        /// <summary>
        /// With ignoreException set, any failure clears all three result series rather than leaving
        /// results from an earlier calculation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void ComputeResults(MeasurementPositionData<XYDataSeries> position, bool ignoreException) {
            if (position.ActiveTrace == null) {
                return;
            }
            if (ignoreException) {
                try {
                    ComputeResults(position);
                } catch {
                    position.ActiveTrace.ResultData = null;
                    position.ActiveTrace.ResultsData1 = null;
                    position.ActiveTrace.ResultData2 = null;
                }
            } else {
                ComputeResults(position);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ComputeResults(MeasurementPositionData<XYDataSeries> position) {
            // The reference position gets no results of its own. A missing trace returns without
            // changing any existing results.
            if (position.IsReference ||
                position.ActiveTrace == null ||
                this.MeasurementLogic.MeasurementData.ReferencePosition.ActiveTrace == null) {
                return;
            }
            XYDataSeries refSeries = this.MeasurementLogic.MeasurementData.ReferencePosition.ActiveTrace.DataSeries;
            XYDataSeries series = position.ActiveTrace.DataSeries;
            if (refSeries == null || series == null) {
                return;
            }
            // A mismatch in point count throws here. Through the public overload with
            // ignoreException set, this ends with cleared results.
            if (refSeries.Count != series.Count) {
                throw new InvalidOperationException(
                    "Unable to calculate result, traces differs in size.");
            }

            // Differing or unsupported Y units return silently and leave the previous results in
            // place. Only level and field-strength units (dBuV or dBuV/m) are accepted.
            if (refSeries.YUnit != series.YUnit) {
                return;
            }
            if (refSeries.YUnit != LogUnit.dBuV.ToText() && refSeries.YUnit != LogUnit.dBuVperm.ToText()) {
                return;
            }
            // The NSA trace is computed first because the DSA trace is derived from it.
            IResultCalculator resCalc = GetResultsCalculator(position.Id, refSeries, series);
            XYDataSeries nsaTrace = resCalc.GetNSA();
            XYDataSeries theoryTrace = resCalc.GetTheory();
            XYDataSeries dsaTrace = resCalc.GetDSA(nsaTrace);

            // ResultData holds NSA, ResultsData1 holds DSA and ResultData2 holds the theoretical
            // trace.
            position.ActiveTrace.ResultData = nsaTrace;
            position.ActiveTrace.ResultsData1 = dsaTrace;
            position.ActiveTrace.ResultData2 = theoryTrace;
        }

        /// <summary>
        /// Subclasses choose the calculator, which may differ for each position id.
        /// </summary>
        public abstract IResultCalculator GetResultsCalculator(string posId, XYDataSeries referenceSeries, XYDataSeries series);
    }

}
