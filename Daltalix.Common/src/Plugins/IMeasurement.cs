namespace Daltalix.Plugins
{
    /// <summary>
    /// A measurement plug-in of the previous generation, read from its file: the plug-in XML, then
    /// its data files. A plug-in library holds one such class marked [Measurement], with a
    /// constructor taking the IBaseApplication.
    /// </summary>
    public interface IMeasurement
    {
        void LoadFromXml(string file);

        void SetAdditionalDataFiles(string[] files);
    }
}
