/*
 * Wraps System.IO.File to read and write whole text or byte files, and helps with file names:
 * GetFreeFile finds an unused name by numbering, and RenameFile uses FixExtension so that the new
 * name keeps the old extension.
 */
using System.IO;

namespace Elvadex.Common.IO
{
    public static class FileIO
    {
        public static string ReadTextFromFile(string file)
        {
            return File.ReadAllText(file);
        }

        public static void WriteTextToFile(string file, string text, bool append)
        {
            // When append is true, the text goes at the end of the file, and the file is created
            // if it is absent.
            if (append)
                File.AppendAllText(file, text);
            else
                File.WriteAllText(file, text);
        }

        public static byte[] ReadBytesFromFile(string file)
        {
            return File.ReadAllBytes(file);
        }

        public static string GetFreeFile(string path, string name, string fileExtension)
        {
            // Tries "name.ext" first, then "name 1.ext", "name 2.ext" and so on; for example, if
            // "report.txt" and "report 1.txt" exist, the result is "report 2.txt".
            string file = Path.Combine(path, name + "." + fileExtension);
            int i = 1;
            while (File.Exists(file))
            {
                file = Path.Combine(path, string.Format("{0} {1}.{2}", name, i++, fileExtension));
            }

            return file;
        }

        /// <summary>
        /// Renames the file in its folder to newName, keeping its extension, and returns the new path.
        /// </summary>
        public static string RenameFile(string file, string newName)
        {
            // Path.GetExtension returns the extension with its dot, such as ".c11", and
            // FixExtension accepts that form.
            string newFile = Path.Combine(Path.GetDirectoryName(file), FixExtension(newName, Path.GetExtension(file)));
            File.Move(file, newFile);
            return newFile;
        }

        /// <summary>
        /// Returns name ending in "." + extension ("m1" and "c11" give "m1.c11").
        /// </summary>
        public static string FixExtension(string name, string extension)
        {
            // Leading dots are trimmed, so "c11" and ".c11" both give ".c11"; the case-insensitive
            // check keeps "M1.C11" as it is.
            extension = "." + extension.TrimStart('.');
            return name.EndsWith(extension, System.StringComparison.OrdinalIgnoreCase) ? name : name + extension;
        }
    }
}
