/*
 * Defines a measurement setup for a normalized site insertion loss procedure. It gives the
 * settings UI controls for two factor tables, checks both tables against the configured frequency
 * range, and returns a result calculator for each measured position. All settings come from the
 * logic passed to the constructor, read through a cast to
 * MeasurementLogicAdapter<MeasurementSettings>. The nested calculator loads the antenna factor sum
 * table and the position's theoretical NSIL data once, then works point by point over the
 * direct-path trace. It interpolates both tables at each point's frequency, failing on any
 * frequency they cannot supply.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.Settings;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings;
using MeasurementSettings = Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings.MeasurementSettings;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Setup
{
    [Serializable]
    [DataContract]
    public class CISPR_16_1_4_NSIL_AnnexM_Setup : MeasurementSetup
    {
        public CISPR_16_1_4_NSIL_AnnexM_Setup(Measurement_Logic.MeasurementLogic logic)
        {
            MeasurementLogic = logic;
            Name = "CISPR 16-1-4 NSIL Annex M";
        }

        #region Properties

        public MeasurementSettings MeasurementSettings
        {
            // The cast throws InvalidCastException unless the logic given to the constructor is a
            // MeasurementLogicAdapter of this settings type.
            get { return ((Elvadex.MeasurementLogic.MeasurementLogicAdapter<MeasurementSettings>)MeasurementLogic).MeasurementSettings; }
        }

        #endregion

        #region Overrides

        public override List<UIElement> GetSettingsUiElements()
        {
            EntryOpenControl antennaFactorCtrl = Tools.CreateAntennaFactorControl(MeasurementSettings.DualAntennaFactor,
                "Antenna Factor Sum", true);
            EntryOpenControl nsilctrl = Tools.CreateAntennaFactorControl(MeasurementSettings.NSAFactor,
                "Theoretical NSIL", true);
            // Only the NSIL control gets a post-edit handler, and that handler is bound to the
            // NSAFactor table and the whole settings object.
            nsilctrl.EntryEditingFinished += new SiteRefNSAFactorDataPostEditHandler(MeasurementSettings.NSAFactor, MeasurementSettings).FactorEditingFinished;

            return new List<UIElement>() { antennaFactorCtrl, nsilctrl };
        }

        public override void CheckMeasurementSettings()
        {
            // Each factor table is checked on its own against the same frequency range.
            SettingsCheck.CheckRange(MeasurementSettings.DualAntennaFactor, MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(MeasurementSettings.NSAFactor, MeasurementSettings.FrequencyRange
                );
        }

        public override IResultCalculator GetResultsCalculator(string posId, XYDataSeries dirSeries, XYDataSeries siteSeries)
        {
            return new ResultCalculator(MeasurementSettings, posId, dirSeries, siteSeries);
        }

        #endregion

        #region Private Methods


        private class ResultCalculator : CalculatorBase
        {
            private readonly XYDataSeries antennaFactorSumSeries;
            private readonly XYDataSeries nsilSeries;

            public ResultCalculator(MeasurementSettings settings, string positionId, XYDataSeries directPathSeries, XYDataSeries siteSeries)
                : base(settings, positionId, directPathSeries, siteSeries)
            {
                // Only the first entry of DualAntennaFactor is used, through its default series.
                antennaFactorSumSeries = settings.DualAntennaFactor[0].GetDefaultSeries();
                // The theoretical NSIL series depends on the position id, so each position gets
                // its own values from the same NSAFactor settings.
                nsilSeries = Theoretical_NSIL.GetFactorDataForPosition(positionId, settings.NSAFactor);
            }

            protected override double GetAntennaFactor(int i)
            {
                double deltaInsertion = Convert.ToDouble(DirDataSeries.GetY(i));
                // The factor is looked up at the direct-path point's X, so the table's X values
                // must be in the trace's frequency unit.
                decimal? afSum = antennaFactorSumSeries.GetYInterpolated(DirDataSeries.GetX(i));
                if (!afSum.HasValue)
                    throw new InvalidOperationException("Unable to get Antenna Factor Sum value for frequency " + DirDataSeries.GetX(i).ToString()
                        + " " + DirDataSeries.XUnitDisplay);

                decimal? nsilVal = nsilSeries.GetYInterpolated(DirDataSeries.GetX(i));
                if (!nsilVal.HasValue)
                    throw new InvalidOperationException("Unable to get Theoretical NSIL value for frequency " + DirDataSeries.GetX(i).ToString()
                        + " " + DirDataSeries.XUnitDisplay);
                // For example, a delta of 30, an antenna factor sum of 20 and an NSIL of 5 give a
                // result of 5.
                double measured = deltaInsertion - Convert.ToDouble(afSum)- Convert.ToDouble(nsilVal); 
                return measured;
            }

            public override XYDataSeries GetMeasuredData()
            {
                // Cloning the site series keeps its X settings, and clearing it removes the copied
                // points before the results are added.
                XYDataSeries series = this.SiteDataSeries.Clone() as XYDataSeries;
                series.Clear();
                series.YUnit = LogUnit.dB.ToText();
                series.YLabel = "AN Measured";

                for (int i = 0; i < this.DirDataSeries.Count; i++)
                {
                    // The two traces are compared index by index, so both must list the same
                    // frequencies in the same order.
                    if (this.DirDataSeries.GetX(i) != this.SiteDataSeries.GetX(i))
                    {
                        throw new InvalidOperationException("Unable to calculate result, traces contain different domain values.");
                    }

                    decimal? afSum = antennaFactorSumSeries.GetYInterpolated(DirDataSeries.GetX(i));
                    if (!afSum.HasValue)
                        throw new InvalidOperationException("Unable to get Antenna Factor Sum value for frequency " + DirDataSeries.GetX(i).ToString() +
                            " " + DirDataSeries.XUnitDisplay);

                    double measured = 0;
                    double dir = Convert.ToDouble(DirDataSeries.GetY(i));
                    double site = Convert.ToDouble(SiteDataSeries.GetY(i));
                    // For example, a direct reading of -10, a site reading of -40 and an antenna
                    // factor sum of 25 give 5 dB. NSIL is not subtracted here, unlike in
                    // GetAntennaFactor.
                    measured = dir - site - Convert.ToDouble(afSum);
                    // The site X equals the direct X here because of the check above.
                    series.Add(this.SiteDataSeries.GetX(i), Convert.ToDecimal(measured));
                }
                return series;
            }
        }

        #endregion
    }
}
