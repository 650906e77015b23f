/*
 * Wraps a VISA resource-manager session: it opens and closes the default resource manager handle,
 * reads manufacturer and version attributes, and turns any VISA status code outside its list of
 * accepted success codes into an IOException. It also converts between an interface, an address
 * and an optional server, and a VISA resource name. Init must run before attribute queries so that
 * SessionHandle is non-zero; FindInstrument calls Init itself. Names built by
 * CreateConnectionString are split back by ParseConnectionString, which hands the address part to
 * ParseAddress.
 */
using System;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;


namespace Elvadex.Hardware.Visa
{
    public class VisaSession
    {
        /// <summary>
        /// Only read when building the locked-resource error message in HandleStatus.
        /// </summary>
        protected string _connectionString;
        protected bool _debug;
        /// <summary>
        /// Zero means no session is open; Init and Deinit test it so that each opens or closes at
        /// most once.
        /// </summary>
        protected uint SessionHandle;

        public string GetManufacturerName()
        {
            // VISA fills this fixed 100-byte buffer, and ToAsciiString removes the unused trailing
            // zero bytes.
            byte[] name = new byte[100];
            HandleStatus(Visa32.viGetAttributeString(SessionHandle, Visa32.VI_ATTR_RSRC_MANF_NAME, name));
            return ToAsciiString(name);
        }

        public UInt32 GetManufacturerID()
        {
            ushort manufacturerId;
            HandleStatus(Visa32.viGetAttribute(SessionHandle, Visa32.VI_ATTR_RSRC_MANF_ID, out manufacturerId));
            return manufacturerId;
        }

        public string GetImplementationVersion()
        {
            uint ver;
            const uint mask_major = 0xFFF00000;
            const uint mask_minor = 0x000FFF00;
            const uint mask_maintenance = 0x000000FF;
            uint major, minor, maintenanse;
            HandleStatus(Visa32.viGetAttribute(SessionHandle, Visa32.VI_ATTR_RSRC_IMPL_VERSION, out ver));
            // Example: ver 0x00500800 gives major 0x005 = 5, minor 0x008 = 8 and maintenance 0, so
            // the result is "5.8.0".
            major = (ver & mask_major) >> 20;
            minor = (ver & mask_minor) >> 8;
            maintenanse = (ver & mask_maintenance);
            return String.Format("{0}.{1}.{2}", major, minor, maintenanse);
        }


        public string GetSpecificationVersion()
        {
            uint ver;
            const uint mask_major = 0xFFF00000;
            const uint mask_minor = 0x000FFF00;
            const uint mask_maintenance = 0x000000FF;
            uint major, minor, maintenanse;
            HandleStatus(Visa32.viGetAttribute(SessionHandle, Visa32.VI_ATTR_RSRC_SPEC_VERSION, out ver));
            // Same field decoding as GetImplementationVersion, applied to the specification
            // version attribute.
            major = (ver & mask_major) >> 20;
            minor = (ver & mask_minor) >> 8;
            maintenanse = (ver & mask_maintenance);
            return String.Format("{0}.{1}.{2}", major, minor, maintenanse);
        }

        public void Init()
        {
            // A second Init keeps the existing handle rather than opening another resource
            // manager.
            if (SessionHandle == 0)
            {
                HandleStatus(Visa32.viOpenDefaultRM(out SessionHandle));
                if (_debug)
                    Console.WriteLine("Session opened: " + SessionHandle.ToString());
            }
        }
        
        public void Deinit()
        {
            if (SessionHandle != 0)
            {
                Visa32.viClose(SessionHandle);
                if (_debug)
                    Console.WriteLine("Session " + SessionHandle.ToString() + " closed");
                // Resetting the handle lets a later Init open a fresh session; the status returned
                // by viClose is not checked.
                SessionHandle = 0;
            }
        }

        public VisaSession()
        {
            // Debug output starts enabled, so Init and Deinit print handle values to the console.
            _debug = true;
        }
        
        protected static string ToAsciiString(byte[] bytes)
        {
            // TrimEnd with a one-element char array holding '\0' strips the zero padding at the
            // end of the buffer.
            return System.Text.Encoding.ASCII.GetString(bytes).TrimEnd(new char[1]);
        }

        protected static string ToDefaultEncodingString(byte[] bytes)
        {
            // Status descriptions are decoded with the system default code page instead of ASCII.
            return System.Text.Encoding.Default.GetString(bytes).TrimEnd(new char[1]);
        }

        protected void HandleStatus(int statusCode)
        {
            string txt;
            // The listed success and warning codes pass silently; any other code ends in an
            // IOException.
            if ((statusCode != Visa32.VI_SUCCESS) && (statusCode != Visa32.VI_SUCCESS_MAX_CNT) &&
                (statusCode != Visa32.VI_SUCCESS_NESTED_EXCLUSIVE) && (statusCode != Visa32.VI_SUCCESS_NESTED_SHARED) &&
                (statusCode != Visa32.VI_SUCCESS_TERM_CHAR) && (statusCode != Visa32.VI_SUCCESS_EVENT_EN) &&
                (statusCode != Visa32.VI_SUCCESS_EVENT_DIS))
            {
                switch (statusCode)
                {
                    // A locked resource gets its own message naming the connection string, without
                    // asking VISA for a description.
                    case Visa32.VI_ERROR_RSRC_LOCKED:
                        throw new IOException("Resource: " + _connectionString + " is locked by another process.");
                    default:
                        byte[] description = new byte[100];
                        // If the description lookup itself fails, the message falls back to the
                        // numeric code.
                        if (Visa32.viStatusDesc(SessionHandle, statusCode, description) == Visa32.VI_SUCCESS)
                            txt = ToDefaultEncodingString(description);
                        else
                            txt = "UNKNOWM ERROR CODE " + statusCode.ToString();
                        break;
                }
                throw new IOException("Operation finished with error " + statusCode.ToString() + ": " + txt);
            }
        }

        public static string CreateConnectionString(Comunication.Interfaces iface, string address, string serverAddress)
        {
            string result;

            // A null server means a local resource; otherwise a trailing "/" is ensured so the
            // interface name can follow directly.
            if (serverAddress == null)
                serverAddress = "";
            else if (!serverAddress.EndsWith("/"))
                serverAddress = serverAddress + "/";

            if (iface == Comunication.Interfaces.ASRL)
                result = string.Format("{0}{1}{2}::INSTR", serverAddress, iface, address);
            else if (iface == Comunication.Interfaces.TCPIP && address.Contains(":"))
                result = string.Format("{0}{1}::{2}::SOCKET", serverAddress, iface, address.Replace(":", "::"));
            else
                result = string.Format("{0}{1}::{2}::INSTR", serverAddress, iface, address);

            return result;
        }

        public static void ParseConnectionString(string connectionString, out Comunication.Interfaces intf, out string address, out string server)
        {
            int i;

            server = null;

            if (connectionString.StartsWith("visa://"))
            {
                i = connectionString.LastIndexOf("/");

                if (i != -1)
                    server = connectionString.Substring(0, ++i);
                else
                    throw new ArgumentException("Invalid connection string: " + connectionString);

                connectionString = connectionString.Substring(i);
            }

            // The interface is chosen by the prefix of the remainder; anything unrecognised throws
            // ArgumentException.
            if (connectionString.StartsWith(Comunication.Interfaces.TCPIP.ToString()))
                intf = Comunication.Interfaces.TCPIP;
            else if (connectionString.StartsWith(Comunication.Interfaces.ASRL.ToString()))
                intf = Comunication.Interfaces.ASRL;
            else if (connectionString.StartsWith(Comunication.Interfaces.USB.ToString()))
                intf = Comunication.Interfaces.USB;
            else if (connectionString.StartsWith(Comunication.Interfaces.GPIB.ToString()))
            {
                // When "::" is present, the text before it goes through Enum.Parse, which throws
                // ArgumentException if no member has that name.
                i = connectionString.IndexOf("::");

                if (i != -1)
                    intf = (Comunication.Interfaces)Enum.Parse(typeof(Comunication.Interfaces), connectionString.Substring(0, i));
                else
                    intf = Comunication.Interfaces.GPIB;
            }
            else
                throw new ArgumentException("Unknown _interface " + connectionString);

            address = ParseAddress(connectionString);
        }

        protected static string ParseAddress(string connectionString)
        {
            string result;
            int j;
            int i;

            if (connectionString.StartsWith("visa://"))
            {
                i = connectionString.LastIndexOf("/");

                if (i != -1)
                    connectionString = connectionString.Substring(i + 1);
                else
                    throw new ArgumentException("Invalid connection string: " + connectionString);
            }

            // The first "::" marks the end of the interface part; without it there is no address.
            i = connectionString.IndexOf("::");

            if (i == -1)
                throw new ArgumentException("Address not found " + connectionString);

            // ASRL has no separator before its address: "ASRL1::INSTR" yields "1".
            if (connectionString.StartsWith(Comunication.Interfaces.ASRL.ToString()))
                return connectionString.Substring(Comunication.Interfaces.ASRL.ToString().Length, i - Comunication.Interfaces.ASRL.ToString().Length);

            // j is the first character after the first "::".
            j = i + 2;

            if (connectionString.EndsWith("SOCKET") || connectionString.StartsWith("USB"))
                i = connectionString.LastIndexOf("::");
            else
                i = connectionString.IndexOf("::", j + 1);

            if (i != -1)
                result = connectionString.Substring(j, i - j);
            else
                throw new ArgumentException("Address not found " + connectionString);

            if (connectionString.EndsWith("SOCKET"))
                result = result.Replace("::", ":");
            
            return result;
        }                                                          

        protected string FindInstrument(Comunication.Interfaces iface, string address, string serverAddress)
        {
            string filter;

            byte[] result;
            int status;
            uint findList;
            int nrOfMatches;

            string connectionString;
            string foundConnectionString;
            string server;

            int i;


            Init();

            // A remote instrument is searched on its VISA server, and the names found there carry
            // the server prefix ("visa://server/").
            server = serverAddress == null ? "" : (serverAddress.EndsWith("/") ? serverAddress : serverAddress + "/");

            // Example filters: "GPIB?*INSTR" for GPIB, but only "ASRL?*" or "USB?*" for serial and
            // USB.
            filter = server + iface + "?*";

            if (iface != Comunication.Interfaces.ASRL && iface != Comunication.Interfaces.USB)
                filter = filter + "INSTR";

            result = new byte[100];

            // viFindRsrc writes the first matching name into result and returns a list handle for
            // viFindNext.
            status = Visa32.viFindRsrc(SessionHandle, filter, out findList, out nrOfMatches, result);

            // Finding no resource is not treated as an error; any other failure status throws.
            if (status != Visa32.VI_ERROR_RSRC_NFOUND)
                HandleStatus(status);

            // The name in this code's own format, compared exactly before the pattern match below.
            connectionString = CreateConnectionString(iface, address, serverAddress);

            // VISA names carry the board number and, for TCPIP, the device name: "GPIB0::20::INSTR"
            // and "TCPIP0::host::inst0::INSTR" match the driver's "GPIB::20::INSTR" and
            // "TCPIP::host::INSTR".
            for (i = 0; i < nrOfMatches; i++)
            {
                // result holds the name of the current match.
                foundConnectionString = ToAsciiString(result);

                if (foundConnectionString == connectionString ||
                    Regex.IsMatch(foundConnectionString, "^" + Regex.Escape(server) + iface + @"\d*::" + Regex.Escape(address) + "(::inst0)?::INSTR$", RegexOptions.IgnoreCase))
                    return foundConnectionString;

                if (i + 1 < nrOfMatches)
                {
                    // A fresh zeroed buffer keeps bytes of a longer previous name from surviving
                    // the trim.
                    result = new byte[100];

                    // viFindNext is called only while matches remain, so the loop reads
                    // nrOfMatches names at most.
                    HandleStatus(Visa32.viFindNext(findList, result));
                }
                else
                    break;
            }

            // No listed name matched the requested interface and address.
            return null;
        }

        /// <summary>
        /// The finalizer does nothing, so the handle is released only by an explicit Deinit.
        /// </summary>
        ~VisaSession()
        { }
    }
}
