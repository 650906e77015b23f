/*
 * Builds the settings controls and a per-position result calculator for a normalized site
 * attenuation measurement. That calculator corrects the direct trace by the transmit and receive
 * antenna factors and by an optional geometry-specific factor. Every member reads its settings
 * through the adapter that the constructor stores as MeasurementLogic. A caller gets one
 * calculator per position from GetResultsCalculator. Its GetNSA walks the direct and site traces
 * point by point, asks GetDelta for the corrected direct level and subtracts the site level.
 * CheckMeasurementSettings range-checks the transmit and receive factors.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.Settings;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings;
using MeasurementSettings = Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings.MeasurementSettings;

namespace Elvadex.MeasurementModules.NSA_SAC.Measurement_Setup
{
    [Serializable]
    [DataContract]
    public class ANSI_C634Setup : MeasurementSetup
    {
        /// <summary>
        /// Casts on each read: if MeasurementLogic is not a MeasurementLogicAdapter of these
        /// settings the cast throws InvalidCastException, and a null MeasurementLogic gives a
        /// NullReferenceException.
        /// </summary>
        public MeasurementSettings MeasurementSettings => ((MeasurementLogicAdapter<MeasurementSettings>) MeasurementLogic).MeasurementSettings;

        public ANSI_C634Setup(Measurement_Logic.MeasurementLogic measurementLogic)
        {
            // Assigned first because the MeasurementSettings property, and through it every other
            // member, depends on it.
            MeasurementLogic = measurementLogic;
            Name = "ANSI C63.5 (GSCF)";
        }

        public override List<UIElement> GetSettingsUiElements()
        {
            // The geometry control always gets true as its third argument, while the transmit and
            // receive controls follow IsLocked; each call builds new controls and a new edit
            // handler bound to the current settings object.
            var geometrySpecificAntennaFactorUi = Tools.CreateAntennaFactorControl(MeasurementSettings.GeometrySpecificAntennaFactor, "Geometry Specific Correction Factor", true);
            geometrySpecificAntennaFactorUi.EntryEditingFinished +=
                    new DualAntennaFactorDataPostEditHandler(MeasurementSettings.GeometrySpecificAntennaFactor, MeasurementSettings)
                            .FactorEditingFinished;
            // The returned order is transmit, receive, then the geometry-specific factor control.
            return new List<UIElement>
                   {
                           Tools.CreateAntennaFactorControl(MeasurementSettings.TransmitAntennaFactor, "Transmit Antenna Factor", MeasurementSettings.IsLocked),
                           Tools.CreateAntennaFactorControl(MeasurementSettings.ReceiveAntennaFactor, "Receive Antenna Factor", MeasurementSettings.IsLocked),
                           geometrySpecificAntennaFactorUi
                   };
        }

        public override IResultCalculator GetResultsCalculator(string posId,
                                                               XYDataSeries dirSeries,
                                                               XYDataSeries siteSeries)
        {
            return new ReceiveAntennaResultCalculator(MeasurementSettings, posId,
                                                      dirSeries,
                                                      siteSeries);
        }

        public override void CheckMeasurementSettings()
        {
            // Only the receive and transmit factors are range-checked here; gaps in the
            // geometry-specific factor surface later, when GetDelta throws for a frequency it
            // cannot interpolate.
            SettingsCheck.CheckRange(MeasurementSettings.ReceiveAntennaFactor, MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(MeasurementSettings.TransmitAntennaFactor, MeasurementSettings.FrequencyRange);
        }

        /// <summary>
        /// Resolves the factor data once at construction so that GetDelta does not look it up again
        /// for every point.
        /// </summary>
        private class ReceiveAntennaResultCalculator : ResultCalculatorBase
        {
            private readonly FactorData receiveAntennaFactor;
            private readonly FactorData transmitAntennaFactor;
            private readonly XYDataSeries gsfcSeries;

            public ReceiveAntennaResultCalculator(MeasurementSettings measurementSettings, string posId, XYDataSeries dirSeries, XYDataSeries siteSeries)
                    : base(measurementSettings, posId, dirSeries, siteSeries)
            {
                // Only the first entry of each factor list is used, so each list needs at least
                // one entry when the calculator is built.
                receiveAntennaFactor = measurementSettings.ReceiveAntennaFactor[0];
                transmitAntennaFactor = measurementSettings.TransmitAntennaFactor[0];
                // When this is null, GetDelta leaves the geometry term at zero instead of failing.
                gsfcSeries = GSCFData.GetFactorDataForPosition(posId, measurementSettings.GeometrySpecificAntennaFactor);
            }

            /// <summary>
            ///     Calculates the NSA spectrum according to ANST C-63.4, Annex E.1 section f.4 ((6))
            /// </summary>
            public override XYDataSeries GetNSA()
            {
                // Cloning and then clearing gives an empty result series that starts from the site
                // series' properties; only the Y unit and label are changed afterwards.
                var nsa = (XYDataSeries) siteSeries.Clone();
                nsa.Clear();
                nsa.YUnit = LogUnit.dB.ToText();
                nsa.YLabel = "NSA";

                // The loop runs over the direct trace's count and reads siteSeries at the same
                // index, so the site trace must have at least as many points, with the same X
                // value at each index.
                for (var i = 0; i < dirSeries.Count; i++)
                {
                    if (dirSeries.GetX(i) != siteSeries.GetX(i))
                    {
                        throw new InvalidOperationException("Unable to calculate result, traces contain different domain values.");
                    }

                    var site = Convert.ToDouble(siteSeries.GetY(i));
                    // Example: direct -20 dB, receive factor 15, transmit factor 12 and geometry
                    // factor 1 give a delta of -48; with a site value of -70 dB the NSA point is
                    // -48 - (-70) = 22 dB.
                    var value = GetDelta(i) - site;
                    nsa.Add(siteSeries.GetX(i), Convert.ToDecimal(value));
                }
                return nsa;
            }


            /// <summary>
            ///     Direct spectrum minus the receive and transmit antenna factors and,
            ///     when present, the geometry specific correction factor
            /// </summary>
            /// <param name="i">Index of the spectrum to calculate</param>
            /// <returns>Value in dB</returns>
            protected override double GetDelta(int i)
            {
                var direct = Convert.ToDouble(dirSeries.GetY(i));
                // Factors are interpolated at the direct trace's X value; a null result means no
                // value was found there, and this aborts the whole calculation rather than leaving
                // a gap.
                var receive = receiveAntennaFactor.GetDefaultSeries(true).GetYInterpolated(dirSeries.GetX(i));
                if (receive == null)
                {
                    throw new InvalidOperationException("Unable to get value receive antenna factor value for frequency " + dirSeries.GetX(i)
                                                        + " "
                                                        + dirSeries.XUnitDisplay);
                }

                var transmit = transmitAntennaFactor.GetDefaultSeries(true).GetYInterpolated(dirSeries.GetX(i));
                if (transmit == null)
                {
                    throw new InvalidOperationException("Unable to get value transmit antenna factor value for frequency " + dirSeries.GetX(i)
                                                        + " "
                                                        + dirSeries.XUnitDisplay);
                }

                // Starts at zero so that, without geometry data, the final subtraction leaves the
                // antenna-corrected value unchanged.
                decimal? gsfc = 0m;
                if (gsfcSeries != null)
                {
                    gsfc = gsfcSeries.GetYInterpolated(dirSeries.GetX(i));
                    if (gsfc == null)
                    {
                        throw new InvalidOperationException("Unable to get value GSFC value for frequency " + dirSeries.GetX(i)
                                                            + " "
                                                            + dirSeries.XUnitDisplay);
                    }
                }

                // All terms are in dB, so the corrections are subtracted; each nullable term was
                // checked above, so none of them reaches this line as null.
                return direct - Convert.ToDouble(receive) - Convert.ToDouble(transmit) - Convert.ToDouble(gsfc);
            }
        }
    }
}
