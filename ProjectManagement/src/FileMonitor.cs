using System;
using System.IO;

namespace Elvadex.ProjectManagement
{
    /// <summary>
    /// Watches one file and reports when it is written, created or renamed into place. Events come
    /// on a watcher thread.
    /// </summary>
    public class FileMonitor
    {
        private readonly FileSystemWatcher watcher;

        public event Action<FileSystemEventArgs> FileChanged;

        public FileMonitor(string file)
        {
            watcher = new FileSystemWatcher(Path.GetDirectoryName(file), Path.GetFileName(file));
            watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size;
            watcher.Changed += (sender, e) => FileChanged?.Invoke(e);
            watcher.Created += (sender, e) => FileChanged?.Invoke(e);
            watcher.Renamed += (sender, e) => FileChanged?.Invoke(e);
            watcher.EnableRaisingEvents = true;
        }

        public void Deinit()
        {
            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
        }
    }
}
