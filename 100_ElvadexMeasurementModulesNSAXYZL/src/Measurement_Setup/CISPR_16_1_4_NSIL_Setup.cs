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
    public new MeasurementSettings MeasurementSettings => ((MeasurementLogicAdapter<MeasurementSettings>) MeasurementLogic).MeasurementSettings;

    public override List<UIElement> GetSettingsUiElements()
    {
        // The NSIL control is built apart from the list so that its edit handler can be attached
        // before it is returned.
        var nsilControl = Tools.CreateAntennaFactorControl(MeasurementSettings.NSAFactor, "Theoretical NSIL",true, null,
            System.IO.Path.Combine(Paths.DataPath, "NSIL"));
        // After each edit of the theoretical NSIL entry, the handler receives both the factor and
        // the full settings.
        nsilControl.EntryEditingFinished += new SiteRefNSAFactorDataPostEditHandler(MeasurementSettings.NSAFactor,
            MeasurementSettings).FactorEditingFinished;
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
        // that falls short surfaces later as an exception in Calculate.
        SettingsCheck.CheckRange(MeasurementSettings.ReceiveAntennaFactor, MeasurementSettings.FrequencyRange);
        SettingsCheck.CheckRange(MeasurementSettings.TransmitAntennaFactor, MeasurementSettings.FrequencyRange);
    }

    public override IResultCalculator GetResultsCalculator(string posId, XYDataSeries dirSeries, XYDataSeries siteSeries)
    {
        return new NSIL(MeasurementSettings, posId, dirSeries, siteSeries);
    }
    
    private class NSIL : RadiatedEmissionResult
    {
        private readonly FactorData _exactReceiveAntennaFactor;

        private readonly FactorData _exactTransmitAntennaFactor;

        private readonly XYDataSeries _nsaFactor;

        public override XYDataSeries GetMeasuredData()
        {
            // Cloning ABSeries and then clearing it keeps its X unit and series metadata while
            // dropping its points; only the Y unit and label are replaced.
            var amSeries = (XYDataSeries) ABSeries.Clone();
            amSeries.Clear();
            amSeries.YUnit = LogUnit.dB.ToText();
            amSeries.YLabel = "AN Measured";

            // The loop runs over RawDirectivitySeries, so ABSeries must hold at least as many
            // points or GetX(i) on it fails.
            for (var i = 0; i < RawDirectivitySeries.Count; i++)
            {
                // Both traces are indexed by the same i, so a frequency mismatch at any point
                // would pair unrelated readings; the whole series is rejected instead of skipping
                // the point.
                if (RawDirectivitySeries.GetX(i) != ABSeries.GetX(i))
                {
                    throw new InvalidOperationException("Unable to calculate result, traces contain different domain values.");
                }

                var receiveAntennaFactorI = ((XYDataSeries) _exactReceiveAntennaFactor.GetDefaultSeries(true)).GetYInterpolated(RawDirectivitySeries.GetX(i));

                // A null interpolation means the factor table does not cover this frequency; the
                // run stops rather than leaving a gap in the trace.
                if (receiveAntennaFactorI == null)
                {
                    throw new InvalidOperationException("Unable to get value receive antenna factor value for frequency "+RawDirectivitySeries.GetX(i)+" "+ RawDirectivitySeries.XUnitDisplay);
                }

                var transmitAntennaFactorI = ((XYDataSeries) _exactTransmitAntennaFactor.GetDefaultSeries(true)).GetYInterpolated(RawDirectivitySeries.GetX(i));

                if (transmitAntennaFactorI == null)
                {
                    throw new InvalidOperationException("Unable to get value transmit antenna factor value for frequency "+RawDirectivitySeries.GetX(i)+" "+ RawDirectivitySeries.XUnitDisplay);
                }

                // Measured attenuation per point in dB: direct-path reading minus site reading
                // minus both antenna factors. Example: direct 20 dB, site 5 dB, receive factor 10
                // dB/m, transmit factor 8 dB/m gives -3 dB. The theoretical NSIL is not subtracted
                // here, only in Calculate.
                var result = (double) RawDirectivitySeries.GetY(i) - 
                             (double)ABSeries.GetY(i) - Convert.ToDouble(receiveAntennaFactorI) - Convert.ToDouble(transmitAntennaFactorI);

                amSeries.Add(ABSeries.GetX(i),Convert.ToDecimal(result));
            }
                
                return amSeries;
        }
        
        public NSIL(MeasurementSettings measurementSettings, string posId, XYDataSeries dirSeries, XYDataSeries siteSeries) : base(measurementSettings, posId,dirSeries,siteSeries)
        {
            _exactTransmitAntennaFactor = measurementSettings.TransmitAntennaFactor;
            _exactReceiveAntennaFactor = measurementSettings.ReceiveAntennaFactor;
            // The theoretical NSIL series is taken once at construction, while the antenna factor
            // series are fetched again for every point.
            _nsaFactor = (XYDataSeries) measurementSettings.NSAFactor.GetDefaultSeries(true);
        }

        
        protected override double Calculate(int i)
        {
            var rav = Convert.ToDouble(RawDirectivitySeries.GetY(i));
            
            var exactReceiveAntennaFactorY = ((XYDataSeries) _exactReceiveAntennaFactor.GetDefaultSeries(true)).GetYInterpolated(RawDirectivitySeries.GetX(i))
            ?? throw new InvalidOperationException("Unable to get value receive antenna factor value for frequency "+RawDirectivitySeries.GetX(i)+" "+ RawDirectivitySeries.XUnitDisplay);

            var exactTransmitAntennaFactorY = ((XYDataSeries) _exactTransmitAntennaFactor.GetDefaultSeries(true)).GetYInterpolated(RawDirectivitySeries.GetX(i))
            ?? throw new InvalidOperationException("Unable to get value transmit antenna factor value for frequency "+RawDirectivitySeries.GetX(i)+" "+ RawDirectivitySeries.XUnitDisplay);

            
            var nsilI = _nsaFactor.GetYInterpolated(RawDirectivitySeries.GetX(i))
                      ?? throw new InvalidOperationException("Unable to get theoretical NSIL value for frequency "+RawDirectivitySeries.GetX(i)+" "+ RawDirectivitySeries.XUnitDisplay);

            // Normalized result: measured direct-path value minus both antenna factors minus
            // theoretical NSIL, all in dB at the directivity trace's frequency. Unlike
            // GetMeasuredData, the site trace is not read here.
            return rav - Convert.ToDouble(exactReceiveAntennaFactorY) - Convert.ToDouble(exactTransmitAntennaFactorY) -
                   Convert.ToDouble(nsilI);
        }
    }
}
