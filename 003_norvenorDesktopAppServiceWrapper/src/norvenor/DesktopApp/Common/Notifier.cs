/*
 * Tells the Windows shell that items have changed so Explorer views refresh. It reports either one
 * path, with the change marked recursive, or the My Computer folder, which is located through its
 * CSIDL.
 */
using System;
using System.Runtime.InteropServices;

namespace norvenor.DesktopApp.Common
{
    public class Notifier
    {
        public static void NotifyShellChange(String path)
        {
            // The path is copied into unmanaged memory as a UTF-16 string, matching the
            // SHCNF_PATHW flag, and freed once SHChangeNotify returns.
            IntPtr pidl = Marshal.StringToHGlobalUni(path);
            NativeMethods.SHChangeNotify(HChangeNotifyEventID.SHCNE_UPDATEITEM, HChangeNotifyFlags.SHCNF_PATHW | HChangeNotifyFlags.SHCNF_NOTIFYRECURSIVE, pidl, IntPtr.Zero);
            Marshal.FreeHGlobal(pidl);
        }
        
        public static void NotifyMyComputerChanged()
        {
            UInt32 CSIDL_DRIVES = 0x0011;
            IntPtr pidl_mycomp = IntPtr.Zero;

            NativeMethods.SHGetFolderLocation(IntPtr.Zero, CSIDL_DRIVES, IntPtr.Zero, 0, out pidl_mycomp);
            NativeMethods.SHChangeNotify(HChangeNotifyEventID.SHCNE_UPDATEDIR, HChangeNotifyFlags.SHCNF_IDLIST, pidl_mycomp, IntPtr.Zero);
            // The shell allocates the ID list with the COM allocator, and the caller frees it.
            Marshal.FreeCoTaskMem(pidl_mycomp);
        }
    }
}
