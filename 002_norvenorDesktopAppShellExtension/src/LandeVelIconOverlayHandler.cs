/*
 * Gives the overlay handlers access to the managers they query; each property calls GetInstance on
 * every read instead of storing the result in a field.
 */
namespace norvenor.DesktopApp.ShellExtension
{
    using SharpShell.SharpIconOverlayHandler;

    abstract class LandeVelIconOverlayHandler : SharpIconOverlayHandler
    {
        protected ShellExtensionManager sxm {
            get {
                return ShellExtensionManager.GetInstance();
            }
        }

        protected ShareManager share {
            get {
                return ShareManager.GetInstance();
            }
        }

        protected WDSyncManager wdsync {
            get {
                return WDSyncManager.GetInstance();
            }
        }

    }
}
