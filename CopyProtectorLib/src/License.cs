/*
 * Issues, reads and checks DSA-signed license files and keeps the DSA key pair that signs them.
 * WriteLicenseToFile signs the product, validity, feature set and hashed serial number with this
 * instance's private key, then writes those fields with the hex signature as "key = value" lines.
 * ReadLicenseFromFile parses such a file back into a License. ValidateLicense and
 * ValidateLicenseFile rebuild the same text from the caller's serial number and check the
 * signature against a public key. The instance, including its key parameters, can also be saved to
 * and loaded from XML.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace CopyProtectorLib
{
    /// <summary>
    /// Creates, reads and validates a license file.
    /// </summary>
    [Serializable]
    public class License
    {
        /// <summary>
        /// Splits each license line into key and value at the first '=', so a value holding '=' is
        /// cut there.
        /// </summary>
        protected const char KEY_VALUE_DELIMITER = '=';
        protected const string VALIDITY_KEY = "Validity";
        protected const string FEATURESSET_KEY = "FeatureSet";
        protected const string DONGLESERIAL_KEY = "DongleSerial";
        protected const string PRODUCT_KEY = "Product";
        protected const string LICENSEKEY_KEY = "LicenseKey";
        /// <summary>
        /// Relative path, so the log folder lands under the process working directory.
        /// </summary>
        protected const string LOG_DIR = ".\\LOG\\";
        /// <summary>
        /// Passed to both the hex encoding and decoding of the signature, so written and read keys
        /// use the same width per byte.
        /// </summary>
        public const int HEXANUMBER_LENGTH = 2;
        public const string LICENSEID_FILE_NAME = "license.id";
        public const string LICENSEID_FILE_FILTER = "ID License File (*.id) | *.id";

        public static readonly string ID_EXTENSION = "id";
        public static readonly string LIC_EXTENSION = "lic";
        public static readonly string PUB_EXTENSION = "pub";
        public static readonly string PRV_EXTENSION = "prv";
        public static readonly string DEMO_FEATURESET = "Demo";
        public static readonly string FULL_FEATURESET = "Full";
        public static readonly string ADVANCED_FEATURESET = "Advanced";

        /// <summary>
        /// Holds the key pair for signing and for the key export properties. It is created in the
        /// constructor and replaced by the CryptoParameters setter.
        /// </summary>
        private DSACryptoServiceProvider dsa;
        private string featureSet;
        private string filename;
        private string licenceKey;
        private string name;
        protected string serialNumber;
        private string validity;
        private bool valid;

        /// <summary>
        /// Initializes a new instance of the <see cref="License"/> class with a new DSA key pair.
        /// </summary>
        public License()
        {
            featureSet = string.Empty;
            filename = string.Empty;
            licenceKey = string.Empty;
            name = string.Empty;
            serialNumber = string.Empty;
            validity = string.Empty;
            dsa = new DSACryptoServiceProvider();
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string FeatureSet
        {
            get { return featureSet; }
            set { featureSet = value; }
        }

        public string Validity
        {
            get { return validity; }
            set { validity = value; }
        }

        /// <summary>
        /// Private, so XmlSerializer skips it and the signature never appears in the XML written by
        /// SaveLicenseToXMLFile.
        /// </summary>
        private string LicenseKey
        {
            get { return licenceKey; }
            set { licenceKey = value; }
        }

        /// <summary>
        /// Set only by a successful ValidateLicense or ValidateLicenseFile, and then to the raw,
        /// unhashed serial number.
        /// </summary>
        public string SerialNumber
        {
            get { return serialNumber; }
        }

        /// <summary>
        /// Excluded from XML, so a license loaded by LoadLicenseFromXMLFile starts as not valid
        /// until ValidateLicense runs.
        /// </summary>
        [XmlIgnore]
        public bool Valid
        {
            get { return valid; }
            set { valid = value; }
        }

        public string FileName
        {
            get
            {
                // The default is cached on first read. For example, Name "Tool" gives "Tool.prv",
                // and later changes to Name no longer change FileName. Reading it while Name is
                // empty fixes it at ".prv".
                if (filename == string.Empty)
                {
                    filename = name + "." + PRV_EXTENSION;
                }
                return filename;
            }
            set { filename = value; }
        }

        public string PublicKey
        {
            // XML form without private parameters. This is the form ValidateLicense and
            // ValidateLicenseFile expect as their publicKey argument.
            get { return dsa.ToXmlString(false); }
        }

        public byte[] PublicKeyBinary
        {
            get { return dsa.ExportCspBlob(false); }
        }

        public string PrivateKey
        {
            get { return dsa.ToXmlString(true); }
        }

        public byte[] PrivateKeyBinary
        {
            get { return dsa.ExportCspBlob(true); }
        }

        public DSAParameters CryptoParameters
        {
            // Exports the private parameters too, so the XML saved by SaveLicenseToXMLFile carries
            // the full key pair. During XML loading this setter replaces the key generated by the
            // constructor.
            get { return dsa.ExportParameters(true); }
            set
            {
                if (dsa == null)
                {
                    dsa = new DSACryptoServiceProvider();
                }
                dsa.ImportParameters(value);
            }
        }

        /// <summary>
        /// Get the license from a license file without validation.
        /// </summary>
        /// <param name="filepath">The filepath.</param>
        /// <returns></returns>
        public static License ReadLicenseFromFile(string filepath)
        {
            String licContent = FileOperations.ReadTextFromFile(filepath);

            if (licContent != string.Empty)
            {

                License licenseFile = new License(); 
                char[] separator = { KEY_VALUE_DELIMITER };
                char[] trimmer = { '\"' };
                // Matches each non-empty line. With CRLF endings a match keeps the trailing '\r',
                // which the Trim calls below remove.
                Regex lines = new Regex(@".+$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

                // Text with no non-empty line gives null. Otherwise a License is returned even
                // when no known key was found, with those fields left empty.
                if (!lines.IsMatch(licContent))
                {
                    return null;
                }

                String[] linemap;

                foreach (Match line in lines.Matches(licContent))
                {
                    linemap = line.Value.Split(separator);

                    if (linemap.Length > 1)
                    {
                        string key = linemap[0].Trim();
                        // Removes spaces, then surrounding quotes. For example, `Validity     =
                        // "2025"` yields key "Validity" and value "2025".
                        string value = linemap[1].Trim().Trim(trimmer); 

                        // DongleSerial and unknown keys are ignored, because the serial number is
                        // supplied by the caller at validation time.
                        if (key == PRODUCT_KEY) { licenseFile.Name = value; }
                        else if (key == VALIDITY_KEY) { licenseFile.Validity = value; }
                        else if (key == FEATURESSET_KEY) { licenseFile.FeatureSet = value; }
                        else if (key == LICENSEKEY_KEY) { licenseFile.LicenseKey = value; }
                    }
                }
                
                return licenseFile;
            }
            return null;
        }

        /// <summary>
        /// Validates the license.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <param name="serialNo">The serial no.</param>
        /// <param name="publicKey">The public key.</param>
        /// <returns></returns>
        public static bool ValidateLicense(License license, string serialNo, string publicKey)
        {
            // The signed text holds the hashed serial, so the raw serial given here must hash to
            // the same value used when the license was written.
            string hashedSerialNo = Crypto.CreateHash(serialNo);

            // Rebuilds the exact text that WriteLicenseToFile signed, including its column spacing
            // and "\n" line ends. The signature matches only if Name, Validity and FeatureSet
            // equal the signed values.
            string licenseRepresentation = license.CreateStringRepresantion(hashedSerialNo);


            byte[] signatureBytes = Crypto.HexToBytes(license.LicenseKey, HEXANUMBER_LENGTH);

            // Succeeds only for a publicKey from the same key pair whose PrivateKey produced the
            // signature.
            if (Crypto.VerifyDSA(licenseRepresentation, signatureBytes, publicKey))
            {
                // On success the license keeps the raw serial number and is flagged valid. On
                // failure only Valid is cleared.
                license.serialNumber = serialNo;
                license.Valid = true;
                return true;
            }
            else
            {
                license.Valid = false;
                return false;
            }            
        }

        /// <summary>
        /// Reads the license file with verification. Returns null if the license file is invalid.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="serialNo">The serial no.</param>
        /// <param name="publicKey">The public key.</param>
        /// <returns></returns>
        public static License ValidateLicenseFile(string filename, string serialNo, string publicKey)
        {
            License licenseFile;
            string hashedSerialNo;
            string licenseRepresentation;
            String licenseKey; ;
            byte[] signatureBytes;

            // The arguments are checked in the order serial, filename, public key. The first null
            // one is reported through Messages.Error, and null is returned.
            if (serialNo != null)
            {
                if (filename != null)
                {
                    if (publicKey != null)
                    {
                        licenseFile = ReadLicenseFromFile(filename);

                        // An empty or line-less file returns null here without any message.
                        if (licenseFile == null)
                        {
                            return null;
                        }

                        hashedSerialNo = Crypto.CreateHash(serialNo);

                        licenseRepresentation = licenseFile.CreateStringRepresantion(hashedSerialNo);
                        licenseKey = licenseFile.LicenseKey;

                        signatureBytes = Crypto.HexToBytes(licenseKey, HEXANUMBER_LENGTH);

                        // Unlike ValidateLicense, this path leaves Valid unchanged. A failed check
                        // returns null without a message.
                        if (Crypto.VerifyDSA(licenseRepresentation, signatureBytes, publicKey))
                        {
                            licenseFile.serialNumber = serialNo;
                            return licenseFile;
                        }
                    }
                    else
                    {
                        Messages.Error("No public key to validate the license.");
                    }
                }
                else
                {
                    Messages.Error("No filename to save the license file to is available.");
                }
            }
            else
            {
                Messages.Error("No serial number to create the license file from is available.");
            }
            
            return null;
        }

        /// <summary>
        /// Loads the license from XML file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        public static License LoadLicenseFromXMLFile(string file)
        {
            // XmlSerializer builds the object through the parameterless constructor and then
            // assigns Name, FeatureSet, Validity, FileName and CryptoParameters from the XML. As a
            // result, the stored key pair replaces the newly generated one.
            XmlSerializer licenseSerializer = new XmlSerializer(typeof(License));
            
            StreamReader reader = new StreamReader(file); 

            License license = (License)licenseSerializer.Deserialize(reader);

            reader.Close();

            return license;
        }
        
        #region public instance methods

        /// <summary>
        /// Creates a string representation of the license.
        /// </summary>
        /// <param name="serialNo">String representation of the serial number.</param>
        /// <returns></returns>
        public string CreateStringRepresantion(string serialNo)
        {
            if (serialNo != null)
            {
                // This exact text is what gets signed, so changing spacing, order, quotes or line
                // ends makes every existing license fail verification. For example, Name "Tool",
                // Validity "2025", FeatureSet "Full" and serial hash "AB" give four lines, ending
                // with `DongleSerial = "AB"`.
                return string.Format("Product      = \"{0}\"\nValidity     = \"{1}\"\nFeatureSet   = \"{2}\"\nDongleSerial = \"{3}\"\n", Name, Validity, FeatureSet, serialNo);                
            }
            else
            {
                // Without a serial the DongleSerial line is omitted. WriteLicenseToFile uses this
                // form for the file body, so the serial is never stored in the license file.
                return string.Format("Product      = \"{0}\"\nValidity     = \"{1}\"\nFeatureSet   = \"{2}\"\n", Name, Validity, FeatureSet);
            }
        }
        
        /// <summary>
        /// Saves the license to XML file.
        /// </summary>
        /// <param name="directory">The filename.</param>
        public void SaveLicenseToXMLFile(string directory)
        {
            // The XML is built in memory first and then written to directory combined with
            // FileName. For example, directory "keys" and Name "Tool" give keys\Tool.prv.
            XmlSerializer licenseSerializer = new XmlSerializer(typeof(License));
            StringWriter stringWriter = new StringWriter();
            licenseSerializer.Serialize(stringWriter, this);

            TextWriter writer = new StreamWriter(Path.Combine(directory, FileName)); 
            char[] xml = stringWriter.ToString().ToCharArray();
            writer.Write(xml, 0, xml.Length);
            writer.Close(); 
            
        }

        /// <summary>
        /// Writes the license to file for DEMO purposes. DO NOT USE IN PRODUCTION.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="serialNo">The serialnumber.</param>
        /// <param name="hashed">if set to <c>true</c> the file gets created with the hashed serial number, otherwise the serial number is not hashed in the file.</param>
        public void WriteLicenseToFile(string filename, string serialNo, bool hashed)
        {           
            string logFile;
            string licenseContent;
            string licenseRepresentation;
            string signatur;

            // A null serial or filename is reported through Messages.Error, and nothing is
            // written.
            if (serialNo != null)
            {
                if (filename != null)
                {
                    FileOperations.CreateDirectory(LOG_DIR); 
                    logFile = Path.Combine(LOG_DIR, Name + ".log");

                    // With hashed false, the log is restarted and the raw serial is hashed before
                    // signing. With hashed true, the caller's value is signed as given and the log
                    // is appended to, not cleared.
                    if (!hashed)
                    {
                        FileOperations.DeleteFile(logFile);
                        FileOperations.WriteTextToFile(logFile, "<SerialNumberNotHashed>\n" + serialNo + "\n</SerialNumberNotHashed>\n\n", true);

                        //hash serial number
                        serialNo = Crypto.CreateHash(serialNo);
                    }

                    FileOperations.WriteTextToFile(logFile, "<SerialNumberHashed>\n" + serialNo + "\n</SerialNumberHashed>\n\n", true);

                    licenseRepresentation = CreateStringRepresantion(serialNo);
                    FileOperations.WriteTextToFile(logFile, "<LicenseNotHashed>\n" + licenseRepresentation + "\n</LicenseNotHashed>\n\n", true);
                    FileOperations.WriteTextToFile(logFile, "<LicenseHashed>\n" + Crypto.CreateHash(licenseRepresentation) + "\n</LicenseHashed>\n\n", true);

                    // The text is signed with this instance's private key and hex-encoded. The
                    // matching PublicKey must be handed to the validating side.
                    signatur = Crypto.BytesToHex(Crypto.SignDSA(licenseRepresentation, PrivateKey), HEXANUMBER_LENGTH);

                    string licenseKeyRepre = string.Format("LicenseKey     = \"{0}\"", signatur);
                    // The written file holds Product, Validity and FeatureSet plus the LicenseKey
                    // line. The extra spaces before '=' are trimmed away by ReadLicenseFromFile.
                    licenseContent = CreateStringRepresantion(null) + licenseKeyRepre;

                    // The false flag is passed where the log writes pass true. Those log writes
                    // add to their file.
                    FileOperations.WriteTextToFile(filename, licenseContent, false);
                }
                else    
                {
                    Messages.Error("No filename to save the license file to is available.");    
                }
            }
            else
            {
                Messages.Error("No serial number to create the license file from is available.");    
            }
        }

        #endregion

    }
}
