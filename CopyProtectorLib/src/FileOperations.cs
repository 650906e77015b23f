/*
 * Static wrappers over file and directory calls that tolerate absent targets: reading a missing
 * file gives an empty string, deleting one does nothing, and text is either appended or overwrites
 * the file.
 */
using System;
using System.IO;

namespace CopyProtectorLib
{
    public class FileOperations
    {
        /// <summary>
        /// Returns the file's text, or an empty string when the file is missing or empty.
        /// </summary>
        public static string ReadTextFromFile(string path)
        {
            if (!File.Exists(path)) return string.Empty;
            return File.ReadAllText(path);
        }

        public static void WriteTextToFile(string path, string text, bool append)
        {
            // With append false the file is created or truncated; disposing the writer flushes the
            // text and closes the file before returning.
            using (StreamWriter writer = new StreamWriter(path, append))
            {
                writer.Write(text);
            }
        }

        public static void WriteBytesToFile(string path, byte[] data)
        {
            File.WriteAllBytes(path, data);
        }

        public static void CreateDirectory(string path)
        {
            // Creates any missing parent directories and does nothing when the directory already
            // exists.
            Directory.CreateDirectory(path);
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path)) File.Delete(path);
        }
    }
}
