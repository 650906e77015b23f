/*
 * Base class for antenna positioner drivers. Subclasses supply the hardware steps through the
 * abstract members ending in 0, and this class wraps them with a shared lock, runs each move on
 * its own background thread, and reports through two events that each keep one subscriber. A move
 * first waits until the device is idle, then reads and reports the position, moves, reads and
 * reports again, and can disconnect before signalling that it has finished. Stop halts the
 * hardware first and then aborts the current movement thread.
 */
using System;
using System.Linq;
using System.Threading;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using System.Runtime.CompilerServices;

namespace Elvadex.Hardware.Drivers
{
    [Serializable]
    public abstract class AntennaPositionerDriver : DeviceDriver
    {
        public const string Displayname = "Antenna Positioner";

        /// <summary>
        /// Serializes the hardware queries; MoveToDistance holds it only while waiting for idle and
        /// starting the thread, not during the move itself.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// Last reported position after the tolerance clamp; cleared whenever the distance handler
        /// is replaced.
        /// </summary>
        private DistanceMagnitude _currentPosition;

        protected DistanceRange _horizontalRange;

        /// <summary>
        /// Most recently started movement thread, which Stop aborts; it is not cleared when the
        /// thread ends.
        /// </summary>
        private Thread _movementThread;

        /// <summary>
        /// the DistanceChanged event wrapper for CLR event
        /// </summary>
        [field: NonSerialized]
        private event DistanceDataHandler DistanceChanged;

        /// <summary>
        /// the MovementFinished event wrapper for CLR event
        /// </summary>
        [field: NonSerialized]
        private event MovementFinishedDataHandler MovementFinished;

        public abstract void Init();

        /// <summary>
        /// Performs the physical move; it runs on the movement thread without holding the lock.
        /// </summary>
        protected abstract void MoveToDistance(DistanceMagnitude target);

        protected abstract void Stop0();

        protected abstract bool IsMoving0();

        protected abstract int GetOrientation0();

        protected abstract DistanceMagnitude ReadDistance0();

        public virtual DistanceRange HorizontalRange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _horizontalRange; }
        }

        public override string DeviceTypeName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Displayname; }
        }

        /// <summary>
        /// Replaces any existing subscribers rather than adding to them, so only the passed handler
        /// remains subscribed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void AddDistanceChangeHandler(DistanceDataHandler handler)
        {
            if (DistanceChanged != null)
            {
                var subscriptions = DistanceChanged.GetInvocationList();
                for (var i = 0; i < subscriptions.Length; i++)
                {
                    var current = subscriptions[i];
                    DistanceChanged -= (DistanceDataHandler)current;
                }
            }
            _currentPosition = null;
            DistanceChanged += handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void AddMovementFinishedHandler(MovementFinishedDataHandler handler)
        {
            if (MovementFinished != null)
            {
                var subscriptions = MovementFinished.GetInvocationList();
                for (var i = 0; i < subscriptions.Length; i++)
                {
                    var current = subscriptions[i];
                    MovementFinished -= (MovementFinishedDataHandler)current;
                }
            }

            MovementFinished += handler;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void MoveToDistance(DistanceMagnitude target, bool waitforstop, bool closeConnection = false)
        {
            Exception thrownException = null;
            Thread movementThread;
            lock (_lockObject)
            {
                // Polls every 800 ms while holding the lock, so IsMoving, ReadDistance and
                // GetOrientation callers block until the device is idle.
                while (IsMoving0())
                    Thread.Sleep(800);

                _movementThread = new Thread(delegate()
                {
                    try
                    {
                        // Reports the start position before moving and the end position after, so
                        // the handler sees both ends of the move.
                        FireDistanceChanged(ReadDistance0());
                        MoveToDistance(target);
                        FireDistanceChanged(ReadDistance0());
                        if (closeConnection)
                            Disconnect();
                        // Copied to a local so that a handler replaced between the null check and
                        // the call cannot cause a null invocation.
                        MovementFinishedDataHandler movementFinished = MovementFinished;
                        if (movementFinished != null)
                            movementFinished(null);
                    }
                    catch (ThreadAbortException ae)
                    {
                        // An abort from Stop is passed to the finished handler but not stored, so
                        // the caller does not rethrow it.
                        MovementFinishedDataHandler movementFinished = MovementFinished;
                        if (movementFinished != null)
                            movementFinished(ae);
                    }
                    catch (Exception e)
                    {
                        // Stored for the caller; with waitforstop, the Join ensures the thread is
                        // done before the check below reads this.
                        thrownException = e;
                        MovementFinishedDataHandler movementFinished = MovementFinished;
                        if (movementFinished != null)
                            movementFinished(e);
                    }
                });

                _movementThread.Start();
                movementThread = _movementThread;
            }

            if (waitforstop)
            {
                movementThread.Join();
            }

            if (thrownException != null)
            {
                // Rethrows on the caller's thread, keeping the original as the inner exception.
                throw new DeviceErrorException(thrownException.Message, thrownException);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Stop()
        {
            // Halts the hardware before aborting the thread; this does not take the lock.
            Stop0();
            var movementThread = _movementThread;
            if (movementThread == null)
                return;
            movementThread.Abort();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool IsMoving()
        {
            lock (_lockObject)
            {
                return IsMoving0();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual DistanceMagnitude ReadDistance()
        {
            lock (_lockObject)
            {
                return ReadDistance0();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual int GetOrientation()
        {
            lock (_lockObject)
            {
                return GetOrientation0();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void FireDistanceChanged(DistanceMagnitude distance)
        {
            // Toleranz von 1mm
            DistanceMagnitude small = new DistanceMagnitude(0.001M, DistanceUnit.m);
            // Anything below 0.001 m becomes exactly zero: 0.0004 m and also -0.5 m both report as
            // 0. A null value fails the lifted comparison, so the distance is kept as it is.
            DistanceMagnitude zero = new DistanceMagnitude(0, DistanceUnit.m);
            decimal? newValue = distance.GetValue(DistanceUnit.m);
            decimal? tolerance = small.GetValue(DistanceUnit.m);
            if (newValue < tolerance)
                distance = zero;
            _currentPosition = distance;

            DistanceDataHandler onDistanceChanged = DistanceChanged;
            // With no subscriber, the position is still cached above.
            if (onDistanceChanged == null) return;
            try
            {
                // Handler exceptions are written to the console instead of propagating, so a
                // failing handler does not end the movement thread.
                onDistanceChanged(distance);
            }
            catch (Exception e) { Console.WriteLine(e); }
        }
    }
}
