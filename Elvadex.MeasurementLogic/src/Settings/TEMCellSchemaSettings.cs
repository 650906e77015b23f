/*
 * Captures a TEM cell measurement setup, moves it to and from .csf files the user picks, and holds
 * the instrument drivers keyed by device type, six correction-factor bundles and the cell
 * configuration. The constructor fills these from a device combination and the measurement
 * settings. Only members marked DataMember take part in the data-contract round trip. Load and
 * Save each open a Microsoft.Win32 file dialog that starts from the shared Daltalix folder in
 * Globals. They pass the chosen path to ObjectUtils and report any exception through
 * ApplicationMessageHandler without rethrowing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using Elvadex.Common;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Procedures;

using Microsoft.Win32;




namespace Elvadex.MeasurementLogic.Settings
{
    [Serializable]
    [DataContract]
    public class TEMCellSchemaSettings
    {
        #region Public methods

        /// <summary>
        /// Returns null when the dialog is cancelled, when it closes with no file name, or when
        /// loading throws. In the last case the error has already been shown, so callers only need
        /// to test for null.
        /// </summary>
        public static TEMCellSchemaSettings Load()
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Daltalix Setting Files|*.csf";
            openFileDialog.Title = "Open TEM Cell settings file";

            FileOpenPaths fileOpenPaths = Globals.FileOpenPaths;

            if(fileOpenPaths != null && true)
            {
                // The stored folder becomes the start location only if it is non-null and exists
                // on disk. Otherwise the dialog keeps its default folder.
                if(fileOpenPaths.DaltalixFilePath != null && TEMCellSchemaSettings.IsDirectoryExists(fileOpenPaths.DaltalixFilePath))
                {
                    openFileDialog.InitialDirectory = fileOpenPaths.DaltalixFilePath;
                }
            }

            openFileDialog.Multiselect = false;

            // ShowDialog returns a nullable bool, so comparing it with true treats both false and
            // null as a cancel.
            if(openFileDialog.ShowDialog() == true && !string.IsNullOrEmpty(openFileDialog.FileName))
            {
                try
                {
                    return ObjectUtils.LoadDataContract<TEMCellSchemaSettings>(openFileDialog.FileName);
                }
                catch(Exception exception)
                {
                    ApplicationMessageHandler.ShowError(exception);
                }
            }

            return null;
        }

        


        /// <summary>
        /// Returns true only after the write finishes without an exception. A cancelled dialog or a
        /// failed write gives false, and any failure has already been shown to the user.
        /// </summary>
        public static Boolean Save(TEMCellSchemaSettings settings)
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Daltalix Setting Files|*.csf";
            saveFileDialog.Title = "Save TEM Cell settings file";

            FileOpenPaths fileOpenPaths = Globals.FileOpenPaths;
            // Unlike Load, this reads the stored path without a check that the folder exists.
            if(fileOpenPaths != null)
            {
                saveFileDialog.InitialDirectory = fileOpenPaths.DaltalixFilePath;
            }

            if(saveFileDialog.ShowDialog() == true && !string.IsNullOrEmpty(saveFileDialog.FileName))
            {
                try
                {
                    ObjectUtils.SaveDataContract(settings, saveFileDialog.FileName);

                    return true;
                }
                catch(Exception exception)
                {
                    ApplicationMessageHandler.ShowError(exception);
                }
            }
            return false;
        }

        #endregion

        #region Private methods

        private static Boolean IsDirectoryExists(string directory)
        {
            return Directory.Exists(directory);
        }

        #endregion


        /// <summary>
        /// Maps a device type name, such as "Signal Generator", to the driver info chosen for that
        /// role. Only the constructor's filter fills it.
        /// </summary>
        [DataMember]
        public Dictionary<string, DeviceDriverInfo> DeviceInfos
        {
            get;
            set;
        }

        [DataMember]
        public FactorDataBundle SGPowerData
        {
            get;
            set;
        }

        [DataMember]
        public FactorDataBundle AmplifierPowerData
        {
            get;
            set;
        }

        [DataMember]
        public FactorDataBundle AmplifierGainData
        {
            get;
            set;
        }

        [DataMember]
        public FactorDataBundle Loss1FactorData
        {
            get;
            set;
        }

        [DataMember]
        public FactorDataBundle Loss2FactorData
        {
            get;
            set;
        }

        [DataMember]
        public FactorDataBundle Loss3FactorData
        {
            get;
            set;
        }

        [DataMember]
        public TEMCellConfig TemCellConfig
        {
            get;
            set;
        }
                
        public TEMCellSchemaSettings(DevicesCombination instruments, ITEMCellMeasurementSetings measurementSettings)
        {
            DeviceInfos = new Dictionary<string, DeviceDriverInfo>();

            foreach(DeviceDriverInfo deviceInfo in instruments.Devices.DevicesDriverInfo)
            {
                switch(deviceInfo.DeviceTypeName)
                {
                    // "Power Amplifier" falls through into the shared group, so all five names
                    // take the same path. Any other type name reaches default and is skipped.
                    case "Power Amplifier":

                    case "Signal Generator":
                    case "Power Meter":
                    case "Field Probe Readout":
                    case "Antenna Turntable":
                        // Dictionary.Add throws ArgumentException on a repeated key, so the
                        // combination must hold at most one device of each listed type.
                        DeviceInfos.Add(deviceInfo.DeviceTypeName, deviceInfo);
                        break;

                    default:
                        continue;
                }
            }

            // The cell configuration and factor bundles are assigned without checks, so null
            // values in measurementSettings stay null here.
            TemCellConfig = measurementSettings.CellConfig;
            SGPowerData = measurementSettings.SGPowerData;
            AmplifierPowerData = measurementSettings.AmplifierPowerData;
            AmplifierGainData = measurementSettings.AmplifierGainData;
            Loss1FactorData = measurementSettings.Loss1FactorData;
            Loss2FactorData = measurementSettings.Loss2FactorData;
            Loss3FactorData = measurementSettings.Loss3FactorData;
        }
    }
}
