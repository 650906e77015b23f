/*
 * Drives an antenna positioner that has no motor: each move shows a message box asking the
 * operator to set the antenna height by hand. Confirming records the target as the current
 * distance, which distance reads then return.
 */
using System;

using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.AntennaPositioner.Manual
{
	public class ManualAntennaPositioner : AntennaPositionerDriver
	{
		public ManualAntennaPositioner()
		{
			int measuringAntennaMaxHeight = 100;
			manufacturer = "Example Labs GmbH";
			models = new StringParameter(new[] { "Manual Antenna Positioner" });
			version = 1.0f;
			_deviceParameters = new DeviceParameters(typeof(AntennaPositionerDriver));
			// The allowed height range runs from 0 m to measuringAntennaMaxHeight, so 100 m.
			_deviceParameters.Add(new DistanceRange("DistanceRange", null, new DistanceMagnitude(0M, DistanceUnit.m), new DistanceMagnitude(measuringAntennaMaxHeight, DistanceUnit.m)));
			// Starting at 0 m gives distance reads a value before any move.
			_currentDistance = new DistanceMagnitude(0M, DistanceUnit.m);
		}

		bool _isMoving = false;
		bool _stop = false;

		public override void Init()
		{
		}

		protected override void PreInit1()
		{
		}

		protected override void MoveToDistance(DistanceMagnitude target)
		{
			// Cancel aborts the move by throwing, and OK is taken as the operator's confirmation.
			if (ApplicationMessageHandler.ShowMessage("Please set antenna to "+target.ValueAsString, "Antenna Position", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk) == System.Windows.MessageBoxResult.Cancel)
			{
				throw new Exception("Measurement interrupted by user.");
			}
			// The stored distance is the requested value, not a measured one.
			_currentDistance = new DistanceMagnitude(target.ValueAsString);
		}

		protected override void Stop0()
		{
			_stop = true;
		}

		protected override bool IsMoving0()
		{
			return _isMoving;
		}

		DistanceMagnitude _currentDistance;
		protected override DistanceMagnitude ReadDistance0()
		{
			return _currentDistance;
		}

		protected override int GetOrientation0()
		{
			return 0;
		}
	}
}
