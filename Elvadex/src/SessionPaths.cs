using System.IO;
using Elvadex.Common.IO;

namespace Elvadex
{
    /// <summary>
    /// The files of one measurement session. A session kept in a folder (ProjectManagement opens one
    /// per order detail folder) has its session file in that folder, named as the program's own.
    /// </summary>
    public class SessionPaths
    {
        private readonly string _dir;

        public SessionPaths(string dir)
        {
            _dir = dir;
        }

        public string SessioFile => Path.Combine(_dir, Path.GetFileName(Paths.SessionFile));

        /// <summary>
        /// Backups of the open measurements (SaveBackup) go to the user's application data, never
        /// beside the measurement files.
        /// </summary>
        public string BackupDir => Path.Combine(Paths.ApplicationDataPath, "backup");
    }
}
