/*
 * String parameter for polarization, offering Auto, None, Horizontal and Vertical as named
 * choices.
 */
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using Elvadex.Common;

namespace Elvadex.Hardware.Drivers.Parameter
{
    public class PolarizationParameter : StringParameter
    {
        public const string Auto = "Auto";
        public const string None = "None";
        public const string Horizontal = "Horizontal";
        public const string Vertical = "Vertical";
        /// <summary>
        /// The value defaults to Auto, and custom values are turned off after the base constructor
        /// runs.
        /// </summary>
        public PolarizationParameter(string name = null, string val = Auto, string[] predefinedValues = null) : base(name, val, predefinedValues) { this.CanHaveCustomValue = false; }
    }
}
