/*
 * Runs a frequency and height scan over a fixed list of site positions and hooks this module's
 * steps into the base scan logic. ResetMeasurement builds the position list.
 * CheckDeviceCombination picks the drivers that will run the sweep from the selected instruments.
 * On a run, StartMeasurement saves a session backup and stamps the measurement info.
 * StartMeasurement0 then checks the selected setup and reads the height scan type before the base
 * scan starts. Afterwards, StoreMeasuredData labels the stored trace, ComputeResults0 hands the
 * current position to a DataHandler, and OnMeasurementFinished saves a backup again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Setup;
using MeasurementSettings = Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings.MeasurementSettings;

namespace Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic
{
    [Serializable]
    [DataContract]
    public class MeasurementLogic : FrequencyHeightScanLogic<MeasurementSettings>
    {
        #region STATE

        /// <summary>
        /// Not carried through serialization, so after deserialization it must be assigned again
        /// before a run starts.
        /// </summary>
        [NonSerialized]
        private NSA_SACImpl _measurementImpl;

        #endregion //STATE

        #region PROPERTIES

        /// <summary>
        /// StartMeasurement, StartMeasurement0 and ComputeResults0 dereference this without a null
        /// check, so it must be set before a measurement begins. OnMeasurementFinished also uses it
        /// but catches the resulting exception.
        /// </summary>
        public NSA_SACImpl MeasurementImpl
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _measurementImpl; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _measurementImpl = value; }
        }

        #endregion //PROPERTIES

        /// <summary>
        /// A new logic starts with the direct and the twenty site positions; a deserialized one
        /// keeps its own.
        /// </summary>
        public MeasurementLogic() : base(new MeasurementSettings())
        {
            // ResetMeasurement does not touch MeasurementImpl, so it can run here before the
            // implementation is assigned.
            ResetMeasurement();
        }

        #region BEHAVIOR

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ResetMeasurement()
        {
            // Replacing the whole data object drops every trace recorded so far. Positions are
            // then added in a fixed order, so index 0 is Direct and the next twenty follow in
            // groups of four.
            MeasurementData = new MeasurementData<XYDataSeries>();

            // The third argument is the enum member's name, so renaming an NSASACPositions member
            // changes the key stored with this position. Only this entry passes true as the second
            // argument.
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Direct", true, NSASACPositions.Direct.ToString()));

            // Each group of four shares one trace color, so groups differ by color but members
            // within a group do not. Every group follows the order horizontal lower, horizontal
            // upper, vertical lower, vertical upper.
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Center Horizontal Lower", false, NSASACPositions.HLC.ToString()) { TracesColor = Color.FromArgb(0, 128, 128) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Center Horizontal Upper", false, NSASACPositions.HUC.ToString()) { TracesColor = Color.FromArgb(0, 128, 128) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Center Vertical Lower", false, NSASACPositions.VLC.ToString()) { TracesColor = Color.FromArgb(0, 128, 128) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Center Vertical Upper", false, NSASACPositions.VUC.ToString()) { TracesColor = Color.FromArgb(0, 128, 128) });

            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Front Horizontal Lower", false, NSASACPositions.HLF.ToString()) { TracesColor = Color.FromArgb(255, 128, 64) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Front Horizontal Upper", false, NSASACPositions.HUF.ToString()) { TracesColor = Color.FromArgb(255, 128, 64) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Front Vertical Lower", false, NSASACPositions.VLF.ToString()) { TracesColor = Color.FromArgb(255, 128, 64) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Front Vertical Upper", false, NSASACPositions.VUF.ToString()) { TracesColor = Color.FromArgb(255, 128, 64) });

            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Right Horizontal Lower", false, NSASACPositions.HLR.ToString()) { TracesColor = Color.FromArgb(0, 0, 255) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Right Horizontal Upper", false, NSASACPositions.HUR.ToString()) { TracesColor = Color.FromArgb(0, 0, 255) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Right Vertical Lower", false, NSASACPositions.VLR.ToString()) { TracesColor = Color.FromArgb(0, 0, 255) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Right Vertical Upper", false, NSASACPositions.VUR.ToString()) { TracesColor = Color.FromArgb(0, 0, 255) });

            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Left Horizontal Lower", false, NSASACPositions.HLL.ToString()) { TracesColor = Color.FromArgb(255, 0, 255) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Left Horizontal Upper", false, NSASACPositions.HUL.ToString()) { TracesColor = Color.FromArgb(255, 0, 255) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Left Vertical Lower", false, NSASACPositions.VLL.ToString()) { TracesColor = Color.FromArgb(255, 0, 255) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Left Vertical Upper", false, NSASACPositions.VUL.ToString()) { TracesColor = Color.FromArgb(255, 0, 255) });

            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Back Horizontal Lower", false, NSASACPositions.HLB.ToString()) { TracesColor = Color.FromArgb(128, 255, 0) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Back Horizontal Upper", false, NSASACPositions.HUB.ToString()) { TracesColor = Color.FromArgb(128, 255, 0) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Back Vertical Lower", false, NSASACPositions.VLB.ToString()) { TracesColor = Color.FromArgb(128, 255, 0) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Back Vertical Upper", false, NSASACPositions.VUB.ToString()) { TracesColor = Color.FromArgb(128, 255, 0) });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DevicesCombination CheckDeviceCombination(List<DeviceDriver> driversToUse, DevicesCombination instruments)
        {
            // Check what devices are available and use the first combination found.
            if (driversToUse == null)
                driversToUse = new List<DeviceDriver>();

            // Records the incoming count, so a caller-supplied list that already holds drivers
            // still lets the method detect that no branch added anything.
            int nDevicesFound = driversToUse.Count;
            // Only the first matching branch adds drivers, in this priority: network analyzer
            // alone, comb generator with receiver, receiver alone, signal generator with spectrum
            // analyzer, comb generator with spectrum analyzer, then spectrum analyzer alone. For
            // example, a selection with a comb generator and a receiver adds both.
            if (instruments.GetNetworkAnalyzerDriver(false) != null)
                driversToUse.Add(instruments.GetNetworkAnalyzerDriver(false));
            else if (instruments.GetCombGeneratorDriver(false) != null && instruments.GetReceiverDriver(false) != null)
            {
                driversToUse.Add(instruments.GetCombGeneratorDriver(false));
                driversToUse.Add(instruments.GetReceiverDriver(false));
            }
            else if (instruments.GetReceiverDriver(false) != null)
                driversToUse.Add(instruments.GetReceiverDriver(false));
            else if (instruments.GetSingleFrequencySignalGeneratorDriver(false) != null &&
                     instruments.GetSpectrumAnalyzerSFDriver(false) != null)
            {
                driversToUse.Add((DeviceDriver)instruments.GetSingleFrequencySignalGeneratorDriver(false));
                driversToUse.Add(instruments.GetSpectrumAnalyzerSFDriver(false));
            }
            else if (instruments.GetCombGeneratorDriver(false) != null && instruments.GetSpectrumAnalyzerSFDriver(false) != null)
            {
                driversToUse.Add(instruments.GetCombGeneratorDriver(false));
                driversToUse.Add(instruments.GetSpectrumAnalyzerSFDriver(false));
            }
            else if (instruments.GetSpectrumAnalyzerSFDriver(false) != null)
            {
                SpectrumAnalyzerSFDriver spectrumAnalyzer = instruments.GetSpectrumAnalyzerSFDriver(false);
                // A spectrum analyzer with no generator paired to it is accepted only if it
                // supports a tracking generator.
                if(!spectrumAnalyzer.IsTrackingGeneratorSupported)
                    throw new ArgumentException("Spectrum analyzer must support tracking generator when used alone please correct the selected devices combination.");
                driversToUse.Add(spectrumAnalyzer);
            }

            // Reached when no branch matched, for instance when only a signal generator was
            // selected.
            if (driversToUse.Count == nDevicesFound)
                throw new ArgumentException("No suitable devices for the frequency sweep measurement found.");

            // The final count must equal the number of selected drivers, so unused extra
            // instruments are rejected. For example, a network analyzer plus a receiver adds only
            // the analyzer, giving 1 against 2, and this throws. Drivers passed in by the caller
            // count toward the total.
            if (driversToUse.Count != instruments.DeviceDrivers.Length)
                throw new ArgumentException("Please correct the selected devices combination.");

            // The new combination holds the drivers in the order they were added, caller-supplied
            // ones first.
            return new DevicesCombination(driversToUse.ToArray());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnMeasurementFinished()
        {
            try
            {
                // A failed backup is shown to the user instead of being rethrown, so finishing the
                // measurement is not interrupted.
                MeasurementImpl.ApplicationSession.SaveBackup();
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void StoreMeasuredData()
        {
            base.StoreMeasuredData();
            // Set after the base call, so the label applies once the base has stored the data. It
            // targets the current position's active trace.
            _measurementData.CurrentPosition.ActiveTrace.DataSeries.YLabel = "Level";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void StartMeasurement()
        {
            // Unlike in OnMeasurementFinished, an exception from the backup or the info update
            // escapes here, and base.StartMeasurement is then never called.
            MeasurementImpl.ApplicationSession.SaveBackup();
            MeasurementImpl.MeasurementInfo.UpdateEngineerAndDate();

            base.StartMeasurement();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void StartMeasurement0()
        {
            // Runs before base.StartMeasurement0, so the scan starts only after this check returns
            // normally.
            MeasurementImpl.MeasurementSetups.Selected.CheckMeasurementSettings();
            // Enum.Parse is case-sensitive and throws if the setting's text is not a
            // HeightScanType member name. The cast throws if HeightScan is not a HeightScan
            // instance.
            HeightScanType = (HeightScanType)Enum.Parse(typeof(HeightScanType), ((HeightScan)MeasurementSettings.HeightScan).ScanType.ValueAsString);
            base.StartMeasurement0();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ComputeResults0()
        {
            // A fresh DataHandler is built on each call, and results are computed only for the
            // current position, not for the whole list.
            DataHandler dataHandler = new DataHandler(MeasurementImpl);
            dataHandler.ComputeResults(MeasurementData.CurrentPosition, false);
        }

        #endregion //BEHAVIOR
    }
}
