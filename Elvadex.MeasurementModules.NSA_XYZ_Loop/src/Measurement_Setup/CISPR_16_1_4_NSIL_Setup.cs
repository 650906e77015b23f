/*
 * Provides the CISPR 16-1-4 NSIL measurement setup: editors for the transmit and receive antenna
 * factors and the theoretical NSIL table, a frequency-range check of the antenna factors, and a
 * result calculator for each position. Every settings access goes through the measurement logic
 * given to the constructor, which must be a MeasurementLogicAdapter of these settings. The nested
 * NSIL calculator fixes its antenna factor entries and the position's theoretical NSIL series when
 * it is built. Its two calculations then subtract values interpolated at each trace frequency and
 * throw InvalidOperationException when a value cannot be interpolated.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.Settings;
using MeasurementSettings = Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings.MeasurementSettings;

namespace Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Setup;

[Serializable]
[DataContract] //required for Json Serialization/deserialization
public class CISPR_16_1_4_NSIL_Setup : MeasurementSetup
{
    /// <summary>
    /// The logic is stored before anything reads MeasurementSettings, because that property is
    /// derived from it on every access.
    /// </summary>
    public CISPR_16_1_4_NSIL_Setup(Measurement_Logic.MeasurementLogic logic)
    {
        MeasurementLogic = logic;
        Name = "CISPR 16-1-4 NSIL";
    }

    /// <summary>
    /// Hides the base member with the typed settings; the cast fails at run time if the logic is
    /// not a MeasurementLogicAdapter of this MeasurementSettings type.
    /// </summary>
    public new MeasurementSettings MeasurementSettings => ((MeasurementLogicAdapter<MeasurementSettings>) MeasurementLogic).MeasurementSettings;

    public override List<UIElement> GetSettingsUiElements()
    {
        // The NSIL control is built ahead of the list so its EntryEditingFinished handler can be
        // attached; its files live in an "NSIL" folder under Paths.DataPath.
        var nsilControl = Tools.CreateAntennaFactorControl(MeasurementSettings.NSAFactor, "Theoretical NSIL",true, null,
            System.IO.Path.Combine(Paths.DataPath, "NSIL"));
        nsilControl.EntryEditingFinished += new SiteRefNSAFactorDataPostEditHandler(MeasurementSettings.NSAFactor,
            MeasurementSettings).FactorEditingFinished;
        // The editors are returned in this order: transmit factor, receive factor, theoretical
        // NSIL.
        return new List<UIElement>
        {
            Tools.CreateAntennaFactorControl(MeasurementSettings.TransmitAntennaFactor, "Transmit Antenna Factor",
                MeasurementSettings.IsLocked),
            Tools.CreateAntennaFactorControl(MeasurementSettings.ReceiveAntennaFactor, "Receive Antenna Factor",
                MeasurementSettings.IsLocked),
            nsilControl
        };
    }

    public override void CheckMeasurementSettings()
    {
        // Only the antenna factors are checked against the frequency range; a theoretical NSIL
        // that falls short surfaces later as an exception in GetAntennaFactor.
        SettingsCheck.CheckRange(MeasurementSettings.ReceiveAntennaFactor, MeasurementSettings.FrequencyRange);
        SettingsCheck.CheckRange(MeasurementSettings.TransmitAntennaFactor, MeasurementSettings.FrequencyRange);
    }

    /// <summary>
    /// A new calculator is built per position id, pairing the direct-path trace with the site
    /// trace.
    /// </summary>
    public override IResultCalculator GetResultsCalculator(string posId, XYDataSeries dirSeries, XYDataSeries siteSeries)
    {
        return new NSIL(MeasurementSettings, posId, dirSeries, siteSeries);
    }
    
    /// <summary>
    /// Computes results point by point over DirDataSeries, using the antenna factors and the
    /// theoretical NSIL chosen in the constructor.
    /// </summary>
    private class NSIL : CalculatorBase
    {
        /// <summary>
        /// Only the first receive antenna factor entry from the settings, fixed at construction.
        /// </summary>
        private readonly FactorData _exactReceiveAntennaFactor;

        private readonly FactorData _exactTransmitAntennaFactor;

        /// <summary>
        /// The theoretical NSIL series chosen for this calculator's position id.
        /// </summary>
        private readonly FrequencyLogMagnitudeSeries _nsaFactor;

        public override XYDataSeries GetMeasuredData()
        {
            // Cloning SiteDataSeries and then clearing it keeps its X unit and series metadata while
            // dropping its points; only the Y unit and label are replaced.
            var amSeries = (XYDataSeries) SiteDataSeries.Clone();
            amSeries.Clear();
            amSeries.YUnit = LogUnit.dB.ToText();
            amSeries.YLabel = "AN Measured";

            // The loop runs over DirDataSeries, so SiteDataSeries must hold at least as many
            // points or GetX(i) on it fails.
            for (var i = 0; i < DirDataSeries.Count; i++)
            {
                // X values must match exactly at each index; no tolerance is allowed.
                if (DirDataSeries.GetX(i) != SiteDataSeries.GetX(i))
                {
                    throw new InvalidOperationException("Unable to calculate result, traces contain different domain values.");
                }

                // Interpolated at the point's frequency; a null result means this frequency cannot
                // be served by the factor data.
                var receiveAntennaFactorI = ((XYDataSeries) _exactReceiveAntennaFactor.GetDefaultSeries()).GetYInterpolated(DirDataSeries.GetX(i));

                if (receiveAntennaFactorI == null)
                {
                    throw new InvalidOperationException("Unable to get value receive antenna factor value for frequency "+DirDataSeries.GetX(i)+" "+ DirDataSeries.XUnitDisplay);
                }

                var transmitAntennaFactorI = ((XYDataSeries) _exactTransmitAntennaFactor.GetDefaultSeries()).GetYInterpolated(DirDataSeries.GetX(i));

                if (transmitAntennaFactorI == null)
                {
                    throw new InvalidOperationException("Unable to get value transmit antenna factor value for frequency "+DirDataSeries.GetX(i)+" "+ DirDataSeries.XUnitDisplay);
                }

                // Measured attenuation per point in dB: direct-path reading minus site reading
                // minus both antenna factors. Example: direct 20 dB, site 5 dB, receive factor 10
                // dB/m, transmit factor 8 dB/m gives -3 dB. The theoretical NSIL is not subtracted
                // here, only in GetAntennaFactor.
                var result = (double) DirDataSeries.GetY(i) - 
                             (double)SiteDataSeries.GetY(i) - Convert.ToDouble(receiveAntennaFactorI) - Convert.ToDouble(transmitAntennaFactorI);

                // Each result keeps the site trace's frequency, which the check above has shown to
                // equal the direct trace's.
                amSeries.Add(SiteDataSeries.GetX(i),Convert.ToDecimal(result));
            }
                
                return amSeries;
        }
        
        public NSIL(MeasurementSettings measurementSettings, string posId, XYDataSeries dirSeries, XYDataSeries siteSeries) : base(measurementSettings, posId,dirSeries,siteSeries)
        {
            // Later entries in either antenna factor list are ignored by this calculator.
            _exactTransmitAntennaFactor = measurementSettings.TransmitAntennaFactor[0];
            _exactReceiveAntennaFactor = measurementSettings.ReceiveAntennaFactor[0];
            // Fetched once here, so later edits to the NSIL table do not reach a calculator that
            // already exists.
            _nsaFactor = Theoretical_NSIL.GetFactorDataForPosition(posId, measurementSettings.NSAFactor);
        }

        
        /// <summary>
        /// Uses only the direct-path reading and, unlike GetMeasuredData, neither subtracts the
        /// site reading nor compares X values. Example: direct 20 dB, receive 10, transmit 8,
        /// theoretical NSIL -5 gives 20 - 10 - 8 + 5 = 7.
        /// </summary>
        protected override double GetAntennaFactor(int i)
        {
            var rav = Convert.ToDouble(DirDataSeries.GetY(i));
            
            var exactReceiveAntennaFactorY = ((XYDataSeries) _exactReceiveAntennaFactor.GetDefaultSeries()).GetYInterpolated(DirDataSeries.GetX(i))
            ?? throw new InvalidOperationException("Unable to get value receive antenna factor value for frequency "+DirDataSeries.GetX(i)+" "+ DirDataSeries.XUnitDisplay);

            var exactTransmitAntennaFactorY = ((XYDataSeries) _exactTransmitAntennaFactor.GetDefaultSeries()).GetYInterpolated(DirDataSeries.GetX(i))
            ?? throw new InvalidOperationException("Unable to get value transmit antenna factor value for frequency "+DirDataSeries.GetX(i)+" "+ DirDataSeries.XUnitDisplay);

            
            // This is the point where a theoretical NSIL table that does not cover the trace
            // frequency fails.
            var nsilI = _nsaFactor.GetYInterpolated(DirDataSeries.GetX(i))
                      ?? throw new InvalidOperationException("Unable to get theoretical NSIL value for frequency "+DirDataSeries.GetX(i)+" "+ DirDataSeries.XUnitDisplay);

            return rav - Convert.ToDouble(exactReceiveAntennaFactorY) - Convert.ToDouble(exactTransmitAntennaFactorY) -
                   Convert.ToDouble(nsilI);
        }
    }
}
