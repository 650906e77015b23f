/*
 * Holds application-wide settings and the build number. The static constructor reads the build
 * number when the class is first used. A build of 0 puts the application in development mode. That
 * value also results from a missing file, no matching line or a read error.
 */
using Elvadex.Common.Exceptions;
using Elvadex.Common.IO;
using System;
using System.IO;

namespace Elvadex.Common
{
    public static class Globals
    {
        public static string ApplicationName = "Daltalix 11";
        public static bool ApplicationDevelopmentMode { get { return ApplicationBuild == 0; } }
        public static int ApplicationBuild = 0;
        public static string CompanyWebLink = "testing-company.example";
        public static string CompanyEmail = "support@testing-company.example";
        public static string CompanyName = "Example Testing Company";

        public static FileOpenPaths FileOpenPaths = new FileOpenPaths();

        /// <summary>
        /// A new value for each process, created on first use of the class.
        /// </summary>
        public static readonly Guid Guid = Guid.NewGuid();
        
        public static string FrequencyUnit;


        static Globals()
        {
            // Runs after the field initializers, so it replaces their 0.
            ApplicationBuild = ReadBuildNumber();
        }

        public static int ReadBuildNumber()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "build.number");
            if (File.Exists(path))
            {
                try
                {
                    string[] lines = File.ReadAllLines(path);

                    foreach (string line in lines)
                    {
                        // The first line starting with "build.number" is used; later lines are
                        // ignored.
                        if (line.StartsWith("build.number"))
                        {
                            return int.Parse(Utils.GetPropertyValue(line));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is shown and logged, then 0 is returned.
                    ApplicationMessageHandler.ShowError("Error reading build number file " + path + " -> " + ex.Message);
                }
            }

            return 0;
        }
    }
}
