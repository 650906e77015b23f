/*
 * Answers small questions about the running machine: whether a process for an executable is alive,
 * and the current Windows user's login and display names.
 */
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Security.Principal;

namespace dotNETUtils
{
    public static class SystemTools
    {
        public static bool IsProcessRunning(string applicationExecutable)
        {
            Process.GetProcesses();
            // Matches by file name without folder or extension, so C:\apps\tool.exe looks for
            // tool. Returns true if any match has not exited, and false when none is found.
            Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(applicationExecutable));

            bool isExited = true;

            foreach (Process p in processes)
            {
                isExited &= p.HasExited;
            }

            return !isExited;
        }
        
        public static string GetUserLoginName()
        {
            return WindowsIdentity.GetCurrent().Name;
        }
        
        public static string GetUserDisplayName()
        {
            return UserPrincipal.Current.GivenName + " " + UserPrincipal.Current.Surname;
        }
    }
}
