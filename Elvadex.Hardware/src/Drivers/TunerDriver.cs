/*
 * Base class for tuner drivers that moves a device to an angle on a background thread and reports
 * positions and completion to subscribed handlers. Subclasses supply the device operations through
 * the abstract members ending in 0. MoveToPosition waits under a lock until IsMoving0 reports
 * false and publishes the start position. It then runs MoveToPosition0 on a new thread, which
 * publishes the end position, optionally disconnects, and signals MovementFinished.
 * FirePositionChanged suppresses a repeat of the last published angle, a memory that
 * AddPositionChangeHandler clears, and Stop calls Stop0 before aborting the movement thread.
 */
using System;
using System.Threading;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers
{
    [Serializable]
    public abstract class TunerDriver : DeviceDriver
    {
        public const string Displayname = "Tuner";

        /// <summary>
        /// Guards IsMoving, ReadPosition and the wait-and-start part of MoveToPosition, so two
        /// callers cannot start overlapping movements.
        /// </summary>
        private readonly Object _lockObject = new object();
        /// <summary>
        /// Holds the most recently started movement thread; Stop reads it without the lock, and it
        /// stays set after the thread ends.
        /// </summary>
        private Thread _movementThread;

        private event RotationDataHandler PositionChanged;
        private event MovementFinishedDataHandler MovementFinished;
        /// <summary>
        /// Compared in degrees by FirePositionChanged; while it is null, the next published angle
        /// always fires.
        /// </summary>
        private AngleMagnitude _currentPosition; // the last angle this tuner moved to

        public override string DeviceTypeName
        {
            get { return Displayname; }
        }

        /// <summary>
        /// Initializes the tuner (establishes the motors connections, activate the necessary automations systems etc.)
        /// </summary>
        public abstract void Init();

        #region Add Handlers
        /// <summary>
        /// Replaces rather than adds: every handler already attached is removed first, so at most
        /// one stays subscribed. Clearing _currentPosition makes the next FirePositionChanged reach
        /// the new handler even if the angle is unchanged.
        /// </summary>
        public virtual void AddPositionChangeHandler(RotationDataHandler handler)
        {
            if (PositionChanged != null)
            {
                Delegate[] invocationlist = PositionChanged.GetInvocationList();
                if (invocationlist != null)
                {
                    foreach (Delegate t in invocationlist)
                    {
                        PositionChanged -= (RotationDataHandler)t;
                    }
                }
            }
            _currentPosition = null;
            PositionChanged += handler;
        }

        /// <summary>
        /// Same replace-not-add rule as AddPositionChangeHandler, but the last published position
        /// is kept.
        /// </summary>
        public virtual void AddMovementFinishedHandler(MovementFinishedDataHandler handler)
        {
            if (MovementFinished != null)
            {
                Delegate[] invocationlist =
                    MovementFinished.GetInvocationList();
                if (invocationlist != null)
                {
                    foreach (Delegate t in invocationlist)
                    {
                        MovementFinished -= (MovementFinishedDataHandler)t;
                    }
                }
            }
            MovementFinished += handler;
        }
        #endregion

        /// <summary>
        /// Holds the lock while it waits for a running movement and starts the new one; with
        /// waitforstop it then waits for the new movement outside the lock.
        /// </summary>
        public virtual void MoveToPosition(AngleMagnitude angle, bool waitforstop, bool closeConnection = false)
        {
            // Captured by the thread delegate; after Join it holds any exception other than
            // ThreadAbortException, which is then rethrown wrapped in DeviceErrorException.
            Exception thrownException = null;
            Thread movementThread;

            // make this method thread safe
            lock (_lockObject)
            {
                // wait until a running movement has finished
                while (IsMoving0())
                {
                    // Polls every 800 ms while holding the lock, so IsMoving and ReadPosition
                    // callers block for the whole wait.
                    Thread.Sleep(800);
                }

                // publish the position the movement starts from
                FirePositionChanged(ReadPosition0());

                // Handlers run on this new thread, not the caller's; MovementFinished receives
                // null on success or the exception on failure or abort.
                _movementThread = new Thread(
                     delegate()
                     {
                         try
                         {
                             MoveToPosition0(angle);
                             FirePositionChanged(ReadPosition0());

                             if (closeConnection)
                             {
                                 this.Disconnect();
                             }

                             // Copying the event to a local keeps the null check and the call on
                             // the same delegate if the handler is replaced in between.
                             MovementFinishedDataHandler handlers = this.MovementFinished;
                             if (handlers != null)
                                 handlers(null);
                         }
                         catch (ThreadAbortException ex)
                         {
                             // An abort from Stop is reported to handlers but not stored, so
                             // MoveToPosition does not rethrow it.
                             MovementFinishedDataHandler handlers = this.MovementFinished;
                             if (handlers != null)
                                 handlers(ex);
                         }
                         catch (Exception ex)
                         {
                             thrownException = ex;
                             MovementFinishedDataHandler handlers = this.MovementFinished;
                             if (handlers != null)
                                 handlers(ex);
                         }
                     }
                );

                _movementThread.Start();
                // The local copy lets Join run outside the lock, so a later call to
                // _movementThread cannot change which thread is awaited.
                movementThread = _movementThread;
            }


            if (waitforstop)
            {
                movementThread.Join();
            }

            if (thrownException != null)
            {
                throw new DeviceErrorException(thrownException.Message, thrownException);
            }
        }

        protected abstract void MoveToPosition0(AngleMagnitude targetAngle);

        public virtual void SetSpeed(IDeviceParameter parameter)
        {
            // default implementation: do nothing
        }

        public virtual void SetPolarization(Polarization parameter)
        {
            // default implementation: do nothing
        }

        public virtual Polarization GetPolarization()
        {
            // default implementation: pretend it can't be read from this tuner
            return Polarization.NA;
        }

        public override void Stop()
        {
            // Stop0 runs first; aborting the thread afterwards sends MovementFinished the
            // ThreadAbortException.
            Stop0();
            Thread thread = _movementThread; // copy the reference for thread safety
            if (thread == null)
                return;

            thread.Abort();
        }

        protected abstract void Stop0();

        public virtual Boolean IsMoving()
        {
            lock (_lockObject)
            {
                return IsMoving0();
            }
        }

        protected abstract Boolean IsMoving0();

        protected virtual AngleMagnitude ReadPosition()
        {
            lock (_lockObject)
            {
                return ReadPosition0();
            }
        }

        protected abstract AngleMagnitude ReadPosition0();

        protected void FirePositionChanged(AngleMagnitude angle)
        {
            // Equal degree values count as the same position, and a null on either side counts as
            // a change: 10° after 10° is dropped, 10° after null fires.
            bool samePosition =
                (_currentPosition != null && angle != null &&
                 angle.GetValue(AngleUnit.Degree) == _currentPosition.GetValue(AngleUnit.Degree));

            _currentPosition = angle;

            if (PositionChanged != null && !samePosition)
            {
                try
                {
                    PositionChanged(angle);
                }
                catch (Exception ex)
                {
                    // Handler exceptions are written to the console and swallowed, so a failing
                    // subscriber cannot break the movement thread.
                    Console.WriteLine(ex);
                }
            }
        }
    }
}
