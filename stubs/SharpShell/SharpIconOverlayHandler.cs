// Stand-in for the SharpShell library, which no package registry here serves: the overlay handler
// base class with the members the extension overrides, and the calls Explorer makes on an icon
// overlay identifier. Written from its callers; not the library itself.
using System;
using System.Drawing;
using System.IO;
using SharpShell.Interop;

namespace SharpShell.Interop
{
    [Flags]
    public enum FILE_ATTRIBUTE : uint
    {
        FILE_ATTRIBUTE_READONLY = 0x1,
        FILE_ATTRIBUTE_HIDDEN = 0x2,
        FILE_ATTRIBUTE_SYSTEM = 0x4,
        FILE_ATTRIBUTE_DIRECTORY = 0x10,
        FILE_ATTRIBUTE_ARCHIVE = 0x20,
        FILE_ATTRIBUTE_NORMAL = 0x80
    }

    /// <summary>What Explorer asks of an icon overlay handler; results are HRESULTs (0 S_OK, 1 S_FALSE).</summary>
    public interface IShellIconOverlayIdentifier
    {
        int IsMemberOf(string path, FILE_ATTRIBUTE attributes);
        int GetOverlayInfo(out string iconFile, out int iconIndex);
        int GetPriority(out int priority);
    }
}

namespace SharpShell.SharpIconOverlayHandler
{
    public abstract class SharpIconOverlayHandler : IShellIconOverlayIdentifier
    {
        const int S_OK = 0, S_FALSE = 1;

        protected abstract bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes);

        protected abstract Icon GetOverlayIcon();

        protected abstract int GetPriority();

        int IShellIconOverlayIdentifier.IsMemberOf(string path, FILE_ATTRIBUTE attributes)
        {
            // The shell must outlive a handler: an exception counts as not a member.
            try
            {
                return CanShowOverlay(path, attributes) ? S_OK : S_FALSE;
            }
            catch (Exception)
            {
                return S_FALSE;
            }
        }

        int IShellIconOverlayIdentifier.GetOverlayInfo(out string iconFile, out int iconIndex)
        {
            iconFile = Path.Combine(Path.GetTempPath(), GetType().FullName + ".ico");
            iconIndex = 0;
            using (var stream = File.Create(iconFile))
                GetOverlayIcon().Save(stream);
            return S_OK;
        }

        int IShellIconOverlayIdentifier.GetPriority(out int priority)
        {
            priority = GetPriority();
            return S_OK;
        }
    }
}
