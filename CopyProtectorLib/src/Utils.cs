/*
 * Works with licence data on attached disks and checks this machine's certificate store. ReadDisks
 * and DetectLicenses both list drives through USBSerialNumber. DetectLicenses scans a licence
 * folder at each drive root and loads every file there with the licence extension via
 * ReadLicensesFromDirectory. It validates a licence against that drive's SWSerial when a public
 * key is registered under the licence name. WriteIDLicense stores a hash of a serial number as an
 * ID file. CheckAITComputer reports whether a machine certificate from one issuer names this
 * computer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;

namespace CopyProtectorLib
{
    public class Utils
    {
        public static SortedDictionary<string, DiskInfo> ReadDisks()
        {
            SortedDictionary<string, DiskInfo> availableDisks = new SortedDictionary<string, DiskInfo>();
            USBSerialNumber snGetter = new USBSerialNumber();
            List<DiskInfo> disks = snGetter.GetDisks();
            foreach (DiskInfo disk in disks)
            {
                // The key is the drive letter, a space, then the label in square brackets, so
                // entries sort by drive letter first; a repeated key makes Add throw
                // ArgumentException.
                availableDisks.Add(disk.DriveLetter + " [" + disk.VolumeLabel + "]", disk);
            }

            return availableDisks;
        }

        /// <summary>
        /// Returns false for null arguments, or after showing the message through Messages.Error
        /// when writing throws.
        /// </summary>
        public static bool WriteIDLicense(String serialNo, String path)
        {
            if (serialNo == null) return false;
            if (path == null) return false;

            try
            {
                // A path ending in the ID extension is used as the target file itself; any other
                // path is treated as a directory, and the hash goes to license.id inside it.
                if (path.EndsWith("." + License.ID_EXTENSION))
                {
                    byte[] hash = Crypto.CreateHash(Crypto.StringToBytes(serialNo));
                    FileOperations.WriteBytesToFile(path, hash);
                }
                else
                {
                    String saveFilePath = System.IO.Path.Combine(path, "license.id");
                    byte[] hash = Crypto.CreateHash(Crypto.StringToBytes(serialNo));
                    FileOperations.WriteBytesToFile(saveFilePath, hash);
                }

                return true;
            }
            catch (Exception ex)
            {
                Messages.Error(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Takes an already computed hash and always treats path as a directory.
        /// </summary>
        public static bool WriteIDLicense(byte[] serialNoHash, String path)
        {
            if (serialNoHash == null) return false;
            if (path == null) return false;

            try
            {
                FileOperations.WriteBytesToFile(System.IO.Path.Combine(path, "license.id"), serialNoHash);
                return true;
            }
            catch (Exception ex)
            {
                Messages.Error(ex.Message);
            }
            return false;
        }

        public static Dictionary<String, License> ReadLicensesFromDirectory(String dirPath)
        {
            // A missing directory throws here rather than returning an empty result.
            if (!Directory.Exists(dirPath)) throw new ArgumentException(dirPath + " directory doesn't exists.");

            Dictionary<String, License> licenses = new Dictionary<string, License>();

            foreach (String licFilePath in Directory.GetFiles(dirPath, "*." + License.LIC_EXTENSION))
            {
                License license = License.ReadLicenseFromFile(licFilePath);
                // Files that ReadLicenseFromFile returns null for are skipped.
                if (license != null)
                {
                    // Two files whose licences share a Name make Add throw, which aborts the whole
                    // read.
                    licenses.Add(license.Name, license);
                }
            }

            return licenses;
        }

        public static Dictionary<String, License> DetectLicenses(Dictionary<String, String> publicKeys, String licenseDirectoryName = null)
        {
            USBSerialNumber usbSerialNumber = new USBSerialNumber();
            List<DiskInfo> disks = usbSerialNumber.GetDisks(true);
            Dictionary<string, License> licenses = new Dictionary<string, License>();
            foreach (DiskInfo disk in disks)
            {
                // A null licenseDirectoryName falls back to Constants.TARGET_LICENCES_DIR; the
                // path is the drive letter, a separator, the folder name, then a trailing
                // separator.
                String licDirPath = disk.DriveLetter + System.IO.Path.DirectorySeparatorChar +
                    (licenseDirectoryName == null ? Constants.TARGET_LICENCES_DIR : licenseDirectoryName) + System.IO.Path.DirectorySeparatorChar;

                if (Directory.Exists(licDirPath))
                {
                    Dictionary<String, License> foundLicenses = ReadLicensesFromDirectory(licDirPath);
                    foreach (KeyValuePair<string, License> entry in foundLicenses)
                    {
                        // Validation runs only when publicKeys is non-null and holds the licence
                        // name; either way the licence is added to the result.
                        if (publicKeys != null && publicKeys.ContainsKey(entry.Key))
                        {
                            License.ValidateLicense(entry.Value, disk.SWSerial, publicKeys[entry.Key]);
                        }
                        // The same licence name found on two drives makes Add throw
                        // ArgumentException.
                        licenses.Add(entry.Key, entry.Value);
                    }
                }
            }

            return licenses;
        }

        public static bool CheckAITComputer()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);

            // OpenExistingOnly throws if the store is absent, and because Open sits before the
            // try, Close is not reached in that case.
            store.Open(OpenFlags.OpenExistingOnly);

            try
            {
                X509Certificate2Collection certificates = store.Certificates;

                // Forms the fully qualified name from COMPUTERNAME and USERDNSDOMAIN, so a missing
                // domain variable leaves a trailing dot.
                String machineName = System.Environment.GetEnvironmentVariable("COMPUTERNAME") + "." + System.Environment.GetEnvironmentVariable("USERDNSDOMAIN");

                foreach (X509Certificate2 cert in certificates)
                {
                    try
                    {
                        // Both tests are case-insensitive substring matches on the issuer
                        // organisation and the subject common name; a certificate whose names
                        // throw is skipped by the empty catch.
                        if (cert.IssuerName.Name.ToUpper().Contains("O=Northwind Research Labs".ToUpper()))
                        {
                            if (cert.SubjectName.Name.ToUpper().Contains("CN=" + machineName.ToUpper()))
                            {
                                return true;
                            }

                        }
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                // Runs even when the loop returns true early.
                store.Close();
            }
            return false;
        }
    }
}
