// Stand-in for Windows Explorer's part in showing icon overlays: loads an overlay extension,
// creates each COM-visible overlay handler and, for every path, asks them IsMemberOf in priority
// order (lowest number first); the first member's overlay is shown, printed with its icon file.
// Not Explorer.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using SharpShell.Interop;

namespace Stubs.Explorer
{
    public static class Program
    {
        /// <summary>Explorer.exe EXTENSION.dll [PATH...]; with no path, reads one path a line from standard input.</summary>
        static void Main(string[] args)
        {
            var handlers = LoadOverlayHandlers(args[0]);
            var paths = args.Length > 1 ? args.Skip(1) : ReadLines();
            foreach (var path in paths)
            {
                Console.WriteLine(path + " -> " + ShownOverlay(handlers, path));
                Console.Out.Flush();
            }
        }

        static System.Collections.Generic.IEnumerable<string> ReadLines()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                yield return line;
        }

        static IShellIconOverlayIdentifier[] LoadOverlayHandlers(string extension)
        {
            // As for a COM server registered with its code base, the extension's own folder
            // serves its dependencies.
            var folder = Path.GetDirectoryName(Path.GetFullPath(extension));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                var file = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            return Assembly.LoadFrom(extension).GetTypes()
                .Where(t => !t.IsAbstract && typeof(IShellIconOverlayIdentifier).IsAssignableFrom(t)
                    && t.GetCustomAttributes(typeof(ComVisibleAttribute), false).Cast<ComVisibleAttribute>().Any(a => a.Value))
                .Select(t => (IShellIconOverlayIdentifier)Activator.CreateInstance(t, true))
                .OrderBy(Priority)
                .ToArray();
        }

        static int Priority(IShellIconOverlayIdentifier handler)
        {
            int priority;
            handler.GetPriority(out priority);
            return priority;
        }

        /// <summary>"HandlerName ICONFILE" for the overlay shown on the path, or "none".</summary>
        static string ShownOverlay(IShellIconOverlayIdentifier[] handlers, string path)
        {
            var attributes = Directory.Exists(path) ? FILE_ATTRIBUTE.FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE.FILE_ATTRIBUTE_NORMAL;
            var shown = handlers.FirstOrDefault(h => h.IsMemberOf(path, attributes) == 0);
            if (shown == null)
                return "none";
            string iconFile;
            int iconIndex;
            shown.GetOverlayInfo(out iconFile, out iconIndex);
            return shown.GetType().Name + " " + iconFile;
        }
    }
}
