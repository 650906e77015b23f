/*
 * Bundles the text log files and the given measurement files into one zip, saved to a path chosen
 * in a save dialog. Only *.txt files directly in Paths.LogDir are collected. That search runs
 * before the dialog and outside the try, so its exceptions reach the caller.
 */
using Elvadex.Common.IO;
using Ionic.Zip;
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;

namespace Elvadex.Common
{
    public class ErrorReporting
    {
        public void CreateErrorReport(string[] measurementFiles)
        {
            string _searchpattern = "*.txt";
            string[] logFiles = Directory.GetFiles(Paths.LogDir, _searchpattern);

            // Log files come first, then the measurement files in the given order.
            string[] files = new string[logFiles.Length + measurementFiles.Length];

            Array.Copy(logFiles, 0, files, 0, logFiles.Length);
            Array.Copy(measurementFiles, 0, files, logFiles.Length, measurementFiles.Length);

            SaveFileDialog saveDlg = new SaveFileDialog();
            saveDlg.Filter = "*.*|*.*";
            saveDlg.OverwritePrompt = true;
            saveDlg.FileName = "ErrorReport";
            if (saveDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string errorReportPath = saveDlg.FileName;

                try
                {
                    using (ZipFile zipFile = new ZipFile())
                    {
                        foreach (string file in files)
                        {
                            // Entries are named by bare file name, so two files with the same name
                            // in different folders collide, and that failure is reported by the
                            // catch.
                            zipFile.AddEntry(Path.GetFileName(file), FileIO.ReadBytesFromFile(file));
                        }
                        zipFile.Save(errorReportPath);
                    }
                    ApplicationMessageHandler.ShowMessage("Error report successfully created, please send saved error report file to\n" + Globals.CompanyEmail, "");
                }
                catch (Exception ex)
                {
                    // A failure in reading or saving is shown and logged through
                    // ApplicationMessageHandler.
                    ApplicationMessageHandler.ShowError($"Error report creation failed.\n{ex.Message}", ex);
                }
            }
        }
    }
}
