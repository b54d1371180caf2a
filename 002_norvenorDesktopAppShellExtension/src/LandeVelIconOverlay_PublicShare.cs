/*
 * Draws the shared icon on device files that IsSharedFile accepts with its flag set to true.
 */
namespace norvenor.DesktopApp.ShellExtension
{
    using SharpShell.Interop;
    using SharpShell.SharpIconOverlayHandler;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using norvenor.DesktopApp.ShellExtension.Properties;

    [ComVisible(true)]
    [Guid("564EA121-D9DA-485D-82C2-C2ED7BFCCEAD")]
    class LandeVelIconOverlay_PublicShare : LandeVelIconOverlayHandler
    {
        protected override bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes)
        {
            return sxm.IsDeviceFile(path, true)
                && share.IsSharedFile(path, true);
        }

        protected override Icon GetOverlayIcon()
        {
            return Resources.Icon_Shared;
        }

        protected override int GetPriority()
        {
            // Explorer favours lower numbers when overlays clash: a synced, shared file also
            // matches the priority 3 combined handler, which wins over this 7.
            return 7; // change icon priority if overlayed
        }
    }
}
