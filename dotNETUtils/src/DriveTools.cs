/*
 * Finds drives through WMI queries and reports each one's drive letter, volume label and two kinds
 * of serial number. GetDisks walks from each physical disk to its partitions, then from each
 * partition to its logical drives, and makes one DiskInfo per drive letter. The DiskInfo
 * constructor calls the static lookups that fill in the serials and the label. GetDisks(bool)
 * keeps that list in a static cache shared by all instances. getSerialNumberFromDriveLetter takes
 * a separate route through partition links and passes its target letter and its result through
 * instance fields.
 */
using System;
using System.IO;
using System.Management;
using System.Collections.Generic;

namespace dotNETUtils
{
    /// <summary>
    /// Holds one drive letter's details, all worked out once in the constructor. With a null drive
    /// object only the letter is kept, and the serials and label stay empty. The serials can be
    /// overwritten later, but the letter and label cannot.
    /// </summary>
    public class DiskInfo
    {
        private ManagementObject drive;
        private readonly string driveLetter = String.Empty;
        private readonly string volumeLabel = String.Empty;
        private string hwSerial = String.Empty;
        private string swSerial = String.Empty;

        public DiskInfo(ManagementObject drive, string driveLetter)
        {
            if (drive != null)
            {
                this.drive = drive;
                hwSerial = DriveTools.GetHWSerialFromDrive(drive);
                swSerial = DriveTools.GetSWSerialFromDrive(drive);
                volumeLabel = DriveTools.GetVolumeLabelFromDriveLetter(driveLetter);
            }
            this.driveLetter = driveLetter;

        }

        public string HWSerial
        {
            get { return hwSerial; }
            set { hwSerial = value; }
        }

        public string SWSerial
        {
            get { return swSerial; }
            set { swSerial = value; }
        }

        public string VolumeLabel
        {
            get { return volumeLabel; }
        }

        public string DriveLetter
        {
            get { return driveLetter; }
        }
    }

    public class DriveTools
    {
        private string _driveLetter;
        private string _serialNumber;

        /// <summary>
        /// Shared by every DriveTools instance. It starts empty, and GetDisks(bool) treats an empty
        /// list as not yet loaded.
        /// </summary>
        static List<DiskInfo> diskInfoCache = new List<DiskInfo>();

        /// <summary>
        /// Maps each drive letter from a fresh GetDisks() call to one serial. Type 1 picks the
        /// serial parsed from the PNP device ID, type 2 the media serial, and any other value
        /// returns an empty map. It covers every disk that has a letter, whatever its bus, and Add
        /// throws if a letter appears twice.
        /// </summary>
        public SortedDictionary<string, string> getAllUSBSerialNumbers(byte type)
        {
            SortedDictionary<string, string> serialNos = new SortedDictionary<string, string>();
            var di = GetDisks();
            foreach (var diskInfo in di)
            {
                switch (type)
                {
                    case 1:
                        serialNos.Add(diskInfo.DriveLetter, diskInfo.SWSerial);
                        break;
                    case 2:
                        serialNos.Add(diskInfo.DriveLetter, diskInfo.HWSerial);
                        break;
                    default:
                        break;
                }
            }
            return serialNos;
        }

        public static string GetSWSerialFromDrive(ManagementObject drive)
        {
            string serial = String.Empty;
            
            if (drive != null)
            {
                // Looks up the Win32_PhysicalMedia instance keyed by the drive's PNP device ID and
                // passes that object's string form to parseSerialFromDeviceID.
                string parentTag = @"Win32_PhysicalMedia.Tag='" + drive["PNPDeviceID"]
                                   + "'";
                var parentItem = new ManagementObject(parentTag);
                serial = parseSerialFromDeviceID(parentItem.ToString());
            }

            return serial;
        }
        
        public static string GetHWSerialFromDrive(ManagementObject drive)
        {
            string serial = String.Empty;
            if (drive != null)
            {
                string parentTag = @"Win32_PhysicalMedia.Tag='" + drive["DeviceID"]
                                   + "'";
                var parentItem = new ManagementObject(parentTag);
                // The property value goes through ToString, so media that reports no serial makes
                // this throw instead of returning empty.
                serial = parentItem["SerialNumber"].ToString();
            }
    
            return serial;
        }

        public static string GetVolumeLabelFromDriveLetter(string driveLetter)
        {
            string volumeLabel = String.Empty;
            
            if (driveLetter != null)
            {
                // Doubles backslashes and escapes single quotes so the letter can sit inside the
                // quoted WQL literal; a value like E: passes through unchanged.
                string escapedDriveLetter = driveLetter.Replace("\\", "\\\\").Replace("'", "\\'");
                ManagementObjectSearcher logDiskListSearch = null;
                logDiskListSearch =
                    new ManagementObjectSearcher("SELECT * From Win32_LogicalDisk where Name='" + escapedDriveLetter +
                                                        "'");
                // If several logical disks match, the last one's label wins; no match leaves the
                // empty string.
                foreach (ManagementObject job in logDiskListSearch.Get())
                {
                    volumeLabel = job["VolumeName"].ToString();
                }
            }

            return volumeLabel;
        }

        /// <summary>
        /// Rebuilds the cache when caching is off, when the cache is empty, or when any cached
        /// letter no longer exists as a directory. Otherwise it returns the same list object as
        /// before, so all callers share it. A machine with no lettered drives is queried again on
        /// every call, because its empty cache counts as unloaded.
        /// </summary>
        public List<DiskInfo> GetDisks(bool useCache)
        {
            if (!useCache || diskInfoCache.Count == 0)
            {
                diskInfoCache = GetDisks();
            }
            else
            {
                // check if all drives are still present
                foreach (DiskInfo diskInfo in diskInfoCache)
                {
                    if (!Directory.Exists(diskInfo.DriveLetter))
                    {
                        diskInfoCache = GetDisks();
                        // One missing drive is enough, since the rebuild already covers every
                        // other drive.
                        break;
                    }
                }
            }

            return diskInfoCache;
        }

        public List<DiskInfo> GetDisks()
        {
            var diskInfoList = new List<DiskInfo>();
            // get the Disk Drive list
            var diskListObjectSearcher = new ManagementObjectSearcher("select * from Win32_DiskDrive");

            // A disk with two lettered partitions yields two entries that share the same disk
            // object and therefore the same serials.
            foreach (ManagementObject diskObject in diskListObjectSearcher.Get())
            {
                // associate logical disk drive with the physical disk drive
                var associatedPartitionObjectSearcher =
                    new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + diskObject["DeviceID"]
                                                 + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition");

                foreach (ManagementObject partitionObject in associatedPartitionObjectSearcher.Get())
                {                    
                    // get the drive letter associated with the physical disk drive
                    var resultantDriveSearcher =
                        new ManagementObjectSearcher("ASSOCIATORS OF " + "{Win32_DiskPartition.DeviceID='" +
                                                     partitionObject["DeviceID"]
                                                     + "'} WHERE AssocClass = Win32_LogicalDiskToPartition");
                    foreach (ManagementObject driveObject in resultantDriveSearcher.Get())
                    {
                        string driveLetter = driveObject["Name"].ToString();
                        // Each DiskInfo constructor runs further WMI lookups for its letter, so
                        // the cost grows with the number of drives.
                        diskInfoList.Add(new DiskInfo(diskObject, driveLetter));
                    }
                }
            }

            return diskInfoList;
        }

        /// <summary>
        /// Keeps the text after the last backslash, cut at the first ampersand: a value ending in
        /// \1234ABCD&amp;0 gives 1234ABCD. A string with neither character comes back whole.
        /// </summary>
        private static string parseSerialFromDeviceID(string deviceId)
        {
            string[] splitDeviceId = deviceId.Split('\\');
            int arrSize = splitDeviceId.Length - 1;
            string[] serialArray = splitDeviceId[arrSize].Split('&');
            return serialArray[0];
        }

        public string getSerialNumberFromDriveLetter(string driveLetter)
        {
            // Normalises the letter so that e becomes E:, the form quoted in the Dependent
            // reference. The result comes back through _serialNumber, which is never reset here. A
            // letter with no USB match therefore returns what an earlier call on this instance
            // found, or null.
            _driveLetter = driveLetter.ToUpper();
            if (!_driveLetter.Contains(":")) // in case someone forgets.
                _driveLetter += ":";

            matchDriveLetterWithSerial();
            return _serialNumber;
        }

        private void matchDriveLetterWithSerial()
        {
            var mgmtObjSearcher =
                new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDiskToPartition");

            string physicalDriveNumber;
            string driveLetter;

            foreach (ManagementObject queryObj in mgmtObjSearcher.Get())
            {
                driveLetter = getValueInQuotes(queryObj["Dependent"].ToString());
                // The Antecedent reference quotes a partition ID such as Disk #1, Partition #0.
                // The part before the comma is Disk #1, and removing its first six characters
                // leaves 1, the physical drive number.
                physicalDriveNumber = getValueInQuotes(queryObj["Antecedent"].ToString()).Split(',')[0].Remove(0, 6).Trim();

                // Only the link for the requested letter goes on to the disk lookup.
                if (driveLetter != _driveLetter) continue;
                
                var mgmtObjSearcher2 =
                    new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                foreach (var mgmtObj in mgmtObjSearcher2.Get())
                {
                    // Needs both the matching physical drive name and a USB interface; the
                    // non-short-circuit & always evaluates both comparisons. A later match would
                    // overwrite an earlier one.
                    if (mgmtObj["Name"].ToString() == @"\\.\PHYSICALDRIVE" + physicalDriveNumber &
                        mgmtObj["InterfaceType"].ToString() == "USB")
                    {
                        _serialNumber = parseSerialFromDeviceID(mgmtObj["PNPDeviceID"].ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text between the first and second double quote, so
        /// Win32_LogicalDisk.DeviceID="E:" gives E:.
        /// </summary>
        private string getValueInQuotes(string inValue)
        {
            int posFirstQuote;
            int posLastQuote;

            posFirstQuote = inValue.IndexOf("\"");
            posLastQuote = inValue.IndexOf("\"", posFirstQuote + 1);

            return inValue.Substring(posFirstQuote + 1, (posLastQuote - posFirstQuote) - 1);
        }
    }
}
