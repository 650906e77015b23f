/*
 * Abstract base for a probe positioner that moves on a horizontal or a vertical axis using a
 * background thread. MoveHorizontal and MoveVertical both go through Move, which holds a shared
 * lock while it waits for IsMoving0 to report idle and then starts a thread. That thread reads the
 * distance, moves, reads it again, can disconnect, and raises MovementFinished with null on
 * success or with the exception. The default protected moves ask the user through a message box to
 * position the probe by hand and record the target; subclasses override the *0 methods to drive
 * hardware.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using Elvadex.Common;
using Elvadex.Hardware.Drivers.Parameter;
[module: SuppressMessage("Microsoft.Reliability", "CA2002", Justification = "Accepted for the time being.")]
namespace Elvadex.Hardware.Drivers
{
	[Serializable]
	public abstract class ProbePositionerDriver : DeviceDriver
	{
		public abstract void Init();

		public const string Displayname = "Probe Positioner";

		protected DistanceRange _horizontalRange = null;
		public virtual DistanceRange HorizontalRange
		{
			get
			{
				return _horizontalRange;
			}
		}
		protected DistanceRange _verticalRange = null;
		public virtual DistanceRange VerticalRange
		{
			get
			{
				return _verticalRange;
			}
		}

		/// <summary>
		/// Shared by Move and the public read and query methods, so those block while Move is
		/// polling for the previous movement to end.
		/// </summary>
		private readonly object _lockObject = new object();

		/// <summary>
		/// Holds only the most recently started movement thread, and Stop aborts only that one; it
		/// is not cleared when the thread ends.
		/// </summary>
		private Thread _movementThread = null;
		/// <summary>
		/// Positions the user has confirmed through the default manual moves; each is null until
		/// its first confirmation and is what the default Read*Distance0 methods return.
		/// </summary>
		private DistanceMagnitude _currentHorizontalDistance;
		private DistanceMagnitude _currentVerticalDistance;

		#region EventHandlers

		private event DistanceDataHandler HorizontalDistanceChanged;
		private event DistanceDataHandler VerticalDistanceChanged;
		private event MovementFinishedDataHandler MovementFinished;

		#endregion EventHandlers


		/// <summary>
		/// Removes every earlier subscriber before adding this one, so the event calls only the
		/// given handler; passing null leaves it with no subscribers.
		/// </summary>
		public virtual void AddHorizontalDistanceChangeHandler(DistanceDataHandler handler)
		{
			if (HorizontalDistanceChanged != null)
			{
				foreach (Delegate theDelegate in HorizontalDistanceChanged.GetInvocationList())
				{
					HorizontalDistanceChanged -= (DistanceDataHandler)theDelegate;
				}
			}
			HorizontalDistanceChanged += handler;
		}

		public virtual void AddVerticalDistanceChangeHandler(DistanceDataHandler handler)
		{
			if (VerticalDistanceChanged != null)
			{
				foreach (Delegate theDelegate in VerticalDistanceChanged.GetInvocationList())
				{
					VerticalDistanceChanged -= (DistanceDataHandler)theDelegate;
				}
			}
			VerticalDistanceChanged += handler;
		}

		public virtual void AddMovementFinishedHandler(MovementFinishedDataHandler handler)
		{
			if (MovementFinished != null)
			{
				foreach (Delegate theDelegate in MovementFinished.GetInvocationList())
				{
					MovementFinished -= (MovementFinishedDataHandler)theDelegate;
				}
			}
			MovementFinished += handler;
		}


		public virtual void MoveHorizontal(DistanceMagnitude target, bool waitforstop, bool closeConnection = false)
		{
			Move(true, target, waitforstop, closeConnection);
		}

		public virtual void MoveVertical(DistanceMagnitude target, bool waitforstop, bool closeConnection = false)
		{
			Move(false, target, waitforstop, closeConnection);
		}

		/// <summary>
		/// The exception caught in the thread is rethrown wrapped in DeviceErrorException only if
		/// it is stored before the check below, which the Join guarantees when waitforstop is true.
		/// </summary>
		private void Move(bool horizontal, DistanceMagnitude target, bool waitforstop, bool closeConnection = false)
		{
			Exception thrownException = null;
			Thread movementThread;
			lock (_lockObject)
			{
				// Polls in 800 ms steps while holding the lock, so a second Move, or any reader,
				// waits until the device reports it is idle.
				while (IsMoving0())
				{
					Thread.Sleep(800);
				}

				_movementThread = new Thread(() =>
				{
					try
					{
						if (horizontal)
						{
							// Firing before and after the move lets listeners see both the start
							// and end positions; the default MoveHorizontal also fires once, in
							// between.
							FireHorizontalDistanceChanged(ReadHorizontalDistance0());
							MoveHorizontal(target);
							FireHorizontalDistanceChanged(ReadHorizontalDistance0());
						}
						else
						{
							FireVerticalDistanceChanged(ReadVerticalDistance0());
							MoveVertical(target);
							FireVerticalDistanceChanged(ReadVerticalDistance0());
						}
						if (closeConnection)
						{
							Disconnect();
						}
						// A null argument signals success; abort and failure pass their exception
						// instead.
						MovementFinished?.Invoke(null);
					}
					catch (ThreadAbortException abortException)
					{
						// An abort is reported to listeners but not stored, so the caller of Move
						// gets no DeviceErrorException for it.
						MovementFinished?.Invoke(abortException);
					}
					catch (Exception ex)
					{
						thrownException = ex;
						MovementFinished?.Invoke(ex);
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
				throw new DeviceErrorException(thrownException.Message, thrownException);
			}
		}

		protected abstract void Stop0();

		/// <summary>
		/// The device is halted through Stop0 first, then the thread is aborted; this does not take
		/// the lock.
		/// </summary>
		public override void Stop()
		{
			Stop0();
			if (_movementThread != null)
			{
				_movementThread.Abort();
			}
		}

		/// <summary>
		/// If the current and target text match (for example "10 mm" and "10 mm"), no prompt is
		/// shown; Cancel throws, and the movement thread reports that exception to
		/// MovementFinished.
		/// </summary>
		protected virtual void MoveHorizontal(DistanceMagnitude target)
		{
			if (_currentHorizontalDistance != null && target != null && _currentHorizontalDistance.ValueAsString == target.ValueAsString)
			{
				return;
			}
			if (ApplicationMessageHandler.ShowMessage("Please set probe to " + target.ValueAsString, "Horizontal Probe Position", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Information) == System.Windows.MessageBoxResult.Cancel)
			{
				throw new Exception("Measurement interrupted by user.");
			}
			else
			{
				// Builds a separate instance from the target's text rather than keeping the
				// caller's object.
				_currentHorizontalDistance = new DistanceMagnitude(target.ValueAsString);
				FireHorizontalDistanceChanged(_currentHorizontalDistance);
				return;
			}
		}

		protected virtual void MoveVertical(DistanceMagnitude target)
		{
			if (_currentVerticalDistance != null && target != null && _currentVerticalDistance.ValueAsString == target.ValueAsString)
			{
				return;
			}
			if (ApplicationMessageHandler.ShowMessage("Please set probe to " + target.ValueAsString, "Vertical Probe Position", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Information) == System.Windows.MessageBoxResult.Cancel)
			{
				throw new Exception("Measurement interrupted by user.");
			}
			else
			{
				_currentVerticalDistance = new DistanceMagnitude(target.ValueAsString);
				FireVerticalDistanceChanged(_currentVerticalDistance);
				return;
			}
		}

		protected abstract bool IsMoving0();

		public virtual bool IsMoving()
		{
			lock (_lockObject)
			{
				return IsMoving0();
			}
		}

		protected abstract int GetOrientation0();

		protected virtual DistanceMagnitude ReadHorizontalDistance0()
		{
			return _currentHorizontalDistance;
		}
		protected virtual DistanceMagnitude ReadVerticalDistance0()
		{
			return _currentVerticalDistance;
		}

		public virtual DistanceMagnitude ReadHorizontalDistance()
		{
			lock (_lockObject)
			{
				return ReadHorizontalDistance0();
			}
		}
		public virtual DistanceMagnitude ReadVerticalDistance()
		{
			lock (_lockObject)
			{
				return ReadVerticalDistance0();
			}
		}
		public virtual int GetOrientation()
		{
			lock (_lockObject)
			{
				return GetOrientation0();
			}
		}
		public override string DeviceTypeName
		{
			get { return Displayname; }
		}

		/// <summary>
		/// Handler exceptions are written to the console so a failing listener cannot end the
		/// movement thread.
		/// </summary>
		protected void FireHorizontalDistanceChanged(DistanceMagnitude distance)
		{
			if (HorizontalDistanceChanged != null)
			{
				try
				{
					HorizontalDistanceChanged(distance);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
				}
			}
		}
		protected void FireVerticalDistanceChanged(DistanceMagnitude distance)
		{
			if (VerticalDistanceChanged != null)
			{
				try
				{
					VerticalDistanceChanged(distance);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
				}
			}
		}
	}
}
