using System.Collections.Generic;

namespace Daltalix.Hardware.Common
{
    public static class HardwareWorker
    {
        /// <summary>
        /// Splits an option answer (*OPT?), e.g. "\"1DR,1D5\"" or "B10,B21", into the option codes.
        /// </summary>
        public static List<string> ParseOPTString(string opt)
        {
            if (opt == null)
                return null;
            List<string> parsed = new List<string>();
            foreach (string value in opt.Split(','))
                parsed.Add(value.Trim().Trim('"'));
            return parsed;
        }
    }
}
