/*
 * Gathers the instrument's text commands and response terminator strings as constants, so every
 * caller sends the same spelling of each query.
 */
namespace Elvadex.Hardware.Drivers.FieldProbe.FI7000
{
    static class Commands
    {
        public const string ReadIdentification = "*IDN?";
        public const string ReadSerialNUmber = "SN?";

        public const string ReadProbeData = "D";

        public const string ReadProbeAxisData = "A";

        public const string ReadProbeIdentification = "I";

        /// <summary>
        /// The {0} placeholder is for composite formatting; note that the LFCR value is line feed
        /// before carriage return, the reverse of CRLF.
        /// </summary>
        public const string SetResponseTerminationCharacter = "TERM{0}";
        public const string ResponseTerminationCharacter_LFCR = "\n\r";
        public const string ResponseTerminationCharacter_CRLF = "\r\n";
        public const string ResponseTerminationCharacter_LF = "\n";
        public const string ResponseTerminationCharacter_CR = "\r";
        public const string GetResponseTerminationCharacter = "TERM?";
    }
}
