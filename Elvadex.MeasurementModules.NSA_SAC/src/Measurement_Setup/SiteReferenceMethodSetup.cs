/*
 * Defines the setup for the site reference method: one editable site reference factor control, a
 * check of that factor against the frequency range, and a result calculator. The calculator looks
 * up the factor data for a position once, when it is constructed. GetDelta subtracts the
 * interpolated factor from each direct-series reading. GetIdealMeasurementData plots that
 * difference, and GetDSA compares it point by point with the site series. No NSA series is
 * produced.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.Settings;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings;
using MeasurementSettings = Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings.MeasurementSettings;

namespace Elvadex.MeasurementModules.NSA_SAC.Measurement_Setup
{
    [Serializable]
    [DataContract]
    public partial class SiteReferenceMethodSetup : MeasurementSetup
    {
        public MeasurementSettings MeasurementSettings
        {
            // The logic passed to the constructor must also be a MeasurementLogicAdapter of these
            // settings, or every access throws InvalidCastException.
            get { return ((MeasurementLogicAdapter<MeasurementSettings>) MeasurementLogic).MeasurementSettings; }
        }

        public SiteReferenceMethodSetup(Measurement_Logic.MeasurementLogic measurementLogic)
        {
            MeasurementLogic = measurementLogic;
            Name = "Site Reference Method";
        }

        public override List<System.Windows.UIElement> GetSettingsUiElements()
        {
            EntryOpenControl siteReferenceFactor = Tools.CreateAntennaFactorControl(MeasurementSettings.SiteReferenceFactor,
                "Site Reference Factor", true);
            // Edits made in the control are passed to the dual antenna factor post-edit handler,
            // which receives both the factor and the whole settings object.
            siteReferenceFactor.EntryEditingFinished += new DualAntennaFactorDataPostEditHandler(MeasurementSettings.SiteReferenceFactor,
                MeasurementSettings).FactorEditingFinished;
            List<System.Windows.UIElement> dauntFactorCtrlList = new List<System.Windows.UIElement> { siteReferenceFactor};
            return dauntFactorCtrlList;
        }

        public override void CheckMeasurementSettings()
        {
            // The factor data is checked against the configured frequency range, so GetDelta can
            // look up a factor value across the sweep.
            SettingsCheck.CheckRange(MeasurementSettings.SiteReferenceFactor, MeasurementSettings.FrequencyRange);
        }

        public override IResultCalculator GetResultsCalculator(string posId, XYDataSeries dirSeries,
             XYDataSeries siteSeries)
        {
            // The calculator keeps the current settings object and both series for later Get
            // calls.
            return new SiteReferenceFactorResultCalc(MeasurementSettings, posId, dirSeries, siteSeries);
        }

        private partial class SiteReferenceFactorResultCalc : ResultCalculatorBase
        {
            /// <summary>
            /// Held as object and cast to XYDataSeries in GetDelta, so factor data of any other
            /// type fails there.
            /// </summary>
            private readonly object _site;

            public SiteReferenceFactorResultCalc(MeasurementSettings settings, string posId, XYDataSeries dirSeries, XYDataSeries siteSeries)
                : base(settings, posId, dirSeries, siteSeries)
            {
                // The factor is chosen by position id once, so each position needs its own
                // calculator.
                _site = APR_OATS.GetFactorDataForPosition(posId, settings.SiteReferenceFactor);
            }

            public override XYDataSeries GetNSA()
            {
                // Callers get null because this method defines no NSA result.
                return null;
            }

            /// <summary>
            /// Deviation of each measured point from the ideal measurement in dB. The ideal
            /// parameter is not used; the direct series is read instead.
            /// </summary>
            public override XYDataSeries GetDSA(XYDataSeries ideal)
            {
                XYDataSeries dsa = (XYDataSeries) siteSeries.Clone();
                dsa.Clear();
                // Ideal minus measured is a difference of two dB-scaled levels, so the unit is dB.
                dsa.YUnit = LogUnit.dB.ToText();
                dsa.YLabel = "Deviation";

                // Ideal and Meas must have the same X values in the same order; any mismatch
                // aborts the calculation. Meas must hold at least as many points as dirSeries.
                for (int i = 0; i < dirSeries.Count; i++)
                {
                    if (dirSeries.GetX(i) != siteSeries.GetX(i))
                        throw new InvalidOperationException("Unable to calculate result, traces contain different domain values.");

                    double meas = Convert.ToDouble(siteSeries.GetY(i));
                    // Worked example: direct -20 dBm with a factor of 5 gives an ideal of -25; a
                    // measured -27 gives a deviation of 2 dB.
                    double result = GetDelta(i) - meas;
                    dsa.Add(siteSeries.GetX(i), Convert.ToDecimal(result));
                }
                return dsa;
            }

            public override XYDataSeries GetIdealMeasurementData()
            {
                // Cloning keeps the direct series' X axis metadata, and Clear drops its points
                // before the ideal values are added.
                XYDataSeries measurement = (XYDataSeries)dirSeries.Clone();
                measurement.Clear();

                measurement.Name = "Ideal Measurement";
                for (int i = 0; i < dirSeries.Count; i++)
                {
                    // One point for each direct sample, at the same X value.
                    measurement.Add(dirSeries.GetX(i), Convert.ToDecimal(GetDelta(i)));
                }
                measurement.YUnit = LogUnit.dBm.ToText();
                measurement.YLabel = "Measurement";
                return measurement;
            }

            protected override double GetDelta(int i)
            {
                double t0 = Convert.ToDouble(dirSeries.GetY(i));
                // The factor is interpolated at each direct-series X value, so the factor data
                // need not share the measurement's frequency points.
                decimal? value = ((XYDataSeries)_site).GetYInterpolated(dirSeries.GetX(i));
                // When no interpolated value is available, the whole calculation stops with a
                // message giving the frequency and unit.
                if (!value.HasValue)
                    throw new InvalidOperationException("Unable to get value Site Reference factor value for frequency " + dirSeries.GetX(i) + " " + dirSeries.XUnitDisplay);
                // Subtracting the factor in dB turns the direct reading into the expected site
                // reading.
                return t0 - Convert.ToDouble(value);
            }
        }
    }
}
