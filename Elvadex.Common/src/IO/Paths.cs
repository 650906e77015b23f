/*
 * Each property builds its path when it is read, from the program's base folder or from the user's
 * application-data folder plus Globals.ApplicationName; the properties only build paths and create
 * no folders.
 */
using System;
using System.IO;

namespace Elvadex.Common.IO
{
    /// <summary>
    /// The program's folders and files: plug-ins and shipped data beside the program, user files
    /// in the user's application-data folder.
    /// </summary>
    public static class Paths
    {
        /// <summary>
        /// AppDomain BaseDirectory is the folder that the running program was loaded from.
        /// </summary>
        private static string ProgramDir => AppDomain.CurrentDomain.BaseDirectory;

        public static string DriversPath => Path.Combine(ProgramDir, "drivers");

        public static string LegacyDriversPath => Path.Combine(ProgramDir, "legacydrivers");

        public static string ModulesPath => Path.Combine(ProgramDir, "measurement");

        public static string DataPath => Path.Combine(ProgramDir, "data");

        public static string MeasurementFinishedWav => Path.Combine(ProgramDir, "sounds", "measurementfinished.wav");

        /// <summary>
        /// SpecialFolder.ApplicationData is the user's roaming application-data folder.
        /// </summary>
        public static string ApplicationDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Globals.ApplicationName);

        /// <summary>
        /// Log.Write creates this folder before each append.
        /// </summary>
        public static string LogDir => Path.Combine(ApplicationDataPath, "logs");

        public static string TemplatesPath => Path.Combine(ApplicationDataPath, "templates");

        public static string SessionFile => Path.Combine(ApplicationDataPath, "session.xml");

        public static string OrderManagementSessionFile => Path.Combine(ApplicationDataPath, "ordermanagement.xml");
    }
}
