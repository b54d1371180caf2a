/*
 * Shows the syncing icon on items that wdsync accepts for overlays while their sync status is
 * Syncing.
 */
namespace norvenor.DesktopApp.ShellExtension
{
    using SharpShell.Interop;
    using SharpShell.SharpIconOverlayHandler;
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using norvenor.DesktopApp.ShellExtension.Properties;

    [ComVisible(true)]
    [Guid("4F8A325E-9DAF-44B8-A825-1A14DFA0FA78")]
    class LandeVelIconOverlay_Syncing : LandeVelIconOverlayHandler
    {
        protected override bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes)
        {
            return wdsync.CanShowOverlay(path)
                && wdsync.GetSyncStatus(path) == SyncStatus.Syncing ;
        }

        protected override Icon GetOverlayIcon()
        {
            return Resources.Icon_Syncing;
        }
        protected override int GetPriority()
        {
            // 1 is the lowest value among these handlers, so a shared file that is still syncing
            // shows the syncing icon rather than a share icon.
            return 1; // change icon priority if overlayed
        }
    }
}
