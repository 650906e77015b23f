namespace Elvadex.MeasurementModules.Resources
{
    /// <summary>
    /// Names of the report template sheets that hold the limits written beside the results.
    /// </summary>
    internal static class ResourceFile
    {
        /// <summary>
        /// Sheet for the level or field strength limits of the results.
        /// </summary>
        public const string KEY_LEVEL_LIMITS = "Limits";

        /// <summary>
        /// Sheet for the deviation limits.
        /// </summary>
        public const string KEY_DEVIATION_LIMITS = "Deviation Limits";
    }
}
