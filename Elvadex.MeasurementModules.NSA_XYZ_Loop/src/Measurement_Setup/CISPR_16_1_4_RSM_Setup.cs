/*
 * Offers the CISPR 16-1-4 RSM measurement setup: the settings UI for the site reference factor, a
 * check of that factor against the frequency range, and a calculator for each position. The setup
 * reads its settings through the shared measurement logic, and each calculator copies those
 * settings at creation. The calculator subtracts the site reference factor, interpolated per
 * frequency, from the direct trace to get antenna factors. For the measured attenuation, it
 * subtracts the site trace from the direct trace point by point.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Gui.Charting;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.Gui.Settings;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings;
using MeasurementSettings = Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings.MeasurementSettings;

namespace Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Setup
{
    [Serializable]
    [DataContract]
    public partial class CISPR_16_1_4_RSM_Setup : MeasurementSetup
    {
        public CISPR_16_1_4_RSM_Setup(Measurement_Logic.MeasurementLogic logic)
        {
            MeasurementLogic = logic;
            Name = "CISPR 16-1-4 RSM";
        }

        #region Properties
        /// <summary>
        /// Requires MeasurementLogic to be a MeasurementLogicAdapter&lt;MeasurementSettings&gt;;
        /// with any other logic type the cast throws InvalidCastException.
        /// </summary>
        public MeasurementSettings MeasurementSettings
        {
            get { return ((MeasurementLogicAdapter<MeasurementSettings>)MeasurementLogic).MeasurementSettings; }
        }
        #endregion

        #region Methods
        public override List<UIElement> GetSettingsUiElements()
        {
            // Each call builds a new control and a new post-edit handler bound to the current
            // SiteReferenceFactor object, so an earlier control keeps its own handler.
            EntryOpenControl siteReferenceFactorControl =
                Elvadex.MeasurementModules.Gui.Tools.CreateAntennaFactorControl(MeasurementSettings.SiteReferenceFactor, "Site Reference Factor", true, null, null);
            siteReferenceFactorControl.EntryEditingFinished +=
                new SiteRefNSAFactorDataPostEditHandler(MeasurementSettings.SiteReferenceFactor, MeasurementSettings)
                    .FactorEditingFinished;
            return new List<UIElement>
                       {
                           siteReferenceFactorControl
                       };
        }

        public override void CheckMeasurementSettings()
        {
            // Hands the site reference factor and the configured frequency range to the shared
            // range check.
            SettingsCheck.CheckRange(MeasurementSettings.SiteReferenceFactor, MeasurementSettings.FrequencyRange);
        }

        public override IResultCalculator GetResultsCalculator(string posId, XYDataSeries dirSeries, XYDataSeries siteSeries)
        {
            return new CISPR_16_1_4_RSM_Calculator(MeasurementSettings, posId, dirSeries, siteSeries);
        }
        #endregion

        private partial class CISPR_16_1_4_RSM_Calculator :  CalculatorBase
        {
            #region Fields
            private readonly FrequencyLogMagnitudeSeries _siteReferenceFactor;
            #endregion

            public CISPR_16_1_4_RSM_Calculator(MeasurementSettings settings, string posId, XYDataSeries dirSeries, XYDataSeries siteSeries)
                : base(settings, posId, dirSeries, siteSeries)
            {
                // The factor data for this position can come back null; GetAntennaFactor turns
                // that into an error on first use rather than failing here.
                _siteReferenceFactor = Theoretical_NSIL.GetFactorDataForPosition(posId, settings.SiteReferenceFactor);
            }

            protected override double GetAntennaFactor(int i)
            {
                double dirValue = (double) (DirDataSeries.GetY(i));

                // The null-conditional covers both missing factor data and a frequency that
                // interpolation cannot serve; either case ends in the exception below.
                decimal? corrFac = _siteReferenceFactor?.GetYInterpolated(DirDataSeries.GetX(i));
                if (corrFac == null)
                {
                    throw new InvalidOperationException("Unable to get value Site Reference factor value for frequency " + DirDataSeries.GetX(i) + " " + DirDataSeries.XUnitDisplay);
                }
                // For example, a direct value of 30 with an interpolated factor of 5 gives an
                // antenna factor of 25.
                return dirValue - Convert.ToDouble(corrFac);
            }

            public override XYDataSeries GetMeasuredData()
            {
                // Cloning the site series keeps its axis settings, and clearing it leaves an empty
                // series of the same kind to fill.
                XYDataSeries ds = (XYDataSeries) SiteDataSeries.Clone();
                ds.Clear();
                for (int i = 0; i < DirDataSeries.Count; i++)
                {
                    // Points are paired by index, so both traces must list the same frequencies in
                    // the same order; any mismatch stops the whole calculation.
                    if (DirDataSeries.GetX(i) != SiteDataSeries.GetX(i))
                    {
                        throw new InvalidOperationException("Unable to calculate result, traces contain different domain values.");
                    }
                    double dirValue = (double) (DirDataSeries.GetY(i));
                    double siteValue = (double)(SiteDataSeries.GetY(i));
                    // For example, a direct value of -20 and a site value of -35 give 15 for that
                    // frequency.
                    double difference = dirValue - siteValue;
                    ds.Add(SiteDataSeries.GetX(i), Convert.ToDecimal(difference));
                }
                ds.YUnit = LogUnit.dB.ToText();
                ds.YLabel = "SA Measured";
                return ds;
            }            
        }
    }
}
