/*
 * Builds the transmit and receive antenna factor controls and a per-position calculator that turns
 * a direct trace and a site trace into a normalized site attenuation trace. Settings are read
 * through the MeasurementLogic adapter, which nothing in this class assigns, so it must be set
 * before any member runs. GetNSA walks both traces by index, calls GetDelta for the direct level
 * minus both antenna factors, and subtracts the site level. CheckMeasurementSettings range-checks
 * the same two factors.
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
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings;
using MeasurementSettings = Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings.MeasurementSettings;

namespace Elvadex.MeasurementModules.NSA_SAC.Measurement_Setup
{
    [Serializable]
    [DataContract]
    [Obsolete]
    public class ANSI_C634Setup_old : MeasurementSetup
    {
        /// <summary>
        /// Throws InvalidCastException when MeasurementLogic holds another logic type, and
        /// NullReferenceException when it is unset.
        /// </summary>
        public MeasurementSettings MeasurementSettings => ((MeasurementLogicAdapter<MeasurementSettings>) MeasurementLogic).MeasurementSettings;

        public override List<UIElement> GetSettingsUiElements()
        {
            // Both controls are locked or unlocked together through IsLocked, and no edit handler
            // is attached to either.
            return new List<UIElement>
                   {
                           Tools.CreateAntennaFactorControl(MeasurementSettings.TransmitAntennaFactor, "Transmit Antenna Factor", MeasurementSettings.IsLocked),
                           Tools.CreateAntennaFactorControl(MeasurementSettings.ReceiveAntennaFactor, "Receive Antenna Factor", MeasurementSettings.IsLocked)
                   };
        }

        public override IResultCalculator GetResultsCalculator(string posId,
                                                               XYDataSeries dirSeries,
                                                               XYDataSeries siteSeries)
        {
            // A new calculator is built on each call, so it reads the factor lists as they stand
            // at that moment.
            return new ReceiveAntennaResultCalculator(MeasurementSettings, posId,
                                                      dirSeries,
                                                      siteSeries);
        }

        public override void CheckMeasurementSettings()
        {
            // Only these two factors are checked, which matches the two corrections that GetDelta
            // subtracts.
            SettingsCheck.CheckRange(MeasurementSettings.ReceiveAntennaFactor, MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(MeasurementSettings.TransmitAntennaFactor, MeasurementSettings.FrequencyRange);
        }

        private class ReceiveAntennaResultCalculator : ResultCalculatorBase
        {
            private readonly FactorData receiveAntennaFactor;
            private readonly FactorData transmitAntennaFactor;

            public ReceiveAntennaResultCalculator(MeasurementSettings measurementSettings, string posId, XYDataSeries dirSeries, XYDataSeries siteSeries)
                    : base(measurementSettings, posId, dirSeries, siteSeries)
            {
                // Only the first entry of each list is used, so both lists need at least one entry
                // when the calculator is built.
                receiveAntennaFactor = measurementSettings.ReceiveAntennaFactor[0];
                transmitAntennaFactor = measurementSettings.TransmitAntennaFactor[0];
            }


            /// <summary>
            ///     Calculates the NSA spectrum according to ANST C-63.4, Annex E.1 section f.4 ((6))
            /// </summary>
            public override XYDataSeries GetNSA()
            {
                // The result starts as an emptied clone of the site series, keeping its series
                // properties, and then gets a dB unit and an NSA label.
                var nsa = (XYDataSeries) siteSeries.Clone();
                nsa.Clear();
                nsa.YUnit = LogUnit.dB.ToText();
                nsa.YLabel = "NSA";

                // Indexes siteSeries with the direct trace's count, so the site trace must have at
                // least as many points and the same X value at each index; a single mismatch
                // aborts the whole result.
                for (var i = 0; i < dirSeries.Count; i++)
                {
                    if (dirSeries.GetX(i) != siteSeries.GetX(i))
                    {
                        throw new InvalidOperationException("Unable to calculate result, traces contain different domain values.");
                    }

                    var site = Convert.ToDouble(siteSeries.GetY(i));
                    // Example: direct -20 dB minus receive factor 15 and transmit factor 12 gives
                    // a delta of -47; with a site value of -70 dB the NSA point is -47 - (-70) =
                    // 23 dB.
                    var value = GetDelta(i) - site;
                    nsa.Add(siteSeries.GetX(i), Convert.ToDecimal(value));
                }
                return nsa;
            }


            /// <summary>
            ///     Direct spectrum minus the receive and transmit antenna factors
            /// </summary>
            /// <param name="i">Index of the spectrum to calculate</param>
            /// <returns>Value in dB</returns>
            protected override double GetDelta(int i)
            {
                var direct = Convert.ToDouble(dirSeries.GetY(i));
                // Interpolates at the direct trace's X value; null means the factor has no value
                // there, and the exception names that frequency with its display unit.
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

                // Both factors were checked for null above, so the conversions always receive real
                // values and the result is in dB.
                return direct - Convert.ToDouble(receive) - Convert.ToDouble(transmit);
            }
        }
    }
}
