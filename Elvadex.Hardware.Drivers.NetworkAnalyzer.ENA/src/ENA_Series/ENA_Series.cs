/*
 * Exposes a network analyzer driver under its own maker and model names while inheriting all
 * instrument behavior from the Ceyear3656 driver, and defines fixed text labels for display
 * formats, measured parameters and fixture transforms. The derived class changes only its identity
 * fields and the device type it reports.
 */
using Elvadex.Common;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;

namespace Elvadex.Hardware.Drivers.NetworkAnalyzer.ENA_Series
{
    /// <summary>
    /// The ENA list-mode driver: 041's Ceyear3656 is the same driver (its PreInit1 already holds
    /// the E5071C/E5071B ranges), here under the ENA maker and models.
    /// </summary>
    public class Keysight_ENA : Ceyear3656.Ceyear3656
    {
        /// <summary>
        /// The base constructor runs first, so these assignments replace any maker and model values
        /// it set.
        /// </summary>
        public Keysight_ENA()
        {
            manufacturer = "Keysight Technologies";
            models = new StringParameter(new[] { "E5071C", "E5071B" });
        }

        /// <summary>
        /// Reports the general NetworkAnalyzerDriver type, not Keysight_ENA, as the device
        /// category.
        /// </summary>
        public override Type DeviceType => typeof(NetworkAnalyzerDriver);
    }

    /// <summary>
    /// These constant classes have no access modifier, so they are internal to this assembly.
    /// </summary>
    static class FormType
    {
        public const String LOGMAG = "Log Mag";
        public const String LINMAG = "Lin Mag";
        public const String PHASE = "Phase";
        public const String VSWR = "VSWR";
        public const String X = "X";
        public const String R = "R";
        public const String G = "G";
        public const String B = "B";
        public const String Cp = "Cp";
        public const String Cs = "Cs";
        public const String Lp = "Lp";
        public const String Ls = "Ls";
        public const String Rp = "Rp";
        public const String Rs = "Rs";
        public const String D = "D";
        public const String Q = "Q";
    }

    static class SparamType
    {
        public const String S11 = "S11";
        public const String S12 = "S12";
        public const String S21 = "S21";
        public const String S22 = "S22";
        public const String TR = "TR";
        public const String R = "R";
        public const String T = "T";
    }

    static class TransformType
    {
        public const String NONE = "None";
        public const String REFLECTION = "Reflection";
        public const String SHUNT_THRU = "Shunt through";
        public const String SERIES_THRU = "Series through";
    }
}
