/*
 * Drives an antenna positioner for a distance scan: Init checks the configured scan range against
 * the positioner, and MoveToDistance forwards moves to the driver. Every move request is recorded
 * so that BlockTillSuspended can replay it once a suspension ends. Stop and Suspend both halt the
 * positioner before calling the base class.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using System;
using System.Threading;

namespace Elvadex.MeasurementLogic.Modules
{
	public abstract class DistanceScanModule : MeasurementLogicModule
	{
		public DistanceScanMeasurementSettings Settings { get; set; }
		protected AntennaPositionerDriver PositionerDriver;

		/// <summary>
		/// The last requested target and wait flag, recorded even while suspended so the move can
		/// be replayed on resume.
		/// </summary>
		protected DistanceMagnitude DistanceRequest = null;
		protected bool WaitforstopRequest = false;

		public event TaskStatusHandler TaskFinished;
		public event TaskProgressHandler TaskProgress;
		public event DistanceDataHandler DistanceChanged;
		public void FireDistanceChanged(DistanceMagnitude distanceReached)
		{
			// Copying the delegate to a local keeps it from becoming null between the check and
			// the call.
			DistanceDataHandler handler = DistanceChanged;
			if(handler != null)
			{
				handler(distanceReached);
			}
		}

		public void FireTaskFinished()
		{
			TaskStatusHandler handler = TaskFinished;
			if(handler != null)
			{
				handler();
			}
		}

		public void FireTaskProgress(int percentDone)
		{
			TaskProgressHandler handler = TaskProgress;
			if(handler != null)
			{
				handler(percentDone);
			}
		}

		protected void OnDistanceChanged(DistanceMagnitude distanceReached)
		{
			DistanceDataHandler handler = DistanceChanged;
			if(handler != null)
			{
				handler(distanceReached);
			}
		}

		public override void Init(MeasurementSettings settings)
		{
			CheckInstruments();
			// Parameters are set and read back before the range check because that check uses the
			// device's reported HorizontalRange.
			PositionerDriver.SetParameters(settings.GetDeviceParametersNotSetToParam(PositionerDriver.DeviceTypeName));
			PositionerDriver.Init();
			PositionerDriver.ReadDeviceParameters();

			// If the device reports no range, the check is skipped; otherwise the start and stop
			// distances are both checked against it.
			if(PositionerDriver.HorizontalRange != null && !PositionerDriver.HorizontalRange.CheckInside(Settings.ScanDistance.Start.Magnitude, Settings.ScanDistance.Stop.Magnitude))
			{
				throw new InvalidOperationException(string.Format("Positioner doesn't support distance scan range:\nPositioner range hor: {0} - {1} cm\nMeasurement range: {2} - {3} cm",
					PositionerDriver.HorizontalRange.Min.ValueInDefaultUnit,
					PositionerDriver.HorizontalRange.Max.ValueInDefaultUnit,
					Settings.ScanDistance.Start.Magnitude.ValueInDefaultUnit,
					Settings.ScanDistance.Stop.Magnitude.ValueInDefaultUnit));
			}

			FireTaskProgress(-1);
			InitSubModules(settings);
		}

		protected override void CheckInstruments0()
		{
			PositionerDriver = Instruments.GetAntennaPositionerDriver(true);
		}

		public override void Stop()
		{
			IsStopped = true;

			if(PositionerDriver != null)
			{
				PositionerDriver.Stop();
			}

			base.Stop();
		}

		public override void Suspend()
		{
			if(PositionerDriver != null)
			{
				PositionerDriver.Stop();
			}

			base.Suspend();
		}

		/// <summary>
		/// Polls every 50 ms until the module is resumed, then replays the last move. If an
		/// exception occurs, including one from the replay, the suspended flag is cleared and the
		/// exception is swallowed if the module was stopped, or rethrown otherwise.
		/// </summary>
		protected override void BlockTillSuspended()
		{
			if(!IsSuspended)
			{
				return;
			}

			try
			{
				while(IsSuspended)
				{
					Thread.Sleep(50);
				}

				// Restore last movement request
				MoveToDistance(DistanceRequest, WaitforstopRequest);
			}
			catch
			{
				IsSuspended = false;
				if(!IsStopped)
				{
					throw;
				}
			}
		}

		public virtual void MoveToDistance(DistanceMagnitude distance, bool waitforstop, bool closeConnection = false)
		{
			DistanceRequest = distance;
			WaitforstopRequest = waitforstop;

			// While suspended, the request is only recorded and BlockTillSuspended issues it
			// later.
			if(IsSuspended)
			{
				return;
			}

			if(PositionerDriver == null)
			{
				return;
			}

			PositionerDriver.MoveToDistance(distance, waitforstop, closeConnection);
		}
	}
}
