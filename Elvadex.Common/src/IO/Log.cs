/*
 * Info and Error pass a level tag to Write, which appends "HH:mm:ss.fff LEVEL message" to that
 * day's log_yyyy-MM-dd.txt.
 */
using System;
using System.IO;

namespace Elvadex.Common.IO
{
    /// <summary>
    /// Appends timestamped lines to one text file per day in Paths.LogDir.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Serializes writes from threads in this process, so that lines are not mixed.
        /// </summary>
        private static readonly object LockObject = new object();

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void Error(string message, Exception ex)
        {
            // The exception's ToString, with its message and stack trace, goes on the following
            // lines.
            Write("ERROR", message + Environment.NewLine + ex);
        }

        private static void Write(string level, string message)
        {
            lock (LockObject)
            {
                // Called on every write; it has no effect when the folder already exists.
                Directory.CreateDirectory(Paths.LogDir);
                File.AppendAllText(Path.Combine(Paths.LogDir, "log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt"),
                    DateTime.Now.ToString("HH:mm:ss.fff") + " " + level + " " + message + Environment.NewLine);
            }
        }
    }
}
