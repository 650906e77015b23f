/*
 * Sets up the ARC dual antenna factor method, in which one combined factor replaces separate
 * transmit and receive factors. The settings editor always gets true as its third argument and has
 * a post-edit handler attached. The settings check covers only the dual factor. Each calculator
 * picks its factor series for its position through DAF_OATS. NSA is computed per point as
 * directivity minus the interpolated dual factor minus the site value.
 */
using Daltalix.Measurement.Settings;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.Gui.Settings;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using MeasurementSettings = Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings.MeasurementSettings;

namespace Elvadex.MeasurementModules.NSA_SAC.Measurement_Setup
{
    [DataContract]
    [Serializable]
    public class DualAntennaFactorSetup : MeasurementSetup
    {
        public MeasurementSettings MeasurementSettings => ((MeasurementLogicAdapter<MeasurementSettings>)this.MeasurementLogic).MeasurementSettings;

        public DualAntennaFactorSetup(Measurement_Logic.MeasurementLogic measurementLogic)
        {
            MeasurementLogic = measurementLogic;
            Name = "ARC Dual Antenna Factor Method";
        }

        public override List<UIElement> GetSettingsUiElements()
        {
            // Each call builds a new control and subscribes a new handler bound to the current
            // settings, so handlers are never shared between controls.
            EntryOpenControl AntennaFactorControl = Elvadex.MeasurementModules.Gui.Tools.CreateAntennaFactorControl(MeasurementSettings.DualAntennaFactor, "Dual Antenna Factor", true);
            AntennaFactorControl.EntryEditingFinished += new DualAntennaFactorDataPostEditHandler(MeasurementSettings.DualAntennaFactor, MeasurementSettings).FactorEditingFinished;
            return new List<UIElement>() { AntennaFactorControl };
        }

        public override void CheckMeasurementSettings()
        {
            SettingsCheck.CheckRange(MeasurementSettings.DualAntennaFactor, MeasurementSettings.FrequencyRange);
        }

        public override IResultCalculator GetResultsCalculator(string posId, XYDataSeries dirSeries, XYDataSeries siteSeries)
        {
            return new DualAntennaFactorCalculator(this.MeasurementSettings, posId, dirSeries, siteSeries);
        }

        class DualAntennaFactorCalculator : ResultCalculatorBase
        {
            /// <summary>
            /// Chosen once per position in the constructor and interpolated at every point. Unlike
            /// the CISPR variant, it is a plain series rather than factor data.
            /// </summary>
            XYDataSeries Factor;

            public override XYDataSeries GetNSA()
            {
                XYDataSeries NSASeries = this.siteSeries.Clone();
                NSASeries.Clear();
                NSASeries.YLabel = "NSA";
                NSASeries.YUnit = LogUnit.dB.ToText();
                for (int i = 0; i < dirSeries.Count; i = i + 1)
                {
                    // Pairing is by index, so both series must list identical X values in the same
                    // order; otherwise the method throws.
                    if (this.dirSeries.GetX(i) != this.siteSeries.GetX(i)) { throw new InvalidOperationException("Unable to calculate result, traces contain different domain values."); }
                    double SiteCorrectionValue = System.Convert.ToDouble(siteSeries.GetY(i));
                    // With a delta of 18 and a site value of 2, the stored NSA point is 16 dB.
                    double NSALinear = this.GetDelta(i) - SiteCorrectionValue;
                    NSASeries.Add(this.siteSeries.GetX(i), System.Convert.ToDecimal(NSALinear));
                }

                return NSASeries;
            }

            /// <summary>
            /// Only one combined factor is subtracted: directivity 40 and a dual factor of 22 give
            /// 18. A frequency the factor series cannot interpolate aborts the calculation.
            /// </summary>
            protected override double GetDelta(int i)
            {
                double Directivity = System.Convert.ToDouble(this.dirSeries.GetY(i));
                var Transmit = this.Factor.GetYInterpolated(this.dirSeries.GetX(i));
                if (Transmit == null) { throw new InvalidOperationException("Unable to get value Dual Antenna Factor value for frequency " + this.dirSeries.GetX(i).ToString() + " " + this.dirSeries.XUnitDisplay); }
                return Directivity - System.Convert.ToDouble(Transmit);
            }

            public DualAntennaFactorCalculator(MeasurementSettings Settings, string PosId, XYDataSeries Directivity, XYDataSeries SiteCal) : base(Settings, PosId, Directivity, SiteCal)
            {
                // The factor series depends on the position id as well as on the dual antenna
                // factor data, so calculators for different positions can hold different series.
                this.Factor = DAF_OATS.GetFactorDataForPosition(PosId, Settings.DualAntennaFactor);
            }
        }
    }
}
