/*
 * Imports user32's SetForegroundWindow to bring the window with the given handle to the front.
 */
using System;
using System.Runtime.InteropServices;

namespace dotNETUtils
{
    public static class UITools
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
