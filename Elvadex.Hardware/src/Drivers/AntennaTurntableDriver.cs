/*
 * Provides the shared logic for antenna turntable drivers, built on four device-specific
 * primitives: MoveToPosition0, IsMoving0, ReadPosition0 and Stop0. MoveToPosition takes a lock and
 * waits until the device stops moving. It reports the current position and then starts a
 * background thread that moves, reports the final position, optionally disconnects and raises
 * MovementFinished. Position reports pass through FirePositionChanged, which suppresses repeats of
 * the last reported degree value. Stop halts the hardware and aborts the movement thread, so its
 * handler sees the abort.
 */
using System;
using System.Threading;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers
{
    [Serializable()]
    public abstract class AntennaTurntableDriver : DeviceDriver
    {
        /// <summary>
        /// Returned by DeviceTypeName.
        /// </summary>
        public const string Displayname = "Antenna Turntable";

        /// <summary>
        /// Object used as lock for thread-synchronisation
        /// </summary>
        readonly object _lockObject = new object();

        /// <summary>
        /// Add-methods replace all subscribers of both events instead of adding to them.
        /// </summary>
        event RotationDataHandler PositionChanged;
        /// <summary>
        /// Most recently started movement thread; Stop reads it without taking the lock, and it is
        /// never reset to null.
        /// </summary>
        Thread _movementThread;
        event MovementFinishedDataHandler MovementFinished;
        /// <summary>
        /// Last position passed to FirePositionChanged, kept to suppress repeated reports of the
        /// same angle.
        /// </summary>
        AngleMagnitude _currentPosition;

        /// <summary>
        /// Removes every existing subscriber before adding the new one, so only the given handler
        /// receives position reports.
        /// </summary>
        public virtual void AddPositionChangeHandler(RotationDataHandler handler)
        {
            if (PositionChanged != null)
            {
                foreach (Delegate d in PositionChanged.GetInvocationList())
                {
                    PositionChanged -= (RotationDataHandler)d;
                }
            }
            // Clearing the remembered position makes the next report reach the new handler even if
            // the angle has not changed.
            _currentPosition = null;
            PositionChanged += handler;
        }

        /// <summary>
        /// Same replace-all behaviour as AddPositionChangeHandler, but no position state is reset.
        /// </summary>
        public virtual void AddMovementFinishedHandler(MovementFinishedDataHandler handler)
        {
            if (MovementFinished != null)
            {
                foreach (Delegate d in MovementFinished.GetInvocationList())
                {
                    MovementFinished -= (MovementFinishedDataHandler)d;
                }
            }
            MovementFinished += handler;
        }

        public override string DeviceTypeName
        {
            get { return Displayname; }
        }
        public abstract void Init();
        /// <summary>
        /// moves the turntable to a defined position
        /// </summary>
        /// <param name="angle">angle to move the turntable to</param>
        public virtual void MoveToPosition(AngleMagnitude angle, bool waitforstop, bool closeConnection = false)
        {
            // Written by the movement thread; the caller only reliably sees it when waitforstop
            // joins the thread before the check below.
            Exception thrownException = null;
            Thread movementThread;
            // The lock is held until the new movement thread has been started, and IsMoving and
            // ReadPosition take the same lock, so they block until then.
            lock (_lockObject)
            {
                // Polls every 800 ms while holding the lock, so IsMoving and ReadPosition callers
                // block meanwhile; if the device never reports stopped, this never returns.
                while (this.IsMoving0())
                    Thread.Sleep(800);
                // Reports the start position before the move begins.
                this.FirePositionChanged(this.ReadPosition0());
                this._movementThread = new Thread(delegate()
                {
                    try
                    {
                        this.MoveToPosition0(angle);
                        // Reports the position reached once MoveToPosition0 returns.
                        this.FirePositionChanged(this.ReadPosition0());
                        if (closeConnection)
                            this.Disconnect();
                        // Copied to a local because the Add-methods briefly leave the event empty
                        // while replacing subscribers.
                        MovementFinishedDataHandler handlers = MovementFinished;
                        if (handlers == null) return;
                        handlers(null);
                    }
                    catch (ThreadAbortException ab)
                    {
                        MovementFinishedDataHandler handlers = MovementFinished;
                        if (handlers == null) return;
                        // Reached when Stop aborts the thread; the exception is handed to the
                        // handler but not stored, so the caller gets no DeviceErrorException for a
                        // stop.
                        handlers(ab);
                    }
                    catch (Exception ex)
                    {
                        // Stored so a waiting caller can rethrow it after Join.
                        thrownException = ex;
                        MovementFinishedDataHandler handlers = MovementFinished;
                        if (handlers == null) return;
                        handlers(ex);
                    }
                });
                this._movementThread.Start();
                // Local copy lets the Join below wait on this movement even if a later call
                // replaces the field.
                movementThread = this._movementThread;
            }
            // Joining outside the lock lets IsMoving and ReadPosition run while the move is in
            // progress.
            if (waitforstop)
                movementThread.Join();
            if (thrownException != null)
                throw new DeviceErrorException(thrownException.Message, thrownException);
        }
        protected abstract void MoveToPosition0(AngleMagnitude targetAngle);

        /// <summary>
        /// Default no-ops for devices without speed or polarization control; GetPolarization
        /// reports NA.
        /// </summary>
        public virtual void SetSpeed(IDeviceParameter parameter) {}
        public virtual void SetPolarization(Polarization parameter) {}
        public virtual Polarization GetPolarization() { return Polarization.NA; }

        /// <summary>
        /// Halts the hardware first, then aborts the movement thread so MovementFinished is raised.
        /// </summary>
        public override void Stop()
        {
            Stop0();
            var thread = _movementThread;
            if (thread == null) return;
            thread.Abort();
        }

        /// <summary>
        /// Starts a thread polling the position-function until the given.
        /// stopheight has been reached.
        /// </summary>
        [Obsolete]
        protected class PositionMonitor
        {
            readonly AntennaTurntableDriver _driver;
            int _queryPeriod;
            Thread PollThread;
            /// <summary>
            /// True while the poll loop should keep running; the thread sets it on entry and clears
            /// it on exit, and Stop clears it.
            /// </summary>
            bool _stop;
            readonly DistanceMagnitude _stopHeight;

            public PositionMonitor(AntennaTurntableDriver driver, DistanceMagnitude stopHeight)
            {
                _driver = driver;
                _stopHeight = stopHeight;
                // Default poll interval in milliseconds.
                _queryPeriod = 300;
            }
            public int QueryPeriod
            {
                get { return _queryPeriod; }
                set { _queryPeriod = value; }
            }
            public void Start()
            {
                try
                {
                    // If this first read throws, the outer catch swallows it and no poll thread is
                    // started.
                    AngleMagnitude position = (AngleMagnitude)_driver.ReadPosition();
                    _driver.FirePositionChanged(position);
                    bool upMoving = false;
                    if (_stopHeight != null)
                    {
                        // Direction is fixed once: stop height 90 above a start of 30 gives
                        // upMoving true, and the loop ends once a read position reaches at least
                        // 90.
                        if (_stopHeight.ValueInDefaultUnit > position.ValueInDefaultUnit)
                            upMoving = true;
                        else
                            upMoving = false;
                    }
                    PollThread = new Thread(delegate()
                    {
                        try
                        {
                            _stop = true;
                            while (_stop)
                            {
                                if (_stopHeight != null)
                                {
                                    if (upMoving && _stopHeight.ValueInDefaultUnit <= position.ValueInDefaultUnit)
                                    {
                                        _driver.FirePositionChanged(position);
                                        break;
                                    }
                                    if (!upMoving && _stopHeight.ValueInDefaultUnit >= position.ValueInDefaultUnit)
                                    {
                                        _driver.FirePositionChanged(position);
                                        break;
                                    }
                                }
                                Thread.Sleep(_queryPeriod);
                                // Failed reads are ignored, so the loop retries with the previous
                                // position after the next period.
                                try
                                {
                                    position = (AngleMagnitude)_driver.ReadPosition();
                                    _driver.FirePositionChanged(position);
                                }
                                catch(Exception)
                                {
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.StackTrace);
                        }
                        _stop = false;

                    });
                    PollThread.Start();
                }
                catch (Exception)
                {
                    // probably no measurement possible
                }
            }
            /// <summary>
            /// Clears the flag and waits one period so the loop can exit on its own before the
            /// thread is aborted.
            /// </summary>
            public void Stop()
            {
                _stop = false;
                Thread.Sleep(_queryPeriod);
                if (PollThread != null)
                    PollThread.Abort();

            }
        }
        /// <summary>
        /// Shares the lock with MoveToPosition, so it blocks while that method waits for the device
        /// to stop.
        /// </summary>
        public virtual bool IsMoving()
        {
            lock (_lockObject)
            {
                return IsMoving0();
            }
        }

        protected virtual AngleMagnitude ReadPosition()
        {
            lock (_lockObject)
            {
                return ReadPosition0();
            }
        }
        /// <summary>
        /// Fires only when the degree value differs from the last report: 45° after 45° is dropped,
        /// 46° fires, and null always fires and clears the remembered position. Handler exceptions
        /// are written to the console and not rethrown.
        /// </summary>
        protected void FirePositionChanged(AngleMagnitude angle)
        {
            bool degreesEqual = false;
            var deg = angle?.GetValue(AngleUnit.Degree);
            if (_currentPosition != null)
            {
                var cPos = _currentPosition.GetValue(AngleUnit.Degree);
                degreesEqual = angle != null && cPos == deg;
            }
            _currentPosition = angle;

            if (PositionChanged == null || degreesEqual) return;
            try
            {
                PositionChanged(angle);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        protected abstract void Stop0();
        /// <summary>
        /// determines if the turntable is moving
        /// </summary>
        /// <returns>true if moving; otherwise false</returns>
        protected abstract bool IsMoving0();
        /// <summary>
        /// gets the current position of the turntable
        /// </summary>
        /// <returns>position as AngleMagnitude</returns>
        protected abstract AngleMagnitude ReadPosition0();
    }
}
