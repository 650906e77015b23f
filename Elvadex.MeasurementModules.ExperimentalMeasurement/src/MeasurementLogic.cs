/*
 * Runs an experimental frequency and height scan measurement on top of FrequencyHeightScanLogic,
 * keeping its data as a reference position plus one measurement position. Starting saves a session
 * backup and updates engineer and date on the assigned MeasurementImpl, then the base start calls
 * StartMeasurement0, which checks the settings and reads the height scan type before the base scan
 * runs. Results for the current position are computed by a DataHandler built around
 * MeasurementImpl. MeasurementImpl must be set before starting, finishing or computing results,
 * because each of these uses it.
 */
using System;
using System.Runtime.Serialization;

using Elvadex.Common;
using Elvadex.Common.Data;

using Elvadex.Hardware;
using Elvadex.Hardware.Drivers.Parameter.Base;


using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;

using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementLogic.Parameters;

using Elvadex.MeasurementModules;

namespace Elvadex.MeasurementModules.ExperimentalMeasurement
{
    [Serializable()]
    [DataContract]
    public class MeasurementLogic: FrequencyHeightScanLogic<MeasurementSettings>
    {
        ExperimentalMeasurementImpl _measurementImpl;

        public MeasurementLogic(MeasurementSettings measurementSettings) : base(measurementSettings)
        {
            // Resetting here means MeasurementData and its two positions exist as soon as the
            // object is constructed.
            ResetMeasurement();
        }

        public override void ResetMeasurement()
        {
            MeasurementData = new MeasurementData<XYDataSeries>();
            // The reference is added first, so it always comes before Measurement 1 in
            // PositionsData.
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Reference", true));
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Measurement 1", false));
        }
        #region measurement task

        public ExperimentalMeasurementImpl MeasurementImpl
        {
            get { return _measurementImpl; }
            set { _measurementImpl = value; }
        }

        /// <summary>
        /// A failed backup after the measurement is shown as an error and not rethrown, so
        /// finishing still completes.
        /// </summary>
        protected override void OnMeasurementFinished()
        {
            try
            {
                ((MeasurementModule)_measurementImpl).ApplicationSession.SaveBackup();
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }
        }

        /// <summary>
        /// Here a failed backup is not caught, so the exception stops the start before
        /// base.StartMeasurement runs.
        /// </summary>
        public override void StartMeasurement()
        {
            ((MeasurementModule)_measurementImpl).ApplicationSession.SaveBackup();
            _measurementImpl.MeasurementInfo.UpdateEngineerAndDate();
            base.StartMeasurement();
        }

        protected override void StartMeasurement0()
        {
            // The checks run before the scan type is read, so invalid settings throw before any
            // scanning starts.
            CheckMeasurementSettings();

            // Enum.Parse throws if the scan type string does not match a HeightScanType member
            // name.
            HeightScanType = (HeightScanType)Enum.Parse(typeof(HeightScanType), ((HeightScan)MeasurementSettings.HeightScan).ScanType.ValueAsString);

            base.StartMeasurement0();
        }

        #endregion

        #region properties

        #endregion

        #region helper methods
        /// <summary>
        /// Each factor list is checked against the frequency range. When receive antenna data is
        /// present, field strength is computed, so cable loss data is also required. For example,
        /// antenna data without cable loss throws the first message.
        /// </summary>
        void CheckMeasurementSettings()
        {
            SettingsCheck.CheckRange(MeasurementSettings.ReceiveAntennaFactor, MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(MeasurementSettings.CableLossFactor, MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(((FrequencyScanMeasurementSettings)MeasurementSettings).ProtectiveAttenuatorFactor, MeasurementSettings.FrequencyRange);

            bool cableLossDataCorrected = ResultCalculation.IsDataAvailable(MeasurementSettings.CableLossFactor);
            if (ResultCalculation.IsDataAvailable(MeasurementSettings.ReceiveAntennaFactor))
            {
                if (!cableLossDataCorrected)
                {
                    throw new Exception("Field strength can't be computed as cable loss is not set.");
                }
                if (Instruments.GetNetworkAnalyzerDriver(false) != null)
                {
                    throw new Exception("Field strength can't be measured with the network analyzer.");
                }
            }
        }
        
        #region data post-processing
        /// <summary>
        /// A new DataHandler is created on each call and works only on the current position.
        /// </summary>
        protected override void ComputeResults0()
        {
            var handler = new DataHandler(_measurementImpl);
            handler.ComputeResults(MeasurementData.CurrentPosition);
        }

        #endregion
        #endregion
    }
}
