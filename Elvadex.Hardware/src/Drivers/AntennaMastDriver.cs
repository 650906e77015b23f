/*
 * Moves an antenna mast to a target height on a worker thread and reports progress through two
 * events, each with at most one listener. MoveToHeight waits under _lockObject until the hardware
 * reports no motion, then starts a worker that reads the height, calls the subclass MoveToHeight0,
 * reads again and signals MovementFinished. Stop, WaitForMovementFinish and Disconnect all act on
 * that worker through _movementThread. Subclasses supply the hardware steps through the abstract
 * methods ending in 0, and the public wrappers take the same lock as the start of a move. The
 * nested HeightMonitor polls the height on its own thread until a target is crossed.
 */
using System;
using System.Threading;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;

namespace Elvadex.Hardware.Drivers
{
        [Serializable]
        public abstract class AntennaMastDriver : DeviceDriver
	{
		/// <summary>
		/// Guards the wait-and-start step of MoveToHeight and the wrapped hardware queries, so a
		/// status or height read cannot interleave with starting a move.
		/// </summary>
		private readonly object _lockObject = new object();
		/// <summary>
		/// Last height passed to FireHeightChanged; reset to null when a new height listener
		/// replaces the old one.
		/// </summary>
		private DistanceMagnitude _currentPosition;

		private event HeightDataHandler HeightChanged;
		private event MovementFinishedDataHandler MovementFinished;

		protected DistanceRange _horizontalRange;
		private Thread _movementThread;
		protected DistanceRange _verticalRange;
		
		public virtual DistanceRange HorizontalRange
		{
			get { return _horizontalRange; }
		}

		public virtual DistanceRange VerticalRange
		{
			get { return _verticalRange; }
		}

		public override string DeviceTypeName
		{
			get { return Displayname; }
		}

		public virtual bool IsPolarizationSupported { get; protected set; }

		public const string Displayname = "Antenna Mast";

		protected AntennaMastDriver()
		{
		}

		protected AntennaMastDriver(Daltalix.Hardware.Common.DeviceDriver driver) : base(driver)
		{
		}

		public abstract void Init();

		/// <summary>
		/// Replaces rather than adds: every existing subscriber is removed first, so at most one
		/// handler receives height updates.
		/// </summary>
		public virtual void AddHeightChangeHandler(HeightDataHandler handler)
		{
			if (HeightChanged != null)
			{
				foreach (Delegate d in HeightChanged.GetInvocationList())
				{
					HeightChanged -= (HeightDataHandler)d;
				}
			}
			_currentPosition = null;
			HeightChanged += handler;
		}

		/// <summary>
		/// Same single-listener rule as for heights: earlier handlers are dropped before the new
		/// one is attached.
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

		/// <summary>
		/// Moves the antenna a given height.
		/// </summary>
		/// <param name="height">Height to move m to</param>
		/// <param name="waitforstop">Function returns when movement is finished</param>
		public virtual void MoveToHeight(DistanceMagnitude height, bool waitforstop, bool closeConnection = false)
		{
			// Written by the worker through the closure; the abort path leaves it null, so an
			// aborted move reaches only the listener and is never rethrown here.
			Exception thrownException = null;
			Thread movementThread;
			lock (_lockObject)
			{
				ThreadStart threadWorker = delegate
				{
					try
					{
						// Height is published before and after the move so a listener sees both
						// the start and the end position.
						this.FireHeightChanged(ReadMastHeight0());
						MoveToHeight0(height);

						this.FireHeightChanged(ReadMastHeight0());

						if (closeConnection)
							Disconnect();

						// Copying the delegate to a local before the null check keeps a concurrent
						// change from emptying it between check and call; a null argument signals
						// success.
						MovementFinishedDataHandler handler = MovementFinished;
						if (handler == null)
						{
							return;
						}

						handler(null);
					}
					catch (ThreadAbortException ex)
					{
						MovementFinishedDataHandler handler = MovementFinished;
						if (handler == null)
						{
							return;
						}

						handler(ex);
					}
					catch (Exception ex)
					{
						thrownException = ex;
						MovementFinishedDataHandler handler2 = MovementFinished;
						if (handler2 == null)
						{
							return;
						}

						handler2(ex);
					}
				};

				// Polls every 800 ms while holding the lock, so a second MoveToHeight,
				// IsMastMoving or ReadMastHeight blocks until the earlier movement has stopped.
				while (IsMastMoving0())
				{
					Thread.Sleep(800);
				}

				// The field is overwritten on every call; the local copy keeps the join below on
				// this call's own worker.
				_movementThread = new Thread(threadWorker);
				_movementThread.Start();
				movementThread = _movementThread;
			}

			// The join is outside the lock, so listeners on the worker can query the mast.
			// With waitforstop false the worker has usually not finished by the next check, so
			// its failure reaches callers only through MovementFinished.
			if (waitforstop)
			{
				movementThread.Join();
			}

			if (thrownException != null)
			{
				throw new DeviceErrorException(thrownException.Message, thrownException);
			}
		}

		public virtual void WaitForMovementFinish()
		{
			try
			{
				// The snapshot fixes which thread is awaited even if another move starts
				// meanwhile; with no move ever started this returns at once.
				Thread thread = _movementThread;
				while (thread != null && thread.IsAlive)
				{
					thread.Join();
				}
			}
			catch (ThreadInterruptedException)
			{
				// ignore
			}
		}

		/// <summary>
		/// Does nothing unless a subclass overrides it.
		/// </summary>
		public virtual void SetSpeed(IDeviceParameter parameter) { }

		public virtual void SetPolarization(Polarization parameter)
		{
			throw new NotSupportedException("Mast driver doesn't support setting of polarization.");
		}

		/// <summary>
		/// NA pairs with IsPolarizationSupported, which stays false unless a subclass sets it.
		/// </summary>
		public virtual Polarization GetPolarization()
		{
			return Polarization.NA;
		}

		/// <summary>
		/// The hardware is halted first, then the worker is aborted; the abort lands in the
		/// worker's ThreadAbortException catch, which hands it to the MovementFinished listener.
		/// </summary>
		public override void Stop()
		{
			Stop0();

			Thread movementThread = _movementThread;
			if (movementThread != null)
			{
				movementThread.Abort();
			}
		}

		/// <summary>
		/// With waiting requested and the mast moving, this returns immediately and disconnects
		/// later on a separate thread; otherwise it disconnects on the caller's thread.
		/// </summary>
		public virtual void Disconnect(bool waitForMovementToStop)
		{
			//if mast is moving, wait for it to stop and then disconnect
			if (waitForMovementToStop && this.IsMastMoving())
			{
				Thread _disconnectThread = new Thread(new ThreadStart(WaitForMovementAndDisconnect));
				_disconnectThread.Start();
			}
			else
			{
				Disconnect();
			}
		}

		/// <summary>
		/// Joins whichever worker is current when it runs, then disconnects; every exception is
		/// swallowed because no caller waits on this thread.
		/// </summary>
		private void WaitForMovementAndDisconnect()
		{
			try
			{
				Thread movementThread = _movementThread;
				if (movementThread != null)
				{
					movementThread.Join();
				}
				Disconnect();
			}
			catch (Exception)
			{
				//ignore
			}
		}

		/// <summary>
		/// MoveToHeight holds this lock while it waits for an earlier move to end and starts the
		/// worker. This call blocks for that time.
		/// </summary>
		public virtual bool IsMastMoving()
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(_lockObject, ref lockTaken);
				return IsMastMoving0();
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(_lockObject);
				}
			}
		}

		protected abstract void MoveToHeight0(DistanceMagnitude targetHeight);
		protected abstract void Stop0();
		protected abstract bool IsMastMoving0();
		/// <summary>
		/// Reads the mast height using the driver specific algorithm. NOTE. This is called by a monitoring thread as
		/// well by the main thread requesting current height, as such it must be thread safe. 
		/// </summary>
		/// <returns></returns>
		protected abstract DistanceMagnitude ReadMastHeight0();
		
		/// <summary>
		/// Used by HeightMonitor; the MoveToHeight worker calls ReadMastHeight0 directly, outside
		/// the lock.
		/// </summary>
		protected virtual DistanceMagnitude ReadMastHeight()
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(_lockObject, ref lockTaken);
				return ReadMastHeight0();
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(_lockObject);
				}
			}
		}

		/// <summary>
		/// The cached position is updated even with no listener, and a listener exception is only
		/// printed, so it cannot end the movement worker or the monitor loop.
		/// </summary>
		protected void FireHeightChanged(DistanceMagnitude height)
		{
			_currentPosition = height;

			HeightDataHandler handler = HeightChanged;
			if (handler == null)
			{
				return;
			}

			try
			{
				handler(height);
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
		}

		#region Height Monitoring

		[Obsolete]
		protected class HeightMonitor
		{
			private readonly AntennaMastDriver _mastDriver;
			/// <summary>
			/// Polling interval in milliseconds, as passed to Thread.Sleep.
			/// </summary>
			private int _queryPeriod = 300;
			private Thread _thread;
			private bool _monitoring;
			private readonly DistanceMagnitude _stopHeight;

			public HeightMonitor(AntennaMastDriver mastDriver, DistanceMagnitude stopHeight)
			{
				_mastDriver = mastDriver;
				_stopHeight = stopHeight;
			}

			public int QueryPeriod
			{
				get { return _queryPeriod; }
				set { _queryPeriod = value; }
			}

			/// <summary>
			/// Starts the height monitor.
			/// </summary>
			public void Start()
			{
				try
				{
					DistanceMagnitude currentHeight = _mastDriver.ReadMastHeight();
					Console.WriteLine(Thread.CurrentThread.ManagedThreadId + " Height before thread:  " + currentHeight.ValueAsString + " -> " + _stopHeight?.ValueInDefaultUnit);
					_mastDriver.FireHeightChanged(currentHeight);

					// Direction is fixed from the first reading: stop 2.5 with current 1.0 gives
					// upMoving true, and polling ends once a reading reaches 2.5. With no stop
					// height the loop runs until Stop.
					bool upMoving = false;
					if (_stopHeight != null && _stopHeight.ValueInDefaultUnit > currentHeight.ValueInDefaultUnit)
					{
						upMoving = true;
					}

					ThreadStart monitorWorker = delegate
					{
						try
						{
							_monitoring = true;
							while (_monitoring)
							{
								// Equal heights end the loop in either direction, so starting
								// exactly at the stop height fires once and exits without polling.
								if (_stopHeight != null &&
										((_stopHeight.ValueInDefaultUnit <= currentHeight.ValueInDefaultUnit && upMoving) ||
										 (_stopHeight.ValueInDefaultUnit >= currentHeight.ValueInDefaultUnit && !upMoving)))
								{
									Console.WriteLine("Height from thread1:  " + currentHeight.ValueAsString);
									_mastDriver.FireHeightChanged(currentHeight);
									break;
								}

								Thread.Sleep(_queryPeriod);
								// A failed read keeps the previous height, so the loop simply
								// tries again after the next sleep.
								try
								{
									currentHeight = _mastDriver.ReadMastHeight();
									Console.WriteLine("Height from thread:  " + currentHeight.ValueAsString);
									_mastDriver.FireHeightChanged(currentHeight);
								}
								catch (Exception)
								{
									//ignore
								}
							}
						}
						catch (Exception e)
						{
							Console.WriteLine(e.StackTrace);
						}

						_monitoring = false;
					};

					_thread = new Thread(monitorWorker);
					_thread.Start();
				}
				catch (Exception)
				{
					//ignore
				}
			}

			/// <summary>
			/// Stops the height monitor.
			/// </summary>
			public void Stop()
			{
				// Clearing the flag and sleeping one period gives the loop a chance to exit on its
				// own before the abort.
				_monitoring = false;
				Thread.Sleep(_queryPeriod);

				if (_thread != null)
				{
					_thread.Abort();
				}
			}
		}

		#endregion
        }
}
