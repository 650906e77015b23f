using System;
using System.Runtime.CompilerServices;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Parameters;

namespace Elvadex.MeasurementLogic.Modules
{
    /// <summary>
    /// Module for fieldstrength-rotationscan measurements.
    /// Allows the user to perform a rotation scan (referring to probe movements) and records the fieldstrength.
    /// </summary>
    public abstract class FieldstrengthRotationScanModule : MeasurementLogicModule
    {
        /// <summary>
        /// Never checked for null here; CheckRotationRangeValidity dereferences it, so it must be
        /// set before that call.
        /// </summary>
        private RotationScanParameter _rotationScan;

        /// <summary>
		/// The rotation scan.
		/// </summary>
		/// <value>The rotation scan.</value>
		public RotationScanParameter RotationScan
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _rotationScan;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _rotationScan = value;
            }
        }

        /// <summary>
        /// This event is fired whenever new angle related fieldstrength data is available.
        /// </summary>
        public event AngleFieldStrengthItemDataHandler DataAvailable;

        /// <summary>
        /// This event is fired whenever the progress of the task changes.
        /// </summary>
        public event TaskProgressHandler TaskProgress;

        /// <summary>
        /// This event is fired when a sweep starts.
        /// </summary>
        public event TaskStatusHandler SweepStarted;

        /// <summary>
        /// This event is fired when a sweep has finished.
        /// </summary>
        public event TaskStatusHandler SweepFinished;

        /// <summary>
        /// Fires the DataAvailable event.
        /// </summary>
        /// <param name="data">Data.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FireDataAvailable(params AngleFieldStrengthItem[] data)
        {
            // Reading the event field twice lets a handler removed on another thread between the
            // null test and the call cause a NullReferenceException; the same holds for the other
            // Fire methods.
            if (DataAvailable != null)
            {
                DataAvailable(data);
            }
        }

        /// <summary>
        /// Fires the TaskProgress event.
        /// </summary>
        /// <param name="percentDone">Percent done.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FireTaskProgress(int percentDone)
        {
            if (TaskProgress != null)
            {
                TaskProgress(percentDone);
            }
        }

        /// <summary>
        /// Fires the SweepStarted event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FireSweepStarted()
        {
            if (SweepStarted != null)
            {
                SweepStarted();
            }
        }

        /// <summary>
        /// Fires the SweepFinished event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FireSweepFinished()
        {
            if (SweepFinished != null)
            {
                SweepFinished();
            }
        }

        /// <summary>
        /// Checks if the given rotation range and the step fit together.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void CheckRotationRangeValidity()
        {
            // Step is compared against the span between start and stop.
            decimal? step = RotationScan.StepValue;
            decimal? start = RotationScan.StartValue;
            decimal? stop = RotationScan.StopValue;
            // Lifted decimal? comparison: if step, start or stop is null the result is false, so a
            // null value passes this check instead of throwing.
            if (step > stop - start)
            {
                throw new ArgumentException("Angle step doesn't fit the angle range.");
            }
        }
    }
}
