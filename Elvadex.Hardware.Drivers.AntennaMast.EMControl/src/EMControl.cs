/*
 * Drives an antenna mast over a VISA connection, addressing one controller slot and one device
 * letter chosen through special parameters. All commands and queries go through WriteSafe and
 * QueryCommand, which add the slot and device prefix and a newline terminator. Height moves and
 * polarization changes block, polling the device until it reports the move has finished. Mast
 * limits start as fixed 100–400 cm values and are replaced by the device's own limits when
 * ReadDeviceParameters succeeds.
 */
using System;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common;
using Elvadex.Hardware;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Common.Data;
using Elvadex.Hardware.Visa;
using Parameter = Elvadex.Hardware.Drivers.Parameter;
using System.Threading;

namespace Elvadex.Hardware.Drivers.AntennaMast.EMControl
{
	[DeviceDriverAttribute]
	public class EMControl : AntennaMastDriver
	{
		readonly StringParameter device;


		public EMControl()
		{
			// my own values!
			const int minHeight = 100;
			const int maxHeight = 400;

			//
			// General
			//
			manufacturer = "ETS-Lindgren";
			models = new StringParameter(new[] { "EMCONTROL 7006-001" });
			_interface = CreateInterfaceParameter(true, false, false);
			_address = new StringParameter("7", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "192.168.0.1" });
			version = NOT_TESTED_VERSION1;
			//
			// Device-Parameter
			//
			_deviceParameters = new DeviceParameters(typeof(AntennaMastDriver));
			// The defaults hold until ReadDeviceParameters overwrites them with the limits the
			// device reports.
			_deviceParameters.Add(new DistanceRange("DistanceRange", null, new DistanceMagnitude(minHeight, DistanceUnit.cm), new DistanceMagnitude(maxHeight, DistanceUnit.cm)));
			_horizontalRange = new DistanceRange(HORIZONTAL_RANGE, null, new DistanceMagnitude(minHeight, DistanceUnit.cm), new DistanceMagnitude(maxHeight, DistanceUnit.cm));
			_verticalRange = new DistanceRange(VERTICAL_RANGE, null, new DistanceMagnitude(minHeight, DistanceUnit.cm), new DistanceMagnitude(maxHeight, DistanceUnit.cm));
			_deviceParameters.Add(new IntegerParameter("Speed", 1, 1, 2, 3, 4, 5, 6, 7, 8));
			//
			// Special parameters
			//
			slot = new StringParameter("Slot", "3", new[] { "1", "2", "3", "4", "5", "6", "7" });
			_specialParameters.Add(slot);
			// Selects which device behind the slot receives commands; its value is placed between
			// the slot and the command text.
			device = new StringParameter("Deviceaddress", "A", new[] { "A","B" });
			_specialParameters.Add(device);

			//
			// Other
			//
			IsPolarizationSupported = true;
		}

		
		protected override DeviceInfo QueryIDN()
		{
			// The identity query carries only the slot prefix, without the device letter.
			_connection.Write(slot.ValueAsString + ":*IDN?\n", true);
			String s = _connection.ReadString(true);
            if (DeviceDetector.ParseIDNString(s) == null)
            {
				// try again as workaround for a bug in firmware
				_connection.Write(slot.ValueAsString + ":*IDN?\n", true);
				s = _connection.ReadString(true);
			}
			// After the single retry, a reply that still fails to parse returns null.
			return DeviceDetector.ParseIDNString(s);
		}



		protected override void WriteSafe(string command)
		{			
			// Example: slot "3", device "A" and command "SK 250" send "3ASK 250\n".
			base.WriteSafe(slot.ValueAsString + device.ValueAsString + command + "\n");			
		}

		protected string QueryCommand(String query)
		{
			return base.QueryCommand(slot.ValueAsString + device.ValueAsString + query + "\n");
		}


		



		#region implemented abstract members of DeviceDriver



		public override void Init()
		{
			WriteSafe("TWR NRM");
		}
		#endregion



		public override void ReadDeviceParameters()
		{
			try
			{
				// All four queries run before any range is touched, so a failed query leaves the
				// ranges as they were.
				String maxH = QueryCommand("UH?");
				String minH = QueryCommand("LH?");
				String maxV = QueryCommand("UV?");
				String minV = QueryCommand("LV?");				
				HorizontalRange.Min.Value = DeviceDriver.StringToDecimal(minH); // these values are in cm -> see spec
				HorizontalRange.Min.Unit = DistanceUnit.cm; 
				HorizontalRange.Max.Value = DeviceDriver.StringToDecimal(maxH);
				HorizontalRange.Max.Unit = DistanceUnit.cm; 
				VerticalRange.Min.Value = DeviceDriver.StringToDecimal(minV);
				VerticalRange.Min.Unit = DistanceUnit.cm;
				VerticalRange.Max.Value = DeviceDriver.StringToDecimal(maxV);   
				VerticalRange.Max.Unit = DistanceUnit.cm;			
			}
			catch
			{
				// Any failure is only logged, and the ranges keep their previous values.
				Console.Error.WriteLine("Unable to read mast parameters.");
			}			
		}

		public override void SetSpeed(IDeviceParameter parameter)
		{
			// Example: speed 3 sends "S3" before the prefix is added.
			WriteSafe("S"+parameter.ValueAsString);			
		}		

		public override void SetPolarization(Parameter.Polarization parameter)
		{
			if (parameter == Parameter.Polarization.Horizontal)
			{
				WriteSafe("PH");
			}
			else if (parameter == Parameter.Polarization.Vertical)
			{
				WriteSafe("PV");
			}
			// Returns only once the device reports the requested polarization, polling once per
			// second. A value the device never reports, such as NA, keeps this loop
			// running.
			do
			{
				System.Threading.Thread.Sleep(1000);
			} while (GetPolarization() != parameter);
			
		}
	
		public override Parameter.Polarization GetPolarization()
		{
			String pol = QueryCommand("P?").Trim();
			// "1" means horizontal and "0" means vertical; any other reply maps to NA.
			if (pol == "1")
			{
				return Parameter.Polarization.Horizontal;
			}
			else if (pol == "0")
			{
				return Parameter.Polarization.Vertical;
			}
			else
			{
				return Parameter.Polarization.NA;
			}			
		}

		protected override void MoveToHeight0(DistanceMagnitude targetHeight)
		{   
			// Converts to cm before sending, so a target of 2.5 m is sent as "SK 250".
			decimal? height = targetHeight.GetValue(DistanceUnit.cm);
			WriteSafe("SK " + height.ToDotValueString());

			//Waiting until mast moving			
			do
			{
				Thread.Sleep(200);
				// Runs at least once, so one height event fires even if the mast is already at the
				// target.
				FireHeightChanged(ReadMastHeight0());
			} while (IsMastMoving0());
		}

		protected override void Stop0()
		{
			WriteSafe("ST");
		}

		protected override bool IsMastMoving0()
		{			
			// Any reply other than "0", including an empty one, counts as moving and keeps
			// MoveToHeight0 polling.
			return QueryCommand("DIR?").Trim() != "0";
		}

		protected override DistanceMagnitude ReadMastHeight0()
		{					
			// The trimmed reply is handed straight to the DistanceMagnitude string constructor,
			// which parses it.
			return new DistanceMagnitude(QueryCommand("CP?").Trim());
		}
	}

}
