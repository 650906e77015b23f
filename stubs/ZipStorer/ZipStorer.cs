// Stand-in for the ZipStorer library (Jaime Olivares' single-file zip class), which is not served as a package.
// Only the members the code calls (087 FileIO.unzip, 095 MeasurementModulePool.SaveMeasurement); the work is handed on
// to DotNetZip (Ionic.Zip). The namespace is the one both callers see (087 is in it, 095 imports it).
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;

namespace dotNETUtils
{
    public class ZipStorer : IDisposable
    {
        public enum Compression : ushort { Store = 0, Deflate = 8 }

        public struct ZipFileEntry
        {
            public string FilenameInZip;
        }

        private ZipFile zip;
        // Set for an archive made by Create; Close writes it there.
        private string createdFile;

        public static ZipStorer Create(string _filename, string _comment)
        {
            ZipFile zip = new ZipFile();
            zip.Comment = _comment;
            return new ZipStorer { zip = zip, createdFile = _filename };
        }

        public static ZipStorer Open(string _filename, FileAccess _access)
        {
            return new ZipStorer { zip = ZipFile.Read(_filename) };
        }

        /// <summary>
        /// The stream is read when Close writes the archive, so it must stay open until then.
        /// </summary>
        public void AddStream(Compression _method, string _filenameInZip, Stream _source, DateTime _modTime, string _comment)
        {
            ZipEntry entry = zip.AddEntry(_filenameInZip, _source);
            entry.CompressionMethod = _method == Compression.Deflate ? CompressionMethod.Deflate : CompressionMethod.None;
            entry.LastModified = _modTime;
            entry.Comment = _comment;
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            List<ZipFileEntry> result = new List<ZipFileEntry>();
            foreach (ZipEntry entry in zip.Entries)
            {
                result.Add(new ZipFileEntry { FilenameInZip = entry.FileName });
            }
            return result;
        }

        /// <summary>
        /// As ZipStorer: the parent folder is created, and a target that is a folder is left alone.
        /// </summary>
        public bool ExtractFile(ZipFileEntry _zfe, string _filename)
        {
            string path = Path.GetDirectoryName(_filename);
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                Directory.CreateDirectory(path);
            if (Directory.Exists(_filename))
                return true;

            using (FileStream output = new FileStream(_filename, FileMode.Create, FileAccess.Write))
            {
                zip[_zfe.FilenameInZip].Extract(output);
            }
            return true;
        }

        public void Close()
        {
            if (zip == null) return;
            if (createdFile != null)
                zip.Save(createdFile);
            zip.Dispose();
            zip = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
