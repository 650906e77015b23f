using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Interface;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Providers;
using NLog;
using System;
using System.Windows;

namespace Elvadex.MeasurementLogic.Modules
{
    /// <summary>
    /// Abstract base for sweep steps: holds the frequency range and segment list and raises sweep
    /// start, finish, progress and data events.
    /// </summary>
    public abstract class FrequencySweep : MeasurementLogicModule
    {
        protected FrequencySweep() : base()
        {
            settings = SettingsProvider.SettingsList;

            // Setup failures are shown to the user and logged rather than thrown, so the object is
            // still built, but FrequencyRange may then be null.
            try
            {
                FrequencyRange = new FrequencyRange();

                settings.Add(DaltalixSetting.MIN_FREQ, FrequencyRange.Min);
                Limits.Add(SettingLimits.MIN_FREQ_MIN);
                // The lower-bound limit takes no lower value and uses the current maximum
                // frequency setting as its upper value, so the minimum cannot exceed the maximum.
                Limits.Add(new ValueLimit(null, settings[DaltalixSetting.MAX_FREQ]));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, (string)Application.Current.FindResource("errorTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                logger.Debug(e);
            }
        }

        public FrequencyRange FrequencyRange { get; set; }
        public FrequencySegments FrequencySegments { get; private set; }

        #region Events

        public event SweepDataHandler DataAvailable;
        public event TaskProgressHandler TaskProgress;
        public event TaskStatusHandler SweepStarted;
        public event TaskStatusHandler SweepFinished;

        /// <summary>
        /// Handlers are optional; with no subscriber these calls do nothing.
        /// </summary>
        public void FireDataAvailable(params FrequencyLogMagnitudeItem[] data) => DataAvailable?.Invoke(data);
        public void FireTaskProgress(int percentDone) => TaskProgress?.Invoke(percentDone);
        public void FireSweepStarted() => SweepStarted?.Invoke();
        public void FireSweepFinished() => SweepFinished?.Invoke();
        #endregion
        protected void CheckFrequencySegmentsValidity()
        {
            if (FrequencySegments == null)
            {
                throw new ArgumentException("Frequency Segments are not defined");
            }
            // An empty segment list is rejected the same way as a missing one.
            if (FrequencySegments.Count == 0)
            {
                throw new ArgumentException("Frequency Segments are not defined");
            }
            FrequencySegments.CheckValidity();
            // The range check runs only after the segments themselves pass their own validity
            // check.
            FrequencySegments.CheckFrequencyRange(FrequencyRange);
        }
    }
}
