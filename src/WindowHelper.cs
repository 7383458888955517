/*
 * Brings another process's main window to the front through User32. It restores the window first
 * if it is minimized, because SetForegroundWindow by itself does not restore a minimized window.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace ZendeZo
{
    public static class WindowHelper
    {
        private const int SW_RESTORE = 9;

        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr handle);

        [DllImport("User32.dll")]
        static extern bool ShowWindow(IntPtr handle, int nCmdShow);

        [DllImport("User32.dll")]
        static extern bool IsIconic(IntPtr handle);

        public static void BringProcessToFront(Process process)
        {
            IntPtr handle = process.MainWindowHandle;
            // SW_RESTORE brings a minimized window back to its previous size and position.
            if (IsIconic(handle))
            {
                ShowWindow(handle, SW_RESTORE);
            }

            SetForegroundWindow(handle);
        }
    }
}
