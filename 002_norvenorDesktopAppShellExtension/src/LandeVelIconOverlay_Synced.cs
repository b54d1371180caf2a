/*
 * Shows the synced icon on items that wdsync accepts for overlays and whose sync status equals
 * Synced.
 */
namespace norvenor.DesktopApp.ShellExtension
{
    using SharpShell.Interop;
    using SharpShell.SharpIconOverlayHandler;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using norvenor.DesktopApp.ShellExtension.Properties;

    [ComVisible(true)]
    [Guid("C6C2397D-8238-4332-8935-86C39C7C165F")]
    class LandeVelIconOverlay_Synced : LandeVelIconOverlayHandler
    {
        protected override bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes)
        {
            return wdsync.CanShowOverlay(path)
                && wdsync.GetSyncStatus(path) == SyncStatus.Synced ;
        }

        protected override Icon GetOverlayIcon()
        {
            return Resources.Icon_Synced;
        }

        protected override int GetPriority()
        {
            // At 4 it loses to the combined synced-and-shared handler's 3, so a file that meets
            // both conditions shows only the combined icon.
            return 4; // change icon priority if overlayed
        }
    }
}
