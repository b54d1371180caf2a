/*
 * Shows one combined icon on items that match both the public-share and synced conditions, so
 * Explorer need not choose between them.
 */
namespace norvenor.DesktopApp.ShellExtension
{
    using SharpShell.Interop;
    using SharpShell.SharpIconOverlayHandler;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using norvenor.DesktopApp.ShellExtension.Properties;

    [ComVisible(true)]
    [Guid("B65909D1-57AF-41F5-AB94-BEB733F62B35")]
    class LandeVelIconOverlay_SyncedAndShared : LandeVelIconOverlayHandler
    {
        protected override bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes)
        {
            // The && chain stops at the first false, so wdsync is queried only for device files
            // already reported shared with the true flag.
            return sxm.IsDeviceFile(path, true)
                && share.IsSharedFile(path, true)
                && wdsync.CanShowOverlay(path)
                && wdsync.GetSyncStatus(path) == SyncStatus.Synced ;
        }

        protected override Icon GetOverlayIcon()
        {
            return Resources.Icon_SyncedAndShared;
        }

        protected override int GetPriority()
        {
            return 3; // change icon priority if overlayed
        }
    }
}
