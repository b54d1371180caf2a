using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace norvenor.DesktopApp.ShellExtension
{
    /// <summary>
    /// Answers whether a file is shared, from its folder's shared-file list that the mivero
    /// service gives; the list is kept with Cache.
    /// </summary>
    class ShareManager
    {
        const string RELOAD_KEY = @"Software\ObsaVio\DesktopApp";
        const string RELOAD_VALUE = "shareReloadPath";

        static readonly ShareManager instance = new ShareManager();

        public static ShareManager GetInstance()
        {
            return instance;
        }

        public bool IsSharedFile(string path, bool isPublic)
        {
            var folder = Path.GetDirectoryName(path);
            var name = Path.GetFileName(path);
            var cacheKey = "SharedFiles_" + folder;

            if (IsReloadRequested(path, folder))
                Cache.Remove(cacheKey);

            var sharedFiles = Cache.Get(cacheKey) as SharedFiles;
            if (sharedFiles == null)
            {
                sharedFiles = ServiceRequest.Send<SharedFiles>("GET", ServiceRequest.BaseUrl(ServiceRequest.MiveroDataDir),
                    "/mivero/v1/shares?folder=" + Uri.EscapeDataString(folder), "");
                if (sharedFiles == null)
                    return false;
                Cache.Add(cacheKey, sharedFiles);
            }

            return sharedFiles.Files != null
                && sharedFiles.Files.Any(f => f.Name == name && f.PubliclyShared == isPublic);
        }

        /// <summary>
        /// The desktop app's share window names a changed file in shareReloadPath; when it names
        /// this file or its folder, the value is cleared and the list is fetched again.
        /// </summary>
        private static bool IsReloadRequested(string path, string folder)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RELOAD_KEY, true))
            {
                var reloadPath = key == null ? null : key.GetValue(RELOAD_VALUE) as string;
                if (reloadPath != path && reloadPath != folder)
                    return false;

                key.DeleteValue(RELOAD_VALUE, false);
                return true;
            }
        }
    }
}
