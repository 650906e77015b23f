/*
 * Defines the site reference variant of the CISPR 16-1-4 setup. It offers one settings control for
 * the site reference factor, compares that factor with the configured frequency range, and builds
 * a result calculator for a measurement position. The calculator subtracts the interpolated factor
 * from each direct level to get an ideal level, then subtracts the measured site level from that
 * to get the deviation. Both results are built point by point over the direct series, reading the
 * site series at the same indices.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.Settings;
using Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic.Settings;
using System.Runtime.Serialization;
using Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic;
using MeasurementSettings = Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic.Settings.MeasurementSettings;

namespace Elvadex.MeasurementModules.NSA_FAR.Measurement_Setup
{
    [Serializable, DataContract]
    public partial class SiteReferenceMethodSetup : MeasurementSetup
    {
        public MeasurementSettings MeasurementSettings
        {
            // Casts the shared logic to its settings adapter; a logic object of any other type
            // raises InvalidCastException here.
            get { return ((MeasurementLogicAdapter<MeasurementSettings>)MeasurementLogic).MeasurementSettings; }
        }

        public SiteReferenceMethodSetup(Measurement_Logic.MeasurementLogic measurementLogic)
        {
            MeasurementLogic = measurementLogic;
            Name = "CISPR 16-1-4 (Site Reference)";
        }

        public override List<UIElement> GetSettingsUiElements()
        {
            var factorTextBox = Tools.CreateAntennaFactorControl(MeasurementSettings.SiteReferenceFactor, "Site Reference Factor", true, null, null);
            // The post-edit handler is bound to this factor and these settings, and each call
            // builds a new control and handler pair.
            factorTextBox.EntryEditingFinished += new DualAntennaFactorDataPostEditHandler(MeasurementSettings.SiteReferenceFactor, MeasurementSettings).FactorEditingFinished;

            return new List<UIElement>() { factorTextBox };
        }

        public override void CheckMeasurementSettings()
        {
            // ComputeFactor throws at any frequency where the factor yields no interpolated value,
            // so the factor is compared with the settings' frequency range here.
            SettingsCheck.CheckRange(MeasurementSettings.SiteReferenceFactor, MeasurementSettings.FrequencyRange);
        }

        public override IResultCalculator GetResultsCalculator(string posId, XYDataSeries dirSeries, XYDataSeries siteSeries)
        {
            return new NSAResultCalculator(MeasurementSettings, posId, dirSeries, siteSeries);
        }

        private partial class NSAResultCalculator : ResultCalculators.ResultCalculatorBase
        {
            private readonly object dsaFactor;

            public NSAResultCalculator(MeasurementSettings measurementSettings, string posId, XYDataSeries dirSeries, XYDataSeries siteSeries)
                : base(measurementSettings, posId, dirSeries, siteSeries)
            {
                // The factor series is looked up once per calculator from the first site reference
                // factor entry. It is stored as object, so ComputeFactor casts it back to
                // XYDataSeries at every point.
                dsaFactor = measurementSettings.SiteReferenceFactor[0].GetSeriesStartingWith("APR");
            }

            public override XYDataSeries GetNSA()
            {
                return null;
            }

            public override XYDataSeries GetDSA(XYDataSeries series)
            {
                XYDataSeries ds;
                int i;
                double value, dsaVal;

                // Cloning the site series and then clearing it keeps its X axis settings, while
                // the Y unit and label are replaced with a dB deviation.
                ds = (XYDataSeries)SiteLevelSeries.Clone();
                ds.Clear();
                ds.YUnit = LogUnit.dB.ToText();
                ds.YLabel = "Deviation";

                for (i = 0; i < DirectLevelSeries.Count; i++)
                {
                    // Points are paired by index, so both traces must share the same X value at
                    // each index; the loop runs over the direct series count.
                    if (DirectLevelSeries.GetX(i) != SiteLevelSeries.GetX(i))
                        throw new InvalidOperationException("Unable to calculate result, traces contain different domain values.");

                    dsaVal = Convert.ToDouble(SiteLevelSeries.GetY(i));
                    // Example: a direct level of 50 dBuV minus a factor of 20 dB gives an ideal
                    // level of 30, and a site level of 28 leaves a deviation of 2 dB.
                    value = ComputeFactor(i) - dsaVal;

                    ds.Add(SiteLevelSeries.GetX(i), Convert.ToDecimal(value));
                }

                return ds;
            }

            public override XYDataSeries GetIdealMeasurementData()
            {
                // Uses the same clone-and-clear pattern, keeping the direct series' X axis
                // settings and labelling the result as the ideal measurement in dBuV.
                var ds = (XYDataSeries)DirectLevelSeries.Clone();

                ds.Clear();
                ds.Name = "Ideal Measurement";
                ds.YUnit = LogUnit.dBuV.ToText();
                ds.YLabel = "Measurement";

                for (int i = 0; i < DirectLevelSeries.Count; i++)
                    ds.Add(DirectLevelSeries.GetX(i), Convert.ToDecimal(ComputeFactor(i)));

                return ds;
            }

            protected override double ComputeFactor(int index)
            {
                double value = Convert.ToDouble(DirectLevelSeries.GetY(index));
                // The factor is interpolated at the direct point's X value, so the factor series
                // need not share the measurement's frequency grid.
                decimal? factor = ((XYDataSeries)dsaFactor).GetYInterpolated(DirectLevelSeries.GetX(index));

                // No value means the factor cannot be interpolated at this frequency. The whole
                // calculation then stops, with the frequency and its unit in the message.
                if (!factor.HasValue)
                    throw new InvalidOperationException("Unable to get Site Reference factor (value) for frequency " + DirectLevelSeries.GetX(index).ToString() + " " + DirectLevelSeries.XUnitDisplay);

                return value - Convert.ToDouble(factor.Value);
            }
        }
    }
}
