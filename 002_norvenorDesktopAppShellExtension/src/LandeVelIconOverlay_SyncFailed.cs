/*
 * Shows the error icon on items that wdsync accepts for overlays and reports with status
 * SyncFailed; CanShowOverlay is checked first, so GetSyncStatus is never called for rejected
 * paths.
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
    [Guid("0176BDDE-B59A-4A1E-808B-CAD461415CCA")]
    class LandeVelIconOverlay_SyncFailed : LandeVelIconOverlayHandler
    {
        protected override bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes)
        {
            return wdsync.CanShowOverlay(path)
                && wdsync.GetSyncStatus(path) == SyncStatus.SyncFailed ;
        }

        protected override Icon GetOverlayIcon()
        {
            return Resources.Icon_Error;
        }

        protected override int GetPriority()
        {
            // At 2 it yields only to the Syncing overlay's 1.
            return 2; // change icon priority if overlayed
        }
    }
}
