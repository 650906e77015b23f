/*
 * Collects license names from every disk that CopyProtectorLib's USBSerialNumber.GetDisks(true)
 * reports. On each disk it looks for a folder named by licenseDirectoryName at the drive root. It
 * returns the names, without extension, of the files there that match the configured extension.
 * Program compares these names with the installed plugin folders to decide which plugins to add.
 */
using CopyProtectorLib;
using System;
using System.Collections.Generic;
using System.IO;

namespace ApplicationUpdater
{
    public class PluginLicenseChecker
    {
        private String licenseDirectoryName;
        private String licenseFileExtension;
        /// <summary>
        /// A null or empty directory name is rejected. A null or empty extension is allowed and
        /// means every file in the folder counts as a license.
        /// </summary>
        public PluginLicenseChecker(String licenseDirectoryName, String licenseFileExtension)
        {
            if (licenseDirectoryName == null || licenseDirectoryName.Length == 0)
            {
                throw new ArgumentNullException("licenseDirectoryName");
            }
            this.licenseDirectoryName = licenseDirectoryName;
            this.licenseFileExtension = licenseFileExtension;
        }


        public List<String> GetInstalledLicenseNames()
        {
            List<String> result = new List<String>();
            USBSerialNumber usbSN = new USBSerialNumber();
            List<DiskInfo> disks = usbSN.GetDisks(true);
            foreach (DiskInfo di in disks)
            {
                String licensesDir = di.DriveLetter + Path.DirectorySeparatorChar + licenseDirectoryName + Path.DirectorySeparatorChar;
                if (Directory.Exists(licensesDir))
                {
                    String fileExtension = "*.*";
                    if (licenseFileExtension != null && licenseFileExtension.Length > 0)
                    {
                        // With the extension "lic" the pattern is "*.lic", so a file A.lic yields
                        // the name A.
                        fileExtension = "*." + licenseFileExtension;
                    }
                    String[] licensesOnUsb = Directory.GetFiles(licensesDir, fileExtension);
                    foreach (String file in licensesOnUsb)
                    {
                        // Names from different disks are not de-duplicated, so the same license on
                        // two disks appears twice.
                        result.Add(Path.GetFileNameWithoutExtension(file));
                        
                    }                        
                }
            }
            return result;
        }
    }
}
