namespace Elvadex.MeasurementModules.Legacy
{
    public interface IDaltalix10MeasurementImport
    {
        /// <summary>
        /// Imports a Daltalix10 measurement file together with its additional files.
        /// </summary>
        void ImportDaltalix10(string msmntFile, string[] additionalFiles);
    }
}
