/*
 * Drives an antenna mast through text commands sent over a device connection. The constructor
 * fills in the model list, address choices, speed steps and default height ranges. PreInit1 picks
 * the length unit from the model, and Init switches the controller to mast operation, calibrating
 * it if needed. ReadDeviceParameters then replaces the default ranges with the device limits.
 * Moves and polarization changes block by polling the device, and every height written or parsed
 * uses the shared distanceUnit field.
 */
using System;
using System.Threading;

using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;

using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Visa;

namespace Elvadex.Hardware.Drivers.AntennaMast.Frankonia
{
    [DeviceDriver]
    public class Frankonia : AntennaMastDriver
    {
        private bool debug = false;
		/// <summary>
		/// Metres unless PreInit1 sees an FC06 model, which switches it to millimetres; a FC06
		/// reply of "4000" is then read as 4000 mm.
		/// </summary>
		private DistanceUnit distanceUnit = DistanceUnit.m;

		public Frankonia()
			: base()
		{
			// The defaults are given in centimetres, so the ranges below run from 100 cm to 400
			// cm, that is 1 m to 4 m.
			int defaultMinHeight = 1 * 100;
			int defaultMaxHeight = 4 * 100;

			this.manufacturer = "Frankonia";
			this.models = new StringParameter(new String[] { "FC06", "FC04", "FC02" });
			this._interface = CreateInterfaceParameter(false, false, false);
			this._address = new StringParameter("1", new String[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
			this.version = 1.1f;
			_deviceParameters = new DeviceParameters(typeof(AntennaMastDriver));
			_deviceParameters.Add(new DistanceRange("DistanceRange", null, new DistanceMagnitude(defaultMinHeight, DistanceUnit.cm), new DistanceMagnitude(defaultMaxHeight, DistanceUnit.cm)));
			_horizontalRange = new DistanceRange(HORIZONTAL_RANGE, null, new DistanceMagnitude(defaultMinHeight, DistanceUnit.cm), new DistanceMagnitude(defaultMaxHeight, DistanceUnit.cm));
			_verticalRange = new DistanceRange(VERTICAL_RANGE, null, new DistanceMagnitude(defaultMinHeight, DistanceUnit.cm), new DistanceMagnitude(defaultMaxHeight, DistanceUnit.cm));
			_deviceParameters.Add(new IntegerParameter("Speed", 10, new int[] { 1, 5, 10, 15, 20, 25, 30 }));

			IsPolarizationSupported = true;
		}

		protected override void ConfigureConnection(DeviceConnection conn)
		{
			base.ConfigureConnection(conn);

			// Only serial links get 9600 baud, 8 data bits, no parity and one stop bit; other
			// interfaces keep the base settings.
			if (Interface.Magnitude.Value == Interfaces.ASRL)
			{
				conn.SetComPortBaudrate(9600);
				conn.SetComPortDataBits(8);
				conn.SetComPortParity(Visa32.VI_ASRL_PAR_NONE);
				conn.SetComPortStopBits(Visa32.VI_ASRL_STOP_ONE);
			}
		}

		protected override void PreInit1()
		{
			if (models.ValueAsString.StartsWith("FC06"))
			{
				distanceUnit = DistanceUnit.mm;

				if (debug)
					Log.Info("Distance unit: " + distanceUnit);
			}
		}

		public override void Init()
		{
			string remoteMode;

			remoteMode = QueryCommand("INST:SEL?");

			// If the controller already reports mast mode, the method returns here and skips the
			// calibration check entirely.
			if ("ANT".Equals(remoteMode))
				return;

			if (debug)
				Log.Info("Switching to mast operation");
			
			this.WriteSafe("INST:SEL ANT");

			string result = QueryCommand("*CAL?");
			result = result.Trim();

			// A positive *CAL? reply triggers *CAL and a second query; if that reply is still
			// positive, the check below throws. A first reply of zero or less skips calibration
			// and does not throw.
			if (DeviceDriver.StringToDouble(result) > 0)
			{
				if (debug)
					Log.Info("Initializing");
				
				this.WriteSafe("*CAL");

				result = QueryCommand("*CAL?");

				if (debug)
					Log.Info("Initialized = " + result);
			}

			if (DeviceDriver.StringToDouble(result) > 0)
				throw new Exception("Initialization failed");
		}

		public override void ReadDeviceParameters()
		{
			string heightLow = QueryCommand("POS:LIM1:LOW?");
			string heightHigh = QueryCommand("POS:LIM1:HIGH?");
			string verticalLow = QueryCommand("POS:LIM2:LOW?");
			string verticalHigh = QueryCommand("POS:LIM2:HIGH?");

			// Limit set 1 feeds the horizontal range and limit set 2 the vertical range, each
			// parsed in distanceUnit.
			HorizontalRange.Min = new DistanceMagnitude(DeviceDriver.StringToDecimal(heightLow.Trim()), this.distanceUnit);
			HorizontalRange.Max = new DistanceMagnitude(DeviceDriver.StringToDecimal(heightHigh.Trim()), this.distanceUnit);
			VerticalRange.Min = new DistanceMagnitude(DeviceDriver.StringToDecimal(verticalLow.Trim()), this.distanceUnit);
			VerticalRange.Max = new DistanceMagnitude(DeviceDriver.StringToDecimal(verticalHigh.Trim()), this.distanceUnit);
		}

		public override void SetSpeed(IDeviceParameter parameter)
		{
			this.WriteSafe("INST ANT;POS:VEL " + parameter.ValueAsString);
		}

		public override void SetPolarization(Polarization parameter)
		{
			if (parameter == Polarization.Horizontal)
				this.WriteSafe("INST ANT;POL HOR");
			else if (parameter == Polarization.Vertical)
				this.WriteSafe("INST ANT;POL VERT");

			// The loop sleeps one second after each BUSY? query and runs while the reply equals
			// "1", so it waits at least one second even when the mast is idle. It also polls for
			// NA, which sends no command.
			string moving = "1";

			do
			{
				moving = this.QueryCommand("BUSY?");
				Thread.Sleep(1000);
			}
			while (moving == "1");
		}

		public override Polarization GetPolarization()
		{
			string temp = this.QueryCommand("INST ANT;POL?").Trim();

			// The device reports the angle in degrees: 0 means horizontal, 90 vertical, and any
			// other reply gives NA.
			if (temp == "0")
				return Polarization.Horizontal;
			else if (temp == "90")
				return Polarization.Vertical;

			return Polarization.NA;
		}

		protected override void MoveToHeight0(DistanceMagnitude targetHeight)
		{
			const int undef = int.MinValue;
			decimal? target = targetHeight.GetValue(distanceUnit);
			
			if (debug)
				Log.Info("Moving to height: " + targetHeight.ValueAsString);
			
			this.WriteSafe("INST ANT;POS " + target.ToDotValueString());
			
			// int.MinValue marks the first two samples as unset so they cannot match a real
			// height. If the readings go 120, 150, 150, 150, the fourth sample finds three equal
			// heights. The command is then sent once more, and the method returns after 1.5 s
			// without checking again.
			decimal? oldOldHeight = undef;
			decimal? oldHeight = undef;
			decimal? currentHeight;
			DistanceMagnitude mag;

			do
			{
				Thread.Sleep(800);
				mag = ReadMastHeight0();
				// Each sample is reported to listeners before the stall check.
				FireHeightChanged(mag);
				currentHeight = mag.GetValue(distanceUnit);

				if ((oldOldHeight == oldHeight) && (oldHeight == currentHeight))
				{
					this.WriteSafe("INST ANT;POS " + target.ToDotValueString());
					Thread.Sleep(1500); // wait some more time with our second attempt
					return;
				}

				oldOldHeight = oldHeight;
				oldHeight = currentHeight;
			}
			while (currentHeight != target);
		}

		protected override void Stop0()
		{
			this.WriteSafe("ABOR");
		}

		protected override bool IsMastMoving0()
		{
			string moving = this.QueryCommand("*BUSY?");

			// Any reply other than "0", including an unexpected one, counts as moving.
			return (moving != "0");
		}

		protected override DistanceMagnitude ReadMastHeight0()
		{
			if (debug)
				Log.Info("Reading height" );

			string temp = this.QueryCommand("INST ANT;POS?");
			// The reply is trimmed before parsing, and the number is taken in the model's unit.
			DistanceMagnitude mag = new DistanceMagnitude(DeviceDriver.StringToDecimal(temp.Trim()), this.distanceUnit);

			if(debug)
			  Log.Info("Height = " + mag.ValueAsString );
						
			return mag;
		}
	}
}
