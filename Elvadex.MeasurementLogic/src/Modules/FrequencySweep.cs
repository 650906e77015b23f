/*
 * Base for frequency-sweep modules: holds the frequency range and the segments it is split into,
 * and exposes events that report sweep data, percent progress, start and finish. Subclasses raise
 * these through the Fire methods, and CheckFrequencySegmentsValidity lets them reject unusable
 * segments before sweeping.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.MeasurementLogic.Parameters;
using System;
using FrequencyRange = Elvadex.MeasurementLogic.Parameters.FrequencyRange;

namespace Elvadex.MeasurementLogic.Modules
{
    public abstract class FrequencySweep : MeasurementLogicModule
    {
        protected FrequencySweep(FrequencyRange frequencyRange, FrequencySegments frequencySegments)
        {
            FrequencyRange = frequencyRange;
            FrequencySegments = frequencySegments;
        }

        public FrequencyRange FrequencyRange { get; set; }
        /// <summary>
        /// The private setter means only this class can replace the segments, while FrequencyRange
        /// stays publicly settable after construction.
        /// </summary>
        public FrequencySegments FrequencySegments { get; private set; }

        #region Events

        public event SweepDataHandler DataAvailable;
        public event TaskProgressHandler TaskProgress;
        public event TaskStatusHandler SweepStarted;
        public event TaskStatusHandler SweepFinished;

        /// <summary>
        /// The params array lets callers pass single items or a whole array, and the
        /// null-conditional call does nothing when no handler is attached.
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
            // A null list and an empty list both throw the same ArgumentException message.
            if (FrequencySegments.Count == 0)
            {
                throw new ArgumentException("Frequency Segments are not defined");
            }
            // The segments' own consistency is checked before they are compared with the current
            // FrequencyRange.
            FrequencySegments.CheckValidity();
            FrequencySegments.CheckFrequencyRange(FrequencyRange);
        }
    }
}
