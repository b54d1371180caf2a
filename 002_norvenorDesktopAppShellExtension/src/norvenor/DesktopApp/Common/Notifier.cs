/*
 * Asks Explorer to refresh either one path or the Computer folder through shell change
 * notifications.
 */
namespace norvenor.DesktopApp.Common
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    ///		Notify explorer to update
    /// </summary>
    public class Notifier
    {
        /// <summary>
        ///		Notify file changed
        /// </summary>
        static public void NotifyShellChange(string path)
        {
            // SHCNF_PATHW makes the item a UTF-16 string pointer, hence the copy to unmanaged
            // memory.
            IntPtr ptr = Marshal.StringToHGlobalUni(path);
            try
            {
                NativeMethods.SHChangeNotify(
                    HChangeNotifyEventID.SHCNE_UPDATEITEM,
                    HChangeNotifyFlags.SHCNF_PATHW | HChangeNotifyFlags.SHCNF_NOTIFYRECURSIVE,
                    ptr,
                    IntPtr.Zero);
            }
            finally
            {
                // Released in finally even if the notify call throws.
                Marshal.FreeHGlobal(ptr);
            }
        }
        /// <summary>
        ///		Notify my computer changed
        /// </summary>
        static public void NotifyMyComputerChanged()
        {
            UInt32 CSIDL_DRIVES = 0x0011;
            IntPtr pidl = IntPtr.Zero;
            // CSIDL_DRIVES is the Computer folder; the shell returns its item ID list from the COM
            // task allocator, hence FreeCoTaskMem below.
            NativeMethods.SHGetFolderLocation(IntPtr.Zero, CSIDL_DRIVES, IntPtr.Zero, 0, out pidl);
            try
            {
                NativeMethods.SHChangeNotify(HChangeNotifyEventID.SHCNE_UPDATEDIR, HChangeNotifyFlags.SHCNF_IDLIST, pidl, IntPtr.Zero);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pidl);
            }
        }
    }
}
