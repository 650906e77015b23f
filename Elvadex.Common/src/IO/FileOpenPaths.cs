namespace Elvadex.Common.IO
{
    /// <summary>
    /// The folders last used in the open and save dialogs, by kind of file.
    /// </summary>
    public class FileOpenPaths
    {
        public string FactorFilePath { get; set; }

        public string DaltalixFilePath { get; set; }
    }
}
