/*
 * Base for measurement steps that form a tree, where each module owns a list of sub-modules and
 * passes lifecycle calls on to them. Stop and suspend are cooperative: Stop, Suspend and Resume
 * only change the IsStopped and IsSuspended flags, which a running Start0 must poll itself, for
 * example through BlockTillSuspended. CheckInstruments needs Instruments set first, then runs the
 * subclass check and recurses into every sub-module.
 */
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Settings;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Elvadex.MeasurementLogic.Modules
{
    public abstract class MeasurementLogicModule
    {
        private DevicesCombination instruments;
        /// <summary>
        /// Every loop over this list skips null entries, so a null slot is tolerated.
        /// </summary>
        private readonly List<MeasurementLogicModule> subModules = new List<MeasurementLogicModule>();

        public virtual DevicesCombination Instruments
        {
            get => instruments;
            set => instruments = value;
        }

        public List<MeasurementLogicModule> SubModules => subModules;

        public bool IsStopped { get; protected set; }

        public bool IsSuspended { get; protected set; }

        public abstract void Init(MeasurementSettings settings);

        public virtual void Deinit()
        {
            foreach (MeasurementLogicModule module in subModules)
                module?.Deinit();
        }

        /// <summary>
        /// Only IsStopped is reset here. Sub-modules are not started unless Start0 calls
        /// StartSubModules.
        /// </summary>
        public virtual void Start()
        {
            IsStopped = false;
            Start0();
        }

        public virtual void Suspend()
        {
            IsSuspended = true;
            SuspendSubModules();
        }

        public virtual void Resume()
        {
            IsSuspended = false;
            ResumeSubModules();
        }

        /// <summary>
        /// Polls every 50 ms until another thread clears IsSuspended through Resume or Stop.
        /// </summary>
        protected virtual void BlockTillSuspended()
        {
            if (IsSuspended)
                try
                {
                    while (IsSuspended)
                        Thread.Sleep(50);
                }
                catch
                {
                    // If the sleeping thread is interrupted, the suspension is dropped so the
                    // caller carries on instead of failing.
                    IsSuspended = false;
                }
        }

        public virtual void Stop()
        {
            IsStopped = true;
            // Clearing IsSuspended also releases a thread waiting in BlockTillSuspended, which
            // then sees IsStopped set.
            IsSuspended = false;
            StopSubModules();
        }

        public void InitSubModules(MeasurementSettings settings)
        {
            foreach (MeasurementLogicModule module in subModules)
                module?.Init(settings);
        }

        public void StartSubModules()
        {
            foreach (MeasurementLogicModule module in subModules)
                module?.Start();
        }

        private void SuspendSubModules()
        {
            foreach (MeasurementLogicModule module in subModules)
                module?.Suspend();
        }

        protected void ResumeSubModules()
        {
            foreach (MeasurementLogicModule module in subModules)
                module?.Resume();
        }

        private void StopSubModules()
        {
            foreach (MeasurementLogicModule module in subModules)
                module?.Stop();
        }

        /// <summary>
        /// Throws before any check runs when Instruments is null. Otherwise the parent's check runs
        /// before its sub-modules' checks.
        /// </summary>
        public virtual void CheckInstruments()
        {
            if (Instruments == null)
                throw new ArgumentNullException("Instruments not set.");
            CheckInstruments0();
            foreach (MeasurementLogicModule module in SubModules)
                module?.CheckInstruments();
        }

        protected MeasurementLogicModule()
        {
        }

        public abstract void Start0();

        /// <summary>
        /// Drivers already marked as pre-initialised are skipped, so calling this from several
        /// modules pre-initialises each device at most once.
        /// </summary>
        protected void PreinitInstruments()
        {
            foreach (Hardware.Drivers.DeviceDriver device in Instruments.DeviceDrivers)
                if (!Hardware.DeviceDriverProxy.IsPreInitialized(device))
                    device.PreInit();
        }

        protected abstract void CheckInstruments0();
    }
}
