using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.Settings;
using Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic.Settings;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml.Serialization;
using MeasurementSettings = Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic.Settings.MeasurementSettings;

namespace Elvadex.MeasurementModules.NSA_FAR.Measurement_Setup
{
    /// <summary>
    /// Measurement setup class specific for this type of measurement.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class DualAntennaFactorSetup : MeasurementSetup
    {
        /// <summary>
        /// Gets the measurement settings.
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once UnusedMember.Global
        public MeasurementSettings MeasurementSettings => ((MeasurementLogicAdapter<MeasurementSettings>)MeasurementLogic).MeasurementSettings;

        public DualAntennaFactorSetup(Measurement_Logic.MeasurementLogic measurementLogic)
        {
            MeasurementLogic = measurementLogic;
            Name = "ARC Transmission Loss Method";
        }

        /// <summary>
        /// Method will return a list of all the UiElements available for the setup screen.  
        /// This includes the basic settings contained in the measurement setup adapter 
        /// plus any from the measurement setup.
        /// </summary>
        /// <returns>Return list of UiElements.</returns>
        public override List<UIElement> GetSettingsUiElements()
        {
            // Create data edit control for Antenna Factor
            var antennaFactorEdit = Tools.CreateAntennaFactorControl(MeasurementSettings.DualAntennaFactor,
                "Dual Antenna Factor", true);

            // Create action handler to process events from the Antenna Factor data edit control
            var antennaFactorDataEditHandler = new DualAntennaFactorDataPostEditHandler(
                MeasurementSettings.DualAntennaFactor, MeasurementSettings);

            // Register handler with data edit control
            antennaFactorEdit.EntryEditingFinished += antennaFactorDataEditHandler.FactorEditingFinished;

            // Return collection of UiElements comprising the data edit controls for the Antenna Factors
            return new List<UIElement> { antennaFactorEdit };
        }

        /// <summary>
        /// Check the measurement settings contained within this setup with the hardware configuration.
        /// Method should return error messages for any errors that have been found.
        /// </summary>
        public override void CheckMeasurementSettings()
        {
            // Runs a range check of the dual antenna factor against the configured frequency
            // range, so that missing coverage shows up before a run rather than as an
            // interpolation failure in ComputeFactor.
            SettingsCheck.CheckRange(this.MeasurementSettings.DualAntennaFactor,
                this.MeasurementSettings.FrequencyRange);
        }

        /// <summary>
        /// Get the result calculator object appropriate for the measurement result 
        /// adhering to interface IResultCalculator
        /// </summary>
        /// <param name="posId">Position label</param>
        /// <param name="dirSeries">Direct level</param>
        /// <param name="siteSeries">Site level</param>
        /// <returns>Result calculator object.</returns>
        public override IResultCalculator GetResultsCalculator(string posId, XYDataSeries dirSeries, XYDataSeries siteSeries)
        {
            return new DualAntennaFactorCalculator(this.MeasurementSettings, posId, dirSeries, siteSeries);
        }

        /// <summary>
        /// Calculation class for determining NSA results for this measurement method.
        /// </summary>
        private partial class DualAntennaFactorCalculator : ResultCalculators.ResultCalculatorBase
        {
            /// <summary>
            /// Dual antenna factor series used for the calculation.
            /// </summary>
            private XYDataSeries dualAntennaFactorSeries;

            public DualAntennaFactorCalculator(MeasurementSettings measurementSettings, string posId, XYDataSeries dirSeries, XYDataSeries siteSeries)
                : base(measurementSettings, posId, dirSeries, siteSeries)
            {
                dualAntennaFactorSeries = measurementSettings.DualAntennaFactor[0].GetDefaultSeries(true);
            }

            /// <summary>
            /// Calculate the NSA measurement result
            /// </summary>
            /// <returns>Return XYDataSeries containing the result.</returns>
            public override XYDataSeries GetNSA()
            {
                // Cloning the site trace and then clearing it keeps its X unit and other series
                // properties but drops its points, so the result is filled fresh on the site
                // trace's frequencies.
                var resultSeries = (XYDataSeries)SiteLevelSeries.Clone();
                resultSeries.Clear();

                // The unit and label are set after the clone so they replace the site trace's
                // level unit; NSA is reported in dB.
                resultSeries.YUnit = EnumExtensions.ToText(LogUnit.dB);
                resultSeries.YLabel = "NSA";

                int i;
                // The loop is bounded by the direct trace's count, so the site trace must have at
                // least as many points; GetX on the site trace is read at the same index.
                for (i = 0; i < DirectLevelSeries.Count; i++)
                {
                    // Both traces must share frequency points index by index, because the factor
                    // is looked up at the direct trace's X while the result is stored at the site
                    // trace's X.
                    if (DirectLevelSeries.GetX(i) != SiteLevelSeries.GetX(i))
                    {
                        throw new InvalidOperationException("Unable to calculate result, traces contain different domain values.");
                    }

                    var siteLevelValue = Convert.ToDouble(SiteLevelSeries.GetY(i));
                    // Worked example: direct 90, factor 20, site 40 gives (90 - 20) - 40 = 30.
                    var y = ComputeFactor(i) - siteLevelValue;
                    resultSeries.Add(SiteLevelSeries.GetX(i), Convert.ToDecimal(y));
                }

                return resultSeries;
            }

            protected override double ComputeFactor(int i)
            {
                var dirLevelValue = Convert.ToDouble(DirectLevelSeries.GetY(i));
                // The factor is interpolated at the measured frequency, so the factor table need
                // not share the traces' frequency points, but it must cover them.
                var dualAntennaFactorValue = dualAntennaFactorSeries.GetYInterpolated(DirectLevelSeries.GetX(i));

                // ReSharper disable once InvertIf
                if (!dualAntennaFactorValue.HasValue)
                {
                    // A null interpolation ends the whole calculation rather than skipping the
                    // point, so no partial result curve is returned.
                    throw new InvalidOperationException("Unable to get value Dual Antenna Factor value for frequency " +
                                                        DirectLevelSeries.GetX(i) + " " +
                                                        DirectLevelSeries.XUnitDisplay);
                }

                // The single dual factor is subtracted from the direct level; GetNSA then
                // subtracts the site level from this value.
                return dirLevelValue - Convert.ToDouble(dualAntennaFactorValue);
            }
        }
    }
}
