namespace Elvadex.Hardware.Drivers.AntennaMast.Innco3000
{
	using System.Collections.Generic;
	using Elvadex.Common.Data;
	using Elvadex.Common;
	using Elvadex.Hardware.Drivers.Parameter;
	using Elvadex.Hardware.Drivers.Parameter.Base;
	using System.Threading;

	/// <summary>
	/// The driver implementation for the Innco CO 3000.
	/// </summary>
	[DeviceDriver]
	public class Innco : AntennaMastDriver
	{
		#region Fields

		bool _isMoving;

		/// <summary>
		/// Dictionary with error codes.
		/// </summary>
		private readonly Dictionary<string, string> ERROR_CODES = new Dictionary<string, string>();

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Innco"/> class.
		/// </summary>
		public Innco()
		{
			var minValue = 100;
			var maxValue = 400;

			this.manufacturer = "Innco GmbH";
			this.models = new StringParameter(new[] { "CO3000" });

			this._interface = CreateInterfaceParameter(true, false, false);
			this._address = new StringParameter("7", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "192.168.0.100:5025", });

			this.version = 1.0F;

			this._deviceParameters = new DeviceParameters(typeof(AntennaMastDriver));
			this._deviceParameters.Add(new DistanceRange("DistanceRange", null, new DistanceMagnitude(minValue, DistanceUnit.cm), new DistanceMagnitude(maxValue, DistanceUnit.cm)));
			this._horizontalRange = new DistanceRange(HORIZONTAL_RANGE, null, new DistanceMagnitude(minValue, DistanceUnit.cm), new DistanceMagnitude(maxValue, DistanceUnit.cm));
			this._verticalRange = new DistanceRange(VERTICAL_RANGE, null, new DistanceMagnitude(minValue, DistanceUnit.cm), new DistanceMagnitude(maxValue, DistanceUnit.cm));
			this._deviceParameters.Add(new IntegerParameter("Speed", 1, new[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
			this._deviceParameters.Add(new StringParameter("Deviceaddress", "TMPM1", new[] { "TMPM1", "TMPE1" }));

			this.IsPolarizationSupported = true;

			this.ERROR_CODES.Add("E - P\n", "Power Supply was lost");
			this.ERROR_CODES.Add("E - S\n", "Syntax Error in Command");
			this.ERROR_CODES.Add("E - V\n", "Value out of Limits");
			this.ERROR_CODES.Add("E - D\n", "Device not responding or present");
		}

		#endregion

		#region Driver

		protected override string QueryCommand(string cmd)
		{
			var response = base.QueryCommand(cmd);

			// Device errors come back as normal replies, so the whole reply, including its
			// trailing newline, is looked up. A trimmed or differently spaced reply will not
			// match.
			if (this.ERROR_CODES.ContainsKey(response))
			{
				throw new DeviceErrorException(this.ERROR_CODES[response]);
			}

			return response;
		}

		protected override void PreInit1()
		{
			var response = this.QueryCommand("*OPT?");
			var installedPeripherals = new List<string>();
			foreach (var peripheral in response.Split(','))
			{
				// Entries of "0" and blank entries are dropped, and the kept names are
				// trimmed. The list replaces the Deviceaddress choices before Init reads the
				// chosen value.
				if (peripheral.Trim() != "0" && peripheral.Trim() != "")
					installedPeripherals.Add(peripheral.Trim());
			}

			((StringParameter)this._deviceParameters.Get("Deviceaddress")).PredefinedValues = installedPeripherals.ToArray();
		}

		public override void Init()
		{
			var deviceAddress = ((StringParameter)this._deviceParameters.Get("Deviceaddress")).ValueAsString;

			var response = this.QueryCommand("LD " + deviceAddress + " DV");
			// QueryCommand has already thrown for any known error reply, so this branch only
			// repeats that check.
			if (this.ERROR_CODES.ContainsKey(response))
			{
				throw new DeviceErrorException("Command LD " + deviceAddress + " DV\n" + this.ERROR_CODES[response]);
			}
		}
		#endregion

		#region IAntennaMast

		public override void ReadDeviceParameters()
		{
			// Any failure here, such as a reply that cannot be parsed, is logged and swallowed, so
			// the ranges may be left unchanged or partly set.
			try
			{
				var upperlimit = this.QueryCommand("UL");
				var lowerlimit = this.QueryCommand("LL");

				this.HorizontalRange.Min.Value = StringToDecimal(lowerlimit);
				this.HorizontalRange.Min.Unit = DistanceUnit.cm;
				this.HorizontalRange.Max.Value = StringToDecimal(upperlimit);
				this.HorizontalRange.Max.Unit = DistanceUnit.cm;

				// Both polarisations get the same limits.
				this.VerticalRange.Min.Value = StringToDecimal(lowerlimit);
				this.VerticalRange.Min.Unit = DistanceUnit.cm;
				this.VerticalRange.Max.Value = StringToDecimal(upperlimit);
				this.VerticalRange.Max.Unit = DistanceUnit.cm;
			}
			catch
			{
				System.Console.Error.WriteLine("Unable to read mast parameters.");
			}
		}

		public override void SetSpeed(IDeviceParameter parameter)
		{
			// The speed value is sent untranslated. The constructor allows 1 to 8.
			this.QueryCommand("LD " + parameter.ValueAsString + " SP");
		}

		public override void SetPolarization(Polarization parameter)
		{
			if (parameter == Polarization.Horizontal)
				this.QueryCommand("PH");
			else if (parameter == Polarization.Vertical)
				this.QueryCommand("PV");

			// Sleeps at least one second, then polls until the device reports the requested
			// polarisation. A request for NA sends nothing and waits until the reply is
			// neither "0" nor "1".
			do
				Thread.Sleep(1000);
			while (this.GetPolarization() != parameter);
		}
		public override Polarization GetPolarization()
		{
			var response = this.QueryCommand("P?").Trim();

			if (response == "0")
				return Polarization.Horizontal;
			else if (response == "1")
				return Polarization.Vertical;
			else
				return Polarization.NA;
		}
		#endregion
		#region AntennaMast

		protected override void MoveToHeight0(DistanceMagnitude targetHeight)
		{
			int unsetValue = int.MinValue;
			var desiredCm = targetHeight.GetValue(DistanceUnit.cm);

			this.QueryCommand("LD " + desiredCm.ToDotValueString() + " CM NP GO");
			// The flag is only cleared when the loop ends or Stop0 runs. If a read throws inside
			// the loop, it stays set.
			this._isMoving = true;

			// Both history values start at int.MinValue, so the stall check cannot fire until
			// three real readings exist.
			decimal? oldVal = unsetValue;
			decimal? veryOldVal = unsetValue;
			bool resent = false;
			decimal? newVal;
			DistanceMagnitude curHeight;
		
			while (true)
			{
				Thread.Sleep(300);   // wait 300ms before next query.
				curHeight = this.ReadMastHeight0();
				this.FireHeightChanged(curHeight);

				newVal = curHeight.GetValue(DistanceUnit.cm);

				// Three equal readings 300 ms apart mean the mast has stopped short of the target.
				// The target is sent once more and polling goes on; a second stall ends the loop.
				if (veryOldVal == oldVal && oldVal == newVal)			// value did not change over 600ms, so the device reached a position that is not the target position. (Pre- or reference position to defeat gear clearance).
				{
					if (resent)
						break;																// stopped again after the resend: stop waiting.
					this.QueryCommand("LD " + desiredCm.ToDotValueString() + " CM NP GO");		// tell the device again to move to the target position.
					Thread.Sleep(300);														// sleep 300ms to give it a chance to move.
					resent = true;
					veryOldVal = unsetValue;												// the next stall needs two more readings.
				}
				else
				{
					veryOldVal = oldVal;
					oldVal = newVal;
				}

				// This is an exact decimal comparison, so a reading that settles just off the
				// target only ends the loop through the stall check.
				if (newVal == desiredCm)	// target position reached
				{
					break;
				}
			}

			this._isMoving = false;
		}

		/// <summary>
		/// Stops the mast.
		/// </summary>
		protected override void Stop0()
		{
			this.QueryCommand("ST");
			this._isMoving = false;
		}

		protected override bool IsMastMoving0()
		{
			return this._isMoving;
		}

		/// <summary>
		/// Read the current height of the mast.
		/// </summary>
		/// <returns>
		/// Returns the mast height as a distance.
		/// </returns>
		protected override DistanceMagnitude ReadMastHeight0()
		{
			// The device reply is taken to be a bare number. The unit is added so it parses as
			// centimetres.
			var response = this.QueryCommand("CP").Trim() + "cm";
			return new DistanceMagnitude(response);
		}

		#endregion
	}
}
