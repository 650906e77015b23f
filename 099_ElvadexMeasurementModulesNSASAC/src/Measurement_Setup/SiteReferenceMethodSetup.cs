using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Math;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.Settings;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Results;

namespace Elvadex.MeasurementModules.NSA_SAC.Measurement_Setup
{
    [Serializable]
    [DataContract]
    public partial class SiteReferenceMethodSetup : MeasurementSetup
    {
        public MeasurementSettings MeasurementSettings
        {
            get { return ((MeasurementLogicAdapter<MeasurementSettings>) MeasurementLogic).MeasurementSettings; }
        }

        public override List<System.Windows.UIElement> GetSettingsUiElements()
        {
            EntryOpenControl siteReferenceFactor = Tools.CreateAntennaFactorControl(MeasurementSettings.SiteReferenceFactor,
                "Site Reference Factor", true);
            // Runs the dual antenna factor post-edit handler when editing of the site reference
            // factor finishes.
            siteReferenceFactor.EntryEditingFinished += new DualAntennaFactorDataPostEditHandler(MeasurementSettings.SiteReferenceFactor,
                MeasurementSettings).FactorEditingFinished;
            List<System.Windows.UIElement> dauntFactorCtrlList = new List<System.Windows.UIElement> { siteReferenceFactor};
            return dauntFactorCtrlList;
        }

        public override void CheckMeasurementSettings()
        {
            // The reference factor table has to cover the configured frequency range.
            SettingsCheck.CheckRange(MeasurementSettings.SiteReferenceFactor, MeasurementSettings.FrequencyRange);
        }

        public override IResultCalculator GetResultsCalculator(string posId, XYDataSeries dirSeries,
             XYDataSeries siteSeries)
        {
            return new SiteReferenceFactorResultCalc(MeasurementSettings, posId, dirSeries, siteSeries);
        }

        private partial class SiteReferenceFactorResultCalc : DirectRadiatorResultCalculator
        {
            private readonly object _site;

            /// <summary>
            /// This method produces no NSA series and returns null, so callers must handle null.
            /// </summary>
            public override XYDataSeries GetNSA()
            {
                return null;
            }

            /// <summary>
            /// Deviation of each measured point from the ideal measurement in dB. The ideal
            /// parameter is not used; the Ideal property is read instead.
            /// </summary>
            public override XYDataSeries GetDSA(XYDataSeries ideal)
            {
                XYDataSeries dsa = (XYDataSeries) Meas.Clone();
                dsa.Clear();
                dsa.YUnit = LogUnit.dB.ToText();
                dsa.YLabel = "Deviation";

                // Ideal and Meas must have the same X values in the same order; any mismatch
                // aborts the calculation. Meas must hold at least as many points as Ideal.
                for (int i = 0; i < Ideal.Count; i++)
                {
                    if (Ideal.GetX(i) != Meas.GetX(i))
                        throw new InvalidOperationException("Unable to calculate result, traces contain different domain values.");

                    double meas = Convert.ToDouble(Meas.GetY(i));
                    // Ideal minus measured, so a positive deviation means the site measured below
                    // the ideal. Example: ideal 10 dBm and measured 8 dBm give +2 dB.
                    double result = Meas2Ideal(i) - meas;
                    dsa.Add(Meas.GetX(i), Convert.ToDecimal(result));
                }
                return dsa;
            }

            public override XYDataSeries GetIdealMeasurementData()
            {
                XYDataSeries measurement = (XYDataSeries)Ideal.Clone();
                measurement.Clear();

                measurement.Name = "Ideal Measurement";
                for (int i = 0; i < Ideal.Count; i++)
                {
                    measurement.Add(Ideal.GetX(i), Convert.ToDecimal(Meas2Ideal(i)));
                }
                measurement.YUnit = LogUnit.dBm.ToText();
                measurement.YLabel = "Measurement";
                return measurement;
            }

            /// <summary>
            /// Ideal measurement at point i is the ideal value minus the site reference factor
            /// interpolated at that frequency. Example: 30 dB ideal and 12 dB factor give 18.
            /// </summary>
            protected override double Meas2Ideal(int i)
            {
                double t0 = Convert.ToDouble(Ideal.GetY(i));
                // _site must be an XYDataSeries, or the cast throws.
                decimal? value = ((XYDataSeries)_site).GetYInterpolated(Ideal.GetX(i));
                // No factor value at this frequency, for example outside the table, stops the
                // whole result calculation.
                if (!value.HasValue)
                    throw new InvalidOperationException("Unable to get value Site Reference factor value for frequency " + Ideal.GetX(i) + " " + Ideal.XUnitDisplay);
                return t0 - Convert.ToDouble(value);
            }
        }
    }
}
