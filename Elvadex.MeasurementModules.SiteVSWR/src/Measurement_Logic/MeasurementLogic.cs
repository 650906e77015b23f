/*
 * Runs a site VSWR frequency/distance scan: it builds ten antenna-position result containers,
 * chooses which selected instrument drivers to use, and overrides the base scan's start, finish
 * and result hooks. Starting saves a session backup and stamps engineer and date before the base
 * start runs. Settings are validated in StartMeasurement0, results for the current position are
 * computed by DataHandler, and finishing relabels sweeps and saves another backup. MeasurementImpl
 * must be assigned before these hooks run, since they dereference it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementModules.SiteVSWR.Measurement_Logic.Settings;

namespace Elvadex.MeasurementModules.SiteVSWR.Measurement_Logic
{
    [Serializable]
    [DataContract]
    public class MeasurementLogic : FrequencyDistanceScanLogic<MeasurementSettings>
    {
        /// <summary>
        /// Excluded from serialization, so a deserialized instance holds null here until
        /// MeasurementImpl is assigned again; StartMeasurement, OnMeasurementFinished and
        /// ComputeResults0 would then fail on it.
        /// </summary>
        [NonSerialized]
        private SiteVSWRImpl _measurementImpl;

        /// <summary>
        /// Calling ResetMeasurement here means MeasurementData already holds all ten position
        /// containers right after construction.
        /// </summary>
        public MeasurementLogic() : base(new MeasurementSettings())
        {
            ResetMeasurement();
        }

        public SiteVSWRImpl MeasurementImpl
        {
            get { return _measurementImpl; }
            set { _measurementImpl = value; }
        }

        public override void ResetMeasurement()
        {
            // Replacing the whole data object discards every earlier trace. Positions follow in a
            // fixed order (centre, front, right, left, top), horizontal before vertical, and each
            // location's two polarizations share one color.
            MeasurementData = new MeasurementData<XYDataSeries>();

            // create positions traces containers
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Center Horizontal", false, SiteVSWRPositions.HLC.ToString()) { TracesColor = System.Drawing.Color.FromArgb(0, 128, 128) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Center Vertical", false, SiteVSWRPositions.VLC.ToString()) { TracesColor = System.Drawing.Color.FromArgb(0, 128, 128) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Front Horizontal", false, SiteVSWRPositions.HLF.ToString()) { TracesColor = System.Drawing.Color.FromArgb(255, 128, 64) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Front Vertical", false, SiteVSWRPositions.VLF.ToString()) { TracesColor = System.Drawing.Color.FromArgb(255, 128, 64) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Right Horizontal", false, SiteVSWRPositions.HLR.ToString()) { TracesColor = System.Drawing.Color.FromArgb(0, 0, 255) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Right Vertical", false, SiteVSWRPositions.VLR.ToString()) { TracesColor = System.Drawing.Color.FromArgb(0, 0, 255) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Left Horizontal", false, SiteVSWRPositions.HLL.ToString()) { TracesColor = System.Drawing.Color.FromArgb(255, 0, 255) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Left Vertical", false, SiteVSWRPositions.VLL.ToString()) { TracesColor = System.Drawing.Color.FromArgb(255, 0, 255) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Top Horizontal", false, SiteVSWRPositions.HUF.ToString()) { TracesColor = System.Drawing.Color.FromArgb(128, 255, 0) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Top Vertical", false, SiteVSWRPositions.VUF.ToString()) { TracesColor = System.Drawing.Color.FromArgb(128, 255, 0) });
        }

        /// <summary>
        /// Driver sets are tried in precedence order and only the first match is added: network
        /// analyzer; comb generator with receiver; receiver alone; single-frequency generator with
        /// spectrum analyzer; comb generator with spectrum analyzer; spectrum analyzer alone. With
        /// a comb generator, a receiver and a spectrum analyzer selected, comb plus receiver wins,
        /// giving 2 drivers against 3 devices, so the check below rejects it.
        /// </summary>
        public override DevicesCombination CheckDeviceCombination(List<DeviceDriver> driversToUse, DevicesCombination instruments)
        { 
            // A null list becomes empty; a list passed in keeps its entries, and the chosen
            // drivers are appended after them.
            if (driversToUse == null) driversToUse = new List<DeviceDriver>();

            int initialCount = driversToUse.Count;

            if (instruments.GetNetworkAnalyzerDriver(false) != null) driversToUse.Add(instruments.GetNetworkAnalyzerDriver(false));
            else if (instruments.GetCombGeneratorDriver(false) != null && instruments.GetReceiverDriver(false) != null)
            {
                driversToUse.Add(instruments.GetCombGeneratorDriver(false));
                driversToUse.Add(instruments.GetReceiverDriver(false));
            }
            else if (instruments.GetReceiverDriver(false) != null) driversToUse.Add(instruments.GetReceiverDriver(false));
            else if (instruments.GetSingleFrequencySignalGeneratorDriver(false) != null && instruments.GetSpectrumAnalyzerSFDriver(false) != null)
            {
                driversToUse.Add((DeviceDriver)(object)instruments.GetSingleFrequencySignalGeneratorDriver(false));
                driversToUse.Add(instruments.GetSpectrumAnalyzerSFDriver(false));
            }
            else if (instruments.GetCombGeneratorDriver(false) != null && instruments.GetSpectrumAnalyzerSFDriver(false) != null)
            {
                driversToUse.Add(instruments.GetCombGeneratorDriver(false));
                driversToUse.Add(instruments.GetSpectrumAnalyzerSFDriver(false));
            }

            // spectrum analyzer alone
            else if (instruments.GetSpectrumAnalyzerSFDriver(false) != null)
            {
                // As the last fallback, a lone spectrum analyzer is accepted only if it reports
                // tracking generator support.
                SpectrumAnalyzerSFDriver spectrumAnalyzer = instruments.GetSpectrumAnalyzerSFDriver(false);

                // we require a tracking generator
                if (!spectrumAnalyzer.IsTrackingGeneratorSupported)
                {
                    throw new ArgumentException("Spectrum analyzer must support tracking generator when used alone please correct the selected devices combination.");
                }
                driversToUse.Add(spectrumAnalyzer);
            }

            // An unchanged count means no branch matched.
            if (driversToUse.Count == initialCount) throw new ArgumentException("No suitable devices for the frequency sweep measurement found.");

            // The length includes any entries passed in beforehand, so every selected device must
            // be used; for example, a network analyzer plus an extra receiver gives 1 driver
            // against 2 devices and is rejected.
            if (driversToUse.Count != instruments.DeviceDrivers.Length) throw new ArgumentException("Please correct the selected devices combination.");

            return new DevicesCombination(driversToUse.ToArray());
        }

        protected override void FinishMeasurement()
        {
            base.FinishMeasurement();
            // Only the sweeps of the new trace are relabelled; its DataSeries holds the site VSWR
            // result, which keeps its own label.
            foreach (XYDataSeries sweep in _measurementData.CurrentPosition.ActiveTrace.IntermediateDataSeries)
            {
                sweep.YLabel = "Level";
            }
        }

        protected override void OnMeasurementFinished()
        {
            // A failed backup here is shown to the user rather than thrown, so finishing still
            // completes.
            try
            {
                _measurementImpl.ApplicationSession.SaveBackup();
            }
            catch (Exception ex)
            {
                Elvadex.Common.ApplicationMessageHandler.ShowError(ex);
            }
        }

        public override void StartMeasurement()
        {
            // Unlike the finish path, a failed backup here throws before the engineer and date are
            // stamped and before the base start runs.
            _measurementImpl.ApplicationSession.SaveBackup();
            _measurementImpl.MeasurementInfo.UpdateEngineerAndDate();
            base.StartMeasurement();
        }

        protected override void StartMeasurement0()
        {
            // The check runs before the base start, so an exception from it stops the start.
            MeasurementSettings.Check();
            base.StartMeasurement0();
        }

        protected override void ComputeResults0()
        {
            // A new handler is built for each call and computes results only for the current
            // position.
            var dataHandler = new DataHandler(_measurementImpl);
            dataHandler.ComputeResults(MeasurementData.CurrentPosition, false);
        }
    }
}
