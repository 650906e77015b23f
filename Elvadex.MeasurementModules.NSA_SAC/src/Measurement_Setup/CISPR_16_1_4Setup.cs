/*
 * Sets up the CISPR 16-1-4 normalized site attenuation measurement. It offers editors for the
 * transmit and receive antenna factors, checks both factors against the frequency range, and
 * creates one calculator per position. The calculator pairs the directivity and site series point
 * by point. At each point it subtracts the interpolated receive and transmit factors from the
 * directivity value, then subtracts the site value, giving an NSA series in dB on the site series'
 * X values. Settings are read through the measurement logic on each access, so the setup and its
 * calculators see the same settings object.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings;
using Elvadex.MeasurementModules.Gui.Settings;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using MeasurementSettings = Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings.MeasurementSettings;

namespace Elvadex.MeasurementModules.NSA_SAC.Measurement_Setup
{
    [DataContract]
    [Serializable]
    public class CISPR_16_1_4Setup : MeasurementSetup
    {
        /// <summary>
        /// The cast runs on every access and is never cached; it throws InvalidCastException if the
        /// assigned logic is not a MeasurementLogicAdapter over these settings.
        /// </summary>
        public MeasurementSettings MeasurementSettings => ((MeasurementLogicAdapter<MeasurementSettings>)this.MeasurementLogic).MeasurementSettings;

        public CISPR_16_1_4Setup(Measurement_Logic.MeasurementLogic measurementLogic)
        {
            MeasurementLogic = measurementLogic;
            Name = "CISPR 16-1-4 (clause 5.7.1)";
        }

        public override List<UIElement> GetSettingsUiElements()
        {
            return new List<UIElement>
            {
                Elvadex.MeasurementModules.Gui.Tools.CreateAntennaFactorControl(
                        MeasurementSettings.TransmitAntennaFactor,
                        "Transmit Antenna Factor",
                        this.MeasurementSettings.IsLocked
                        ),

                Elvadex.MeasurementModules.Gui.Tools.CreateAntennaFactorControl(
                        MeasurementSettings.ReceiveAntennaFactor,
                        "Receive Antenna Factor",
                        this.MeasurementSettings.IsLocked
                        )
            };
        }

        public override void CheckMeasurementSettings()
        {
            // Receive is checked before transmit, so the receive factor's check always runs first.
            SettingsCheck.CheckRange(MeasurementSettings.ReceiveAntennaFactor, MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(MeasurementSettings.TransmitAntennaFactor, MeasurementSettings.FrequencyRange);
        }

        public override IResultCalculator GetResultsCalculator(string posId, XYDataSeries dirSeries, XYDataSeries siteSeries)
        {
            return new CISPR_16_1_4Calculator(this.MeasurementSettings, posId, dirSeries, siteSeries);
        }

        /// <summary>
        /// Gets its series and settings from ResultCalculatorBase; GetNSA drives the per-point loop
        /// and calls GetDelta for each index.
        /// </summary>
        class CISPR_16_1_4Calculator : ResultCalculatorBase
        {
            readonly FactorData ReceiveFactor;
            readonly FactorData TransmitFactor;

            /// <summary>
            /// Both factors are interpolated at the i-th directivity frequency, so the factor data
            /// need not share the measurement's frequency points. A null result aborts the whole
            /// calculation. Example: directivity 40, receive 10 and transmit 12 give a delta of 18.
            /// </summary>
            protected override double GetDelta(int i)
            {
                double Directivity = System.Convert.ToDouble(this.dirSeries.GetY(i));

                var Receive = this.ReceiveFactor.GetDefaultSeries(true).GetYInterpolated(this.dirSeries.GetX(i));
                if (Receive == null) { throw new InvalidOperationException("Unable to get value receive antenna factor value for frequency " + this.dirSeries.GetX(i).ToString() + " " + this.dirSeries.XUnitDisplay); }
               
                var Transmit = this.TransmitFactor.GetDefaultSeries(true).GetYInterpolated(this.dirSeries.GetX(i));
                if (Transmit == null) { throw new InvalidOperationException("Unable to get value transmit antenna factor value for frequency " + this.dirSeries.GetX(i).ToString() + " " + this.dirSeries.XUnitDisplay); }

                return Directivity - System.Convert.ToDouble(Receive) - System.Convert.ToDouble(Transmit);
            }

            public override XYDataSeries GetNSA()
            {
                // Cloning the site series and clearing it gives an empty series of the same type,
                // whose Y label and unit are then replaced.
                XYDataSeries NSASeries = this.siteSeries.Clone();
                NSASeries.Clear();
                NSASeries.YLabel = "NSA";
                NSASeries.YUnit = LogUnit.dB.ToText();
                for (int i = 0; i < dirSeries.Count; i = i + 1)
                {
                    // Points are paired by index, not by frequency. Both series must hold equal X
                    // values in the same order, or the calculation throws instead of
                    // interpolating.
                    if (this.dirSeries.GetX(i) != this.siteSeries.GetX(i)) { throw new InvalidOperationException("Unable to calculate result, traces contain different domain values."); }
                    double SiteCorrectionValue = System.Convert.ToDouble(siteSeries.GetY(i));
                    // Values are in dB, so the correction is a subtraction: a delta of 18 and a
                    // site value of 2 store an NSA point of 16.
                    double NSALinear = this.GetDelta(i) - SiteCorrectionValue;
                    NSASeries.Add(this.siteSeries.GetX(i), System.Convert.ToDecimal(NSALinear));
                }

                return NSASeries;
            }

            /// <summary>
            /// Only the first entry of each factor list is used, and any further entries are
            /// ignored.
            /// </summary>
            public CISPR_16_1_4Calculator(MeasurementSettings Settings, string PosId, XYDataSeries Directivity, XYDataSeries siteSeries) : base(Settings, PosId, Directivity, siteSeries)
            {
                // References are kept rather than series copies, which is why GetDelta re-reads
                // the default series each time.
                this.ReceiveFactor = Settings.ReceiveAntennaFactor[0];
                this.TransmitFactor = Settings.TransmitAntennaFactor[0];
            }
        }
    }
}
