/*
 * Drives an antenna positioner between fixed positions by running the subclass's MoveToPosition0
 * on a new background thread. A private lock is held only while that thread is created and
 * started, and Stop takes the same lock around Stop0, so starting a move and stopping never
 * overlap. The move itself runs outside the lock.
 */
using System;
using System.Threading;
using Daltalix.Hardware.Common;

namespace Elvadex.Hardware.Drivers
{
    [Serializable]
    public abstract class AntennaPositionerDriverFixPositions : DeviceDriver
    {
        public const string Displayname = "Antenna Positioner";
        private readonly object _lockObject = new object();

        protected AntennaPositionerDriverFixPositions()
        {
        }

        protected AntennaPositionerDriverFixPositions(Daltalix.Hardware.Common.DeviceDriver driver) : base(driver)
        {
        }

        public override string DeviceTypeName
        {
            get { return Displayname; }
        }

        public abstract void Init();
        protected abstract void MoveToPosition0(int position);
        
        public virtual void MoveToPosition(int position, bool waitforstop)
        {
            bool lockWasTaken=false;
            Thread th;
            try
            {
                Monitor.Enter(_lockObject, ref lockWasTaken);

                // The lambda captures position, so the thread moves to the value passed to this
                // call.
                th = new Thread(() => MoveToPosition0(position));
                th.Start();

            } finally
            {
                if (lockWasTaken)
                    Monitor.Exit(_lockObject);
            }

            // Joining after the lock is released lets Stop acquire the lock and call Stop0 while
            // this caller is still waiting for the move to end.
            if (waitforstop) th.Join();
        }

                
        public abstract int GetLastPosition();
        
        public override void Stop()
        {
            bool lockWasTaken = false;
            try
            {
                Monitor.Enter(_lockObject, ref lockWasTaken);

                Stop0();

            }
            finally
            {
                if (lockWasTaken)
                    Monitor.Exit(_lockObject);
            }
        }

        protected abstract void Stop0();
    }
}
