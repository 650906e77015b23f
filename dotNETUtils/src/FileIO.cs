/*
 * Gathers static file-system helpers that work on their own rather than in sequence. They cover a
 * Unix-epoch millisecond clock, file-name cleaning, zip extraction, binary object persistence,
 * chunked copying with progress, desktop shortcuts, and recursive directory copying and listing.
 * Extraction resolves every entry against a base directory and skips any entry that would land
 * outside it. Reading a saved object goes through a binder that accepts only the types the caller
 * lists. The copy reports to a TaskMonitor after each chunk and stops once the monitor reports
 * cancellation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using vbAccelerator.Components.Shell;

namespace dotNETUtils
{
    public class FileIO
    {
        public static class CurrentMillis
        {
            private static readonly DateTime Jan1St1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            
            /// <summary>
            /// Whole milliseconds since the epoch held in Jan1St1970, measured in UTC; the cast
            /// drops any fraction.
            /// </summary>
            public static long Millis { get { return (long) ((DateTime.UtcNow - Jan1St1970).TotalMilliseconds); } }
        }

        public static string SanitizeFileName(string fileName)
        {
            // Strips, rather than replaces, every character the platform forbids in file names, so
            // a?b.txt becomes ab.txt. A name made only of invalid characters comes back empty.
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c.ToString(), string.Empty);
            }
            return fileName;
        }

        public static void unzip(string zipfile, string targetDir)
        {
            ZipStorer zip = ZipStorer.Open(zipfile, FileAccess.Read);
            var _dirList = zip.ReadCentralDir();
            // An empty or null target means the current directory. This full path is the boundary
            // every entry is checked against.
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(targetDir) ? "." : targetDir);
            foreach (ZipStorer.ZipFileEntry entry in _dirList)
            {
                var targetFile = Path.Combine(targetDir, (entry).FilenameInZip);
                // Resolves the entry's final path, collapsing any .. parts, and skips entries that
                // fall outside the base. With target out, an entry named ../x.txt resolves beside
                // out and is only logged.
                if (!IsInsideDirectory(baseDir, Path.GetFullPath(string.IsNullOrEmpty(targetDir) ? Path.Combine(".", targetFile) : targetFile)))
                {
                    Console.WriteLine(@"Skipping: " + (entry).FilenameInZip);
                    continue;
                }
                // Entry names ending in a separator have no file part and stand for folders, so
                // only the directory is created.
                if (string.IsNullOrEmpty(Path.GetFileName((entry).FilenameInZip)))
                {
                    Directory.CreateDirectory(targetFile);
                    continue;
                }

                Console.WriteLine(@"Extracting: " + targetFile);
                zip.ExtractFile(entry, targetFile);
            }

            // The archive is closed only when every entry was processed without an exception.
            zip.Close();
        }

        private static bool IsInsideDirectory(string baseDir, string fullPath)
        {
            // Trailing separators are trimmed so that C:\out\ and C:\out compare equal. The
            // separator added before StartsWith stops a sibling such as C:\out2\a from passing.
            // Both comparisons ignore case.
            var root = baseDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var candidate = fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return string.Equals(candidate, root, StringComparison.OrdinalIgnoreCase)
                   || candidate.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        public static void writeObjectToFile(object o, string file)
        {
            // FileMode.Create overwrites an existing file; the stream is closed only when
            // serialization succeeds.
            Stream stream = File.Open(file, FileMode.Create);
            var bf = new BinaryFormatter();
            bf.Serialize(stream, o);
            stream.Close();
        }

        /// <summary>
        /// Only the types the caller names, e.g. typeof(List&lt;int&gt;), are read; any other type
        /// in the file stops the read with a SerializationException.
        /// </summary>
        public static object readObjectFromFile(string file, params Type[] allowedTypes)
        {
            Stream stream = File.Open(file, FileMode.Open);
            var bf = new BinaryFormatter { Binder = new AllowedTypesBinder(allowedTypes) };

            var o = bf.Deserialize(stream);
            stream.Close();

            return o;
        }

        /// <summary>
        /// BinaryFormatter consults this binder for each type name it reads. The name is resolved
        /// together with its assembly and must equal one of the listed types exactly, so a subclass
        /// of a listed type is refused. A name that cannot be resolved is refused the same way.
        /// </summary>
        private sealed class AllowedTypesBinder : SerializationBinder
        {
            private readonly Type[] allowedTypes;

            public AllowedTypesBinder(Type[] allowedTypes)
            {
                this.allowedTypes = allowedTypes;
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || Array.IndexOf(allowedTypes, type) < 0)
                    throw new SerializationException("Type not allowed: " + typeName);
                return type;
            }
        }

        public static void transferFile(string fi, string fo, TaskMonitor pd)
        {
            if (fi == null || fo == null) return;
            // Null paths return without doing anything. An existing destination is deleted first
            // because the output is opened with CreateNew, which fails if the file exists.
            if (File.Exists(fo))
                File.Delete(fo);

            var size = 8192;
            using (var fileStream = new FileStream(fi, FileMode.Open, FileAccess.Read))
            using (var toStream = new FileStream(fo, FileMode.CreateNew))
            {
                var buffer = new byte[size];
                int bytes;
                int totalBytes = 0;

                // Copies 8 KB at a time and, after each chunk, reports bytes copied so far against
                // the source length: a 20000-byte file reports 8192, 16384, then 20000. Cancelling
                // returns at once and leaves the partial destination on disk.
                while ((bytes = fileStream.Read(buffer, 0, size)) != 0)
                {
                    toStream.Write(buffer, 0, bytes);
                    totalBytes += bytes;
                    if (pd != null)
                    {
                        if (pd.IsCanceled()) return;

                        pd.UpdateProgress(totalBytes, fileStream.Length);
                    }
                }
            }
        }

        public static void appShortcutToDesktop(string linkName, string app)
        {
            // The .lnk goes straight onto the current user's desktop, and any existing shortcut
            // with that name is deleted and rewritten.
            string deskDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)
                             + "\\" + linkName + ".lnk";
            if (File.Exists(deskDir))
                File.Delete(deskDir);
            using (var shellLink = new ShellLink())
            {
                shellLink.Target = app;
                // The working directory is the target's own folder.
                shellLink.WorkingDirectory = Path.GetDirectoryName(app);
                shellLink.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
                shellLink.Save(deskDir);
            }
        }

        void urlShortcutToDesktop(string linkName, string linkUrl)
        {
            // Writes the two-line internet-shortcut text; StreamWriter replaces any existing file
            // with that name.
            using (var writer = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)
                   + "\\" + linkName + ".url"))
            {
                writer.WriteLine("[InternetShortcut]");
                writer.WriteLine("URL=" + linkUrl);
                writer.Flush();
            }
        }

        /// <summary>
        /// Throws if the source is missing, creates the destination as needed and overwrites files
        /// already there. With recursively set, each subdirectory is copied into a same-named
        /// folder through a recursive call, depth first.
        /// </summary>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool recursively)
        {
            var dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);
            }

            // If copying subdirectories, copy them and their contents to new location. 
            if (recursively)
            {
                foreach (var subdir in dir.GetDirectories())
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, recursively);
                }
            }
        }

        public static string[] GetFiles(string path)
        {
            var fileNames = new List<string>();
            fileNames.AddRange(Directory.GetFiles(path));

            // Depth first: a directory's own files come before those of its subdirectories.
            foreach (string directory in Directory.GetDirectories(path))
            {
                fileNames.AddRange(GetFiles(directory));
            }

            return fileNames.ToArray();
        }

        public static string[] GetDirectories(string path)
        {
            var allDirectories = new List<string>();
            var dirs = Directory.GetDirectories(path);
            allDirectories.AddRange(dirs);
            // All immediate children are listed first, then each child's descendants in turn.
            foreach (var s in dirs)
                allDirectories.AddRange(GetDirectories(s));

            return allDirectories.ToArray();
        }
    }
}
