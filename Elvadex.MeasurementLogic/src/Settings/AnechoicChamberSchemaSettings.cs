/*
 * Holds a saved measurement setup of selected instrument driver infos and seven factor data
 * bundles, and moves it to and from disk through file dialogs. Either constructor builds the
 * object from a set of instruments plus one of two measurement settings types. Load and Save are
 * static: each asks the user for a path, uses the shared stored folder as the starting directory
 * when one is known, and reads or writes the object as a data contract. Errors from either are
 * shown to the user, not thrown.
 */
using Elvadex.Common;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Windows;


namespace Elvadex.MeasurementLogic.Settings {
	[Serializable]
	[DataContract]
	public class AnechoicChamberSchemaSettings {

		#region * Properties

		/// <summary>
		/// Keyed by device type name, so it holds at most one driver info per type, and only for
		/// the five types accepted by the constructors.
		/// </summary>
		[DataMember]
		public Dictionary<string, DeviceDriverInfo> DeviceInfos { get; set; }

		/// <summary>
		/// The seven bundles below are taken unchanged from the measurement settings passed to a
		/// constructor.
		/// </summary>
		[DataMember]
		public FactorDataBundle SGPowerData { get; set; }

		[DataMember]
		public FactorDataBundle AmplifierPowerData { get; set; }

		[DataMember]
		public FactorDataBundle AmplifierGainData { get; set; }

		[DataMember]
		public FactorDataBundle Loss1FactorData { get; set; }

		[DataMember]
		public FactorDataBundle Loss2FactorData { get; set; }

		[DataMember]
		public FactorDataBundle Loss3FactorData { get; set; }

		[DataMember]
		public FactorDataBundle Loss4FactorData { get; set; }

		#endregion

		/// <summary>
		/// Returns null when the dialog is cancelled, no file name is given, or reading fails; a
		/// failure is shown to the user first.
		/// </summary>
		public static AnechoicChamberSchemaSettings Load() {
			var dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.Filter = "Daltalix Setting Files|*.csf";
			dlg.Title = "Open GTEM Cell settings file";
			dlg.Multiselect = false;
			FileOpenPaths fileOpenPaths = Globals.FileOpenPaths;
			// The stored folder is used only if it still exists.
			if (fileOpenPaths != null && Directory.Exists(fileOpenPaths.DaltalixFilePath)) {
				dlg.InitialDirectory = fileOpenPaths.DaltalixFilePath;
			}
			// ShowDialog returns a nullable bool, so the comparison with true treats both false
			// and null as a cancel.
			if ((dlg.ShowDialog() == true) && !string.IsNullOrEmpty(dlg.FileName)) {
				try {
					// Deserialises the chosen file as this type through the data contract members
					// marked above.
					return ObjectUtils.LoadDataContract<AnechoicChamberSchemaSettings>(dlg.FileName);
				} catch (Exception ex) {
					ApplicationMessageHandler.ShowError(ex);
				}
			}
			return null;
		}

		/// <summary>
		/// Returns true only after the file has been written; a cancel, an empty name or a failed
		/// write returns false.
		/// </summary>
		public static bool Save(AnechoicChamberSchemaSettings settings) {
			var dlg = new Microsoft.Win32.SaveFileDialog();
			dlg.Filter = "Daltalix Setting Files|*.csf";
			dlg.Title = "Save GTEM Cell settings file";
			FileOpenPaths fileOpenPaths = Globals.FileOpenPaths;
			// Unlike Load, this sets the stored folder without a check that it exists.
			if (fileOpenPaths != null) {
				dlg.InitialDirectory = fileOpenPaths.DaltalixFilePath;
			}
			if ((dlg.ShowDialog() != true) || string.IsNullOrEmpty(dlg.FileName)) {
				return false;
			}

			try {
				// Writes the given object as a data contract to the chosen path.
				ObjectUtils.SaveDataContract(settings, dlg.FileName);
				return true;
			} catch (Exception ex) {
				ApplicationMessageHandler.ShowError(ex);
				return false;
			}
		}

		/// <summary>
		/// Copies the seven factor bundles and keeps only the instruments whose type name is one of
		/// five listed names. Because Dictionary.Add throws ArgumentException on a repeated key,
		/// two devices with the same type name make this constructor throw. For example, two "Power
		/// Meter" entries fail on the second.
		/// </summary>
		public AnechoicChamberSchemaSettings(DevicesCombination instruments, IAnechoicChamberTransferStdMeasurementSettings measurementSettings) {
			SGPowerData = measurementSettings.SGPowerData;
			AmplifierPowerData = measurementSettings.AmplifierPowerData;
			AmplifierGainData = measurementSettings.AmplifierGainData;
			Loss1FactorData = measurementSettings.Loss1FactorData;
			Loss2FactorData = measurementSettings.Loss2FactorData;
			Loss3FactorData = measurementSettings.Loss3FactorData;
			Loss4FactorData = measurementSettings.Loss4FactorData;
			DeviceDriverInfo[] devicesDriverInfo = instruments.Devices.DevicesDriverInfo;
			DeviceInfos = new Dictionary<string, DeviceDriverInfo>();
			for (int i = 0; i < devicesDriverInfo.Length; i++) {
				DeviceDriverInfo deviceDriverInfo = devicesDriverInfo[i];
				// The names must match exactly, since string == compares case-sensitively. Devices
				// of any other type are skipped.
				if (deviceDriverInfo.DeviceTypeName == "Field Probe Readout"
					|| deviceDriverInfo.DeviceTypeName == "Power Amplifier"
					|| deviceDriverInfo.DeviceTypeName == "Power Meter"
					|| deviceDriverInfo.DeviceTypeName == "Signal Generator"
					|| deviceDriverInfo.DeviceTypeName == "Antenna Turntable")
					DeviceInfos.Add(deviceDriverInfo.DeviceTypeName, deviceDriverInfo);
			}
		}

		/// <summary>
		/// Does the same as the other constructor but reads the bundles from the other measurement
		/// settings type.
		/// </summary>
		public AnechoicChamberSchemaSettings(DevicesCombination instruments, IAnechoicChamberStdAntennaMeasurementSettings measurementSettings) {
			SGPowerData = measurementSettings.SGPowerData;
			AmplifierPowerData = measurementSettings.AmplifierPowerData;
			AmplifierGainData = measurementSettings.AmplifierGainData;
			Loss1FactorData = measurementSettings.Loss1FactorData;
			Loss2FactorData = measurementSettings.Loss2FactorData;
			Loss3FactorData = measurementSettings.Loss3FactorData;
			Loss4FactorData = measurementSettings.Loss4FactorData;
			DeviceDriverInfo[] devicesDriverInfo = instruments.Devices.DevicesDriverInfo;
			DeviceInfos = new Dictionary<string, DeviceDriverInfo>();
			for (int i = 0; i < devicesDriverInfo.Length; i++) {
				DeviceDriverInfo deviceDriverInfo = devicesDriverInfo[i];
				if (deviceDriverInfo.DeviceTypeName == "Field Probe Readout"
					|| deviceDriverInfo.DeviceTypeName == "Power Amplifier"
					|| deviceDriverInfo.DeviceTypeName == "Power Meter"
					|| deviceDriverInfo.DeviceTypeName == "Signal Generator"
					|| deviceDriverInfo.DeviceTypeName == "Antenna Turntable")
					DeviceInfos.Add(deviceDriverInfo.DeviceTypeName, deviceDriverInfo);
			}
		}
	}
}
