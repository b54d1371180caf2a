/*
 * Draws the private-share icon on device files that IsSharedFile accepts with its flag set to
 * false, where the public-share handler passes true.
 */
namespace norvenor.DesktopApp.ShellExtension
{
    using SharpShell.Interop;
    using SharpShell.SharpIconOverlayHandler;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using norvenor.DesktopApp.ShellExtension.Properties;

    [ComVisible(true)]
    [Guid("E7B3BCF9-0386-4B5F-AE6A-91B9F1423973")]
    class LandeVelIconOverlay_PrivateShare : LandeVelIconOverlayHandler
    {
        protected override bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes)
        {
            // The && short-circuits, so the share lookup runs only for paths IsDeviceFile accepts.
            return sxm.IsDeviceFile(path, true)
                && share.IsSharedFile(path, false);
        }

        protected override Icon GetOverlayIcon()
        {
            return Resources.PrivateShareIcon;
        }

        protected override int GetPriority()
        {
            return 6; // change icon priority if overlayed
        }
    }
}
