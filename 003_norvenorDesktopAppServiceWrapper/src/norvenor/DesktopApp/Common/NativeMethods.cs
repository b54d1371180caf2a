using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace norvenor.DesktopApp.Common
{
    /// <summary>
    /// Shell change events (SHChangeNotify's wEventId), only those the app sends.
    /// </summary>
    [Flags]
    public enum HChangeNotifyEventID : int
    {
        SHCNE_UPDATEDIR = 0x00001000,
        SHCNE_UPDATEITEM = 0x00002000
    }

    /// <summary>
    /// SHChangeNotify's uFlags: how the items are passed.
    /// </summary>
    [Flags]
    public enum HChangeNotifyFlags : uint
    {
        SHCNF_IDLIST = 0x0000,
        SHCNF_PATHW = 0x0005,
        SHCNF_NOTIFYRECURSIVE = 0x10000
    }

    public static class NativeMethods
    {
        [DllImport("shell32.dll")]
        public static extern void SHChangeNotify(HChangeNotifyEventID wEventId, HChangeNotifyFlags uFlags, IntPtr dwItem1, IntPtr dwItem2);

        [DllImport("shell32.dll")]
        public static extern int SHGetFolderLocation(IntPtr hwndOwner, uint nFolder, IntPtr hToken, uint dwReserved, out IntPtr ppidl);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AttachConsole(uint dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool FreeConsole();

        [DllImport("kernel32.dll")]
        static extern bool SetConsoleCtrlHandler(IntPtr handlerRoutine, bool add);

        [DllImport("kernel32.dll")]
        static extern bool GenerateConsoleCtrlEvent(uint dwCtrlEvent, uint dwProcessGroupId);

        const uint CTRL_C_EVENT = 0;

        /// <summary>
        /// Asks a console process to stop as Ctrl+C would: attaches to its console, ignores the
        /// signal here while sending it, and waits a moment for the process to exit.
        /// </summary>
        public static void SendCtrlCSignal(Process process)
        {
            if (!AttachConsole((uint)process.Id))
                return;
            SetConsoleCtrlHandler(IntPtr.Zero, true);
            try
            {
                if (GenerateConsoleCtrlEvent(CTRL_C_EVENT, 0))
                    process.WaitForExit(5000);
            }
            finally
            {
                FreeConsole();
                SetConsoleCtrlHandler(IntPtr.Zero, false);
            }
        }
    }
}
