using System.Collections.Generic;
using System.Management;
using System.IO;

namespace CopyProtectorLib
{
    public class DiskInfo
    {
        private readonly string driveLetter;
        private readonly string volumeLabel;
        private ManagementObject drive;
        private string hwSerial;
        private string swSerial;

        /// <summary>
        /// The volume label is looked up only when a drive object is given. Both serials stay empty
        /// when it is null.
        /// </summary>
        public DiskInfo(ManagementObject drive, string driveLetter)
        {
            hwSerial = string.Empty;
            volumeLabel = string.Empty;
            swSerial = string.Empty;

            if (drive != null)
            {
                this.drive = drive;

                volumeLabel = USBSerialNumber.GetVolumeLabelFromDriveLetter(driveLetter);
            }
            this.driveLetter = driveLetter;
            hwSerial = USBSerialNumber.GetHWSerialFromDrive(drive);
            swSerial = USBSerialNumber.GetSWSerialFromDrive(drive);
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

    public class USBSerialNumber
    {
        #region GetAllSerialNumbers

        /// <summary>
        /// Static, so the cache is shared by every USBSerialNumber instance.
        /// </summary>
        private static List<DiskInfo> drivesCache = new List<DiskInfo>();

        /// <summary>
        /// Get the serial numbers of the drives attached to the computer
        /// </summary>
        /// <returns>Dictionary containing drive letters and serial numbers</returns>
        public SortedDictionary<string, string> getAllUSBSerialNumbers(byte type)
        {
            SortedDictionary<string, string> usbSerialNumbers = new SortedDictionary<string, string>();
            foreach (DiskInfo diskInfo in GetDisks())
            {
                switch (type)
                {
                    case 1:
                        usbSerialNumbers.Add(diskInfo.DriveLetter, diskInfo.SWSerial);
                        break;
                    case 2:
                        usbSerialNumbers.Add(diskInfo.DriveLetter, diskInfo.HWSerial);
                        break;
                }
            }
            return usbSerialNumbers;
        }

        #endregion

        #region GetVolumeLabelFromVolumeDriveLetter

        /// <summary>
        /// Returns an empty string when no drive is given, as the other serial lookups do.
        /// </summary>
        public static string GetSWSerialFromDrive(ManagementObject drive)
        {
            if (drive != null)
            {
                return getSerial(new ManagementObject("Win32_PhysicalMedia.Tag='" + drive["PNPDeviceID"] + "'").ToString());
            }

            return string.Empty;
        }

        /// <summary>
        /// Keeps the text after the last backslash, cut at the first '&amp;'. For example
        /// "A\B\C&amp;D" gives "C".
        /// </summary>
        private static string getSerial(object ob)
        {
            string[] sa1 = ob.ToString().Split('\\');
            return sa1[sa1.Length - 1].Split('&')[0];
        }

        /// <summary>
        /// Reads the SerialNumber property of the physical media whose tag matches the drive's
        /// DeviceID.
        /// </summary>
        public static string GetHWSerialFromDrive(ManagementObject drive)
        {
            if (drive != null)
            {
                return new ManagementObject("Win32_PhysicalMedia.Tag='" + drive["DeviceID"] + "'")["SerialNumber"].ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string for a null letter or when no logical disk matches. If several
        /// rows match, the last one wins.
        /// </summary>
        public static string GetVolumeLabelFromDriveLetter(string driveLetter)
        {
            string volumeName = string.Empty;
            if (driveLetter != null)
            {
                ManagementObjectCollection.ManagementObjectEnumerator mobjectEnumerator = new ManagementObjectSearcher("SELECT * From Win32_LogicalDisk where Name='" + EscapeWql(driveLetter) + "'").Get().GetEnumerator();
                try
                {
                    while (mobjectEnumerator.MoveNext())
                    {
                        volumeName = mobjectEnumerator.Current["VolumeName"].ToString();
                    }
                }
                finally
                {
                    if (mobjectEnumerator != null)
                    {
                        mobjectEnumerator.Dispose();
                    }
                }
            }

            return volumeName;
        }

        /// <summary>
        /// Backslashes are doubled first, so the backslash added before a quote is not doubled
        /// again. For example "a'b" becomes "a\'b".
        /// </summary>
        private static string EscapeWql(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        #endregion

        #region GetDisks

        public List<DiskInfo> GetDisks(bool useCache)
        {
            // An empty cache always triggers a fresh scan, because an empty list cannot be told
            // apart from "not loaded".
            if (!useCache || drivesCache.Count == 0)
                drivesCache = GetDisks();
            else
            {
                foreach (DiskInfo cachedDriveInfo in drivesCache)
                {
                    // If any cached letter no longer exists, the whole list is rebuilt, not just
                    // that entry.
                    if (!Directory.Exists(cachedDriveInfo.DriveLetter))
                    {
                        drivesCache = GetDisks();
                        break;
                    }
                }
            }
            return drivesCache;
        }

        /// <summary>
        /// Walks disk drive, then partition, then logical disk, so one physical drive yields one
        /// entry per lettered volume.
        /// </summary>
        public List<DiskInfo> GetDisks()
        {
            List<DiskInfo> driveInfos = new List<DiskInfo>();
            //Get All the available drives  
            ManagementObjectSearcher moSearcher = new ManagementObjectSearcher("select * from Win32_DiskDrive");

            //This creates a List of DiskInfo class which contains the drive and its logical disk name  
            foreach (ManagementObject managementObject in moSearcher.Get())
            {
                //Get corresponding partition for particular drive  
                ManagementObjectSearcher moPartitionSearcher = new ManagementObjectSearcher(
                    "ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + managementObject["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition");
                //Get corresponding logical disc for particular paritition 

                foreach (ManagementObject moPartition in moPartitionSearcher.Get())
                {
                    ManagementObjectSearcher moLogicalDiskSearcher = new ManagementObjectSearcher(
                        "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + moPartition["DeviceID"] + "'} WHERE AssocClass = Win32_LogicalDiskToPartition");
                    foreach (ManagementBaseObject mo in moLogicalDiskSearcher.Get())
                    {
                        string volumeDriveLetter = mo["Name"].ToString();
                        driveInfos.Add(new DiskInfo(managementObject, volumeDriveLetter));
                    }
                }
            }
            return driveInfos;
        }

        #endregion

        #region getSerialNumberFromDriveLetter
        /// <summary>
        /// Get the serial number of the USB drive with the specified volume
        /// </summary>
        /// <param name="driveLetter">Volume Letter. Example: F</param>
        /// <returns>Serial Number of specified drive</returns>
        public string getSerialNumberFromDriveLetter(string driveLetter)
        {
            // Normalised to the form WMI reports, so "f" becomes "F:".
            selectedDriveLetter = driveLetter.ToUpper();
            if (!selectedDriveLetter.Contains(":"))
            {
                //Append colon to the drive letter
                selectedDriveLetter = selectedDriveLetter + ":";
            }
            FindSerialNumber();
            // handle is never reset, so when nothing matches this returns the previous call's
            // result, or null on the first call.
            return handle;
        }

        private void FindSerialNumber()
        {
            //Enumerate the Logical disk to Partition  

            //Go through each of the partitions  
            foreach (ManagementObject managementObject2 in new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDiskToPartition").Get())
            {
                //Map the Logical Disk to Partition  
                //Assign the volume name of the logical disk
                string driveLetterBuff = ParseQuotedValue(managementObject2["Dependent"].ToString());
                //Assign the disk number without the path values  
                string partitionName = ParseQuotedValue(managementObject2["Antecedent"].ToString()).Split(',')[0].Remove(0, 6).Trim();

                //If the Assigned Volume Name is the same as the volume name being queried  
                if (driveLetterBuff == selectedDriveLetter)
                {
                    //Get the physical drive information from partition  
                    foreach (ManagementObject managementObject in new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive").Get())
                    {
                        //Map the Physical Disk to Partition  
                        //If the drive matches with Physical Disk which has the partition  
                        if (managementObject["Name"].ToString() == "\\\\.\\PHYSICALDRIVE" + partitionName & managementObject["InterfaceType"].ToString() == "USB")
                        {
                            //If all the conditions are met get the serial number  
                            handle = getSerial(managementObject["PNPDeviceID"].ToString());
                        }
                    }
                }
            }
        }
        #endregion

        #region Methods

        string selectedDriveLetter;

        string handle;

        /// <summary>
        /// Parse the partition name to find the name.
        /// </summary>
        /// <param name="value">String value passed as partition</param>
        /// <returns>Name of the partition</returns>
        private string ParseQuotedValue(string value)
        {
            //Value would contain something like  
            //Win32_DiskPartition.DeviceID="Disk #2, Partition #0"  
            int startIndex = 0;
            int endIndex = 0;

            //First quotes position  
            startIndex = value.IndexOf("\"");

            //Second Quotes position  
            endIndex = value.IndexOf("\"", startIndex + 1);

            //From the partition string extract DISK1 Parition no1 from "Disk #1, Partition #0"  
            return value.Substring(startIndex + 1, endIndex - startIndex - 1);
        }

        #endregion
    }
}
