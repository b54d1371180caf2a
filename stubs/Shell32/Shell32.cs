// Stand-in for the shell's automation library (Shell32), which a Windows build takes from a COM
// reference: only the types and members that the desktop app's Shortcut class calls. There is no
// shell behind it here; Shortcut reaches the real objects through the "Shell.Application" ProgID.
using System.Collections;

namespace Shell32
{
    public interface Folder
    {
        FolderItems Items();
        FolderItem ParseName(string bName);
    }

    public interface FolderItems : IEnumerable
    {
    }

    public interface FolderItem
    {
        string Name { get; }
        string Path { get; }
        object GetLink { get; }
        FolderItemVerbs Verbs();
    }

    public interface FolderItemVerbs : IEnumerable
    {
    }

    public interface FolderItemVerb
    {
        string Name { get; }
        void DoIt();
    }

    public interface ShellLinkObject
    {
        string Description { get; }
        FolderItem Target { get; }
    }

    public class ShellClass
    {
    }
}
