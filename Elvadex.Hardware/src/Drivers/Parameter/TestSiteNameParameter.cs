using System;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.Parameter
{
    /// <summary>
    /// Provides functionality for a Test site name parameter.
    /// </summary>
    [Serializable]
    [DataContract]
    public class TestSiteNameParameter : EnumParameter<TestSiteEnum>
    {
        /// <summary>
        /// Matching is by prefix and case-sensitive, so any site name beginning with the OATS or
        /// SAC enum name counts; a null site throws.
        /// </summary>
        public static bool IsHeightScanPerformed(string site)
        {
            return site.StartsWith(TestSiteEnum.OATS.ToString()) ||
                site.StartsWith(TestSiteEnum.SAC.ToString());
        }

        /// <summary>
        /// Determines if the test site starts with the string "OATS".
        /// </summary>
        /// <param name="site">Test site inr string format</param>
        public static bool IsOATS(string site)
        {
            return site.StartsWith(TestSiteEnum.OATS.ToString());
        }

        /// <summary>
        /// Determines if the test site starts with the string "SAC".
        /// </summary>
        /// <param name="site">Test site inr string format</param>
        public static bool IsSAC(string site)
        {
            return site.StartsWith(TestSiteEnum.SAC.ToString());
        }
    }
}
