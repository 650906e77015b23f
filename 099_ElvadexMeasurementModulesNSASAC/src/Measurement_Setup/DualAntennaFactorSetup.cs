using Daltalix.Measurement.Settings;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.Gui.Settings;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings;
using Measurement.Base;
using Measurement.Base.Enum;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using MeasurementSettings = Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings.MeasurementSettings;

namespace Elvadex.MeasurementModules.NSA_SAC.Measurement_Setup
{
    /// <summary>
    /// Setup that subtracts one combined antenna factor from the directivity before the site
    /// correction is applied.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DualAntennaFactorSetup : MeasurementSetup
    {
        /// <summary>
        /// Throws InvalidCastException if the measurement logic is not a MeasurementLogicAdapter of
        /// these settings.
        /// </summary>
        public MeasurementSettings MeasurementSettings => ((MeasurementLogicAdapter<MeasurementSettings>)this.MeasurementLogic).MeasurementSettings;

        public override List<UIElement> GetSettingsUiElements()
        {
            EntryOpenControl AntennaFactorControl = Gui.Tools.CreateAntennaFactorControl(MeasurementSettings.DualAntennaFactor, "Dual Antenna Factor", true);
            // The handler is bound to this settings instance, so edits finished in the control are
            // routed back to the same DualAntennaFactor object.
            AntennaFactorControl.EntryEditingFinished += new DualAntennaFactorDataPostEditHandler(MeasurementSettings.DualAntennaFactor, MeasurementSettings).FactorEditingFinished;
            return new List<UIElement>() { AntennaFactorControl };
        }

        public override void CheckMeasurementSettings()
        {
            // Runs before a measurement so a factor that does not cover the frequency range fails
            // here rather than midway through the calculation.
            SettingsCheck.CheckRange(MeasurementSettings.DualAntennaFactor, MeasurementSettings.FrequencyRange);
        }

        public override IResultCalculator GetResultsCalculator(string posId, XYDataSeries dirSeries, XYDataSeries siteSeries)
        {
            return new DualAntennaFactorCalculator(this.MeasurementSettings, posId, dirSeries, siteSeries);
        }

        class DualAntennaFactorCalculator : ResultCalculator
        {
            XYDataSeries Factor;

            public override XYDataSeries GetNSA()
            {
                // Cloning then clearing keeps the site correction's X unit and metadata while
                // dropping its points; only the Y label and unit are replaced.
                XYDataSeries NSASeries = this.SiteCorrection.Clone();
                NSASeries.Clear();
                NSASeries.YLabel = "NSA";
                NSASeries.YUnit = LogUnit.DB.ToText();
                for (int i = 0; i < DirectivityNotZeroed.Count; i = i + 1)
                {
                    // Points are paired by index, so both series must hold the same X at each
                    // index; the loop runs over the directivity count, so a shorter site
                    // correction fails on GetX.
                    if (this.DirectivityNotZeroed.GetX(i) != this.SiteCorrection.GetX(i)) { throw new InvalidOperationException("Unable to calculate result, traces contain different domain values."); }
                    double SiteCorrectionValue = System.Convert.ToDouble(SiteCorrection.GetY(i));
                    // Values are in dB, so corrections subtract: directivity 40, factor 12 and
                    // site correction 3 give an NSA of 25.
                    double NSALinear = this.GetValue(i) - SiteCorrectionValue;
                    NSASeries.Add(this.SiteCorrection.GetX(i), System.Convert.ToDecimal(NSALinear));
                }

                return NSASeries;
            }

            protected override double GetValue(int i)
            {
                double Directivity = System.Convert.ToDouble(this.DirectivityNotZeroed.GetY(i));
                // Interpolated at the directivity's frequency, so the factor's own point spacing
                // need not match the measurement.
                var Transmit = this.Factor.GetYInterpolated(this.DirectivityNotZeroed.GetX(i));
                if (Transmit == null) { throw new InvalidOperationException("Unable to get value Dual Antenna Factor value for frequency " + this.DirectivityNotZeroed.GetX(i).ToString() + " " + this.DirectivityNotZeroed.XUnitDisplay); }
                return Directivity - System.Convert.ToDouble(Transmit);
            }

            public DualAntennaFactorCalculator(MeasurementSettings Settings, string PosId, XYDataSeries Directivity, XYDataSeries SiteCal) : base(Settings, PosId, Directivity, SiteCal)
            {
                // Taken once at construction; later edits to the factor do not reach an existing
                // calculator.
                this.Factor = Settings.DualAntennaFactor.GetDefaultSeries(true);
            }
        }
    }
}
