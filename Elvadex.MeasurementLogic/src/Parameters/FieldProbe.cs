/*
 * Holds a field probe's manufacturer, readout device model, probe and bus address, all persisted
 * as data members, plus a reference field strength parameter created on first use with a 10 V/m
 * default. CreateDriverInstance asks the shared driver pool for a FieldProbeDriver matching the
 * stored manufacturer and readout model. SetSerialPortAddress replaces the address according to
 * the TEM cell size, but only when an address is already set.
 */
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Settings;

namespace Elvadex.MeasurementLogic.Parameters
{
	[System.Serializable]
	[DataContract]
	public class FieldProbe : DeviceUnderTest
	{
		[DataMember]
		private string _manufacturer;
		[DataMember]
		private string _readoutDeviceModel;
		[DataMember]
		private string _probe;
		[DataMember]
		private string _address;

		/// <summary>
		/// Takes manufacturer and bus address from the driver info, if one is given.
		/// </summary>
		public FieldProbe(DeviceDriverInfo deviceDriverInfo)
		{
			if (deviceDriverInfo != null)
			{
				_manufacturer = deviceDriverInfo.Manufacturer;
				_address = deviceDriverInfo.Address?.ValueAsString;
			}
		}

		public string Manufacturer
		{
			get { return _manufacturer; }
			set { _manufacturer = value; }
		}

		public string ReadoutDeviceModel
		{
			get { return _readoutDeviceModel; }
			set { _readoutDeviceModel = value; }
		}

		public string Probe
		{
			get { return _probe; }
			set { _probe = value; }
		}

		public string Address
		{
			get { return _address; }
			set { _address = value; }
		}

		public FieldProbeDriver CreateDriverInstance()
		{
			// Only the manufacturer and readout model select the driver; the probe name and
			// address are not passed here.
			return (FieldProbeDriver)DeviceDriverPool.Instance.CreateDriverInstance(typeof(FieldProbeDriver), _manufacturer, _readoutDeviceModel, null, DeviceDriver.DALTALIX_VERSION.C11);
		}

		private void CreateParameters()
		{
			_parameters = new IDeviceParameter[]
			{
				new FieldStrengthParameter(REFERENCE_FIELDSTRENGTH_KEY, "10 V/m") { CantBeLocked = true },
			};
		}

		public FieldStrengthParameter ReferenceFieldStrength
		{
			get
			{
				// Null before first use or after construction without parameters; index 0 is then
				// the 10 V/m reference field strength.
				if (_parameters == null)
				{
					CreateParameters();
				}
				return (FieldStrengthParameter)_parameters[0];
			}
		}

		public void SetSerialPortAddress(string temCellName)
		{
			// A null address stays null whatever the cell name.
			if (_address == null)
			{
				return;
			}
			// Compares against the enum member names, so the cell name must match exactly; for
			// example "Middle" gives address "7", and an unmatched name leaves the address
			// unchanged.
			if (TEMCellConfig.TEMCellType.Small.ToString() == temCellName)
			{
				_address = "5";
			}
			else if (TEMCellConfig.TEMCellType.Middle.ToString() == temCellName)
			{
				_address = "7";
			}
			else if (TEMCellConfig.TEMCellType.Large.ToString() == temCellName)
			{
				_address = "8";
			}
		}
	}
}
