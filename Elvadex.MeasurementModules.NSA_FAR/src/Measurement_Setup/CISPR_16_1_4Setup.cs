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
    public partial class CISPR_16_1_4Setup : MeasurementSetup
    {

        /// <summary>
        /// Gets the measurement settings.
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once UnusedMember.Global
        public MeasurementSettings MeasurementSettings => ((MeasurementLogicAdapter<MeasurementSettings>)MeasurementLogic).MeasurementSettings;

        public CISPR_16_1_4Setup(Measurement_Logic.MeasurementLogic measurementLogic)
        {
            MeasurementLogic = measurementLogic;
            Name = "CISPR 16-1-4 (NSA method)";
        }


        /// <summary>
        /// Method will return a list of all the UiElements available for the setup screen.  
        /// This includes the basic settings contained in the measurement setup adapter 
        /// plus any from the measurement setup.
        /// </summary>
        /// <returns>Return list of UiElements.</returns>
        public override List<UIElement> GetSettingsUiElements()
        {
            // Both factor editors are made read-only when the settings are locked; unlike the dual
            // factor setup, no post-edit handler is attached here.
            return new List<UIElement>
            {
                Tools.CreateAntennaFactorControl(this.MeasurementSettings.TransmitAntennaFactor,
                    "Transmit Antenna Factor", this.MeasurementSettings.IsLocked),
                Tools.CreateAntennaFactorControl(this.MeasurementSettings.ReceiveAntennaFactor,
                    "Receive Antenna Factor", this.MeasurementSettings.IsLocked)
            };
        }

        /// <summary>
        /// Check the measurement settings contained within this setup with the hardware configuration.
        /// Method should return error messages for any errors that have been found.
        /// </summary>
        public override void CheckMeasurementSettings()
        {
            // Both factors are checked against the same frequency range, because ComputeFactor
            // needs each of them at every point of the traces.
            SettingsCheck.CheckRange(this.MeasurementSettings.ReceiveAntennaFactor,
                this.MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(this.MeasurementSettings.TransmitAntennaFactor,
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
            return new CombinedAntennaFactorCalculator(this.MeasurementSettings, posId, dirSeries, siteSeries);
        }

        /// <summary>
        /// Calculation class for determining NSA results for this measurement method.
        /// </summary>
        private partial class CombinedAntennaFactorCalculator : ResultCalculators.ResultCalculatorBase
        {
            /// <summary>
            /// Receive antenna factor data.
            /// </summary>
            private readonly FactorData receiveAntennaFactor;

            /// <summary>
            /// Transmit antenna factor data.
            /// </summary>
            private readonly FactorData transmitAntennaFactor;

            public CombinedAntennaFactorCalculator(MeasurementSettings measurementSettings, string posId, XYDataSeries dirSeries, XYDataSeries siteSeries)
                : base(measurementSettings, posId, dirSeries, siteSeries)
            {
                receiveAntennaFactor = measurementSettings.ReceiveAntennaFactor[0];
                transmitAntennaFactor = measurementSettings.TransmitAntennaFactor[0];
            }

            /// <summary>
            /// Calculate the NSA measurement result
            /// </summary>
            /// <returns>Return XYDataSeries containing the result.</returns>
            public override XYDataSeries GetNSA()
            {
                // Cloning the site trace and then clearing it keeps its X unit and series
                // properties but drops its points, so the result gets the site trace's
                // frequencies.
                var resultSeries = (XYDataSeries)SiteLevelSeries.Clone();
                resultSeries.Clear();

                // The unit and label are overwritten after the clone so the site trace's level
                // unit is not carried into the result.
                resultSeries.YUnit = EnumExtensions.ToText(LogUnit.dB);
                resultSeries.YLabel = "NSA";

                int i;
                // The loop runs over the direct trace's count, so the site trace must hold at
                // least that many points at matching indices.
                for (i = 0; i < DirectLevelSeries.Count; i++)
                {
                    // Matching frequencies are needed because the factors are taken at the direct
                    // trace's X while the result is stored at the site trace's X.
                    if (DirectLevelSeries.GetX(i) != SiteLevelSeries.GetX(i))
                    {
                        throw new InvalidOperationException("Unable to calculate result, traces contain different domain values.");
                    }

                    var siteLevelValue = Convert.ToDouble(SiteLevelSeries.GetY(i));
                    // Worked example: direct 90, receive 10, transmit 12, site 40 gives 90 - 10 -
                    // 12 - 40 = 28.
                    var y = ComputeFactor(i) - siteLevelValue;
                    resultSeries.Add(SiteLevelSeries.GetX(i), Convert.ToDecimal(y));
                }

                return resultSeries;
            }

            protected override double ComputeFactor(int i)
            {
                var dirLevelValue = Convert.ToDouble(DirectLevelSeries.GetY(i));
                // The receive factor is interpolated at the measured frequency from its default
                // series, so its table must cover every trace frequency.
                var receiveAntennaFactorValue = receiveAntennaFactor.GetDefaultSeries(true).GetYInterpolated(DirectLevelSeries.GetX(i));

                // ReSharper disable once InvertIf
                if (!receiveAntennaFactorValue.HasValue)
                {
                    // A missing receive value aborts the whole result; the transmit factor is not
                    // looked up at that point.
                    throw new InvalidOperationException("Unable to get value receive antenna factor value for frequency " +
                                                        DirectLevelSeries.GetX(i) + " " +
                                                        DirectLevelSeries.XUnitDisplay);
                }

                // The transmit factor is looked up only after the receive factor has been found,
                // so when both are missing the receive error is the one reported.
                var transmitAntennaFactorValue = transmitAntennaFactor.GetDefaultSeries(true).GetYInterpolated(DirectLevelSeries.GetX(i));

                // ReSharper disable once InvertIf
                if (!transmitAntennaFactorValue.HasValue)
                {
                    throw new InvalidOperationException("Unable to get value transmit antenna factor value for frequency " +
                                                        DirectLevelSeries.GetX(i) + " " +
                                                        DirectLevelSeries.XUnitDisplay);
                }

                // The two separate factors stand in for the single dual factor of the other setup,
                // and both are subtracted from the direct level.
                return dirLevelValue - Convert.ToDouble(receiveAntennaFactorValue) - Convert.ToDouble(transmitAntennaFactorValue);
            }
        }
    }
}
