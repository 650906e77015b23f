/*
 * Holds a static, mutable list of parameter names, initially just PowerLevel.
 */
using System.Collections.Generic;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    public static class Constants
    {
        public static List<string> ParameterRangesToShow = new List<string> { "PowerLevel" };
    }
}
