using System;
using System.Linq;

namespace norvenor.DesktopApp.ShellExtension
{
    /// <summary>
    /// Answers the sync state of files from the wdsync service: the sync folders of this system
    /// (kept with Cache) and each file's status.
    /// </summary>
    class WDSyncManager
    {
        const string FOLDERS_CACHE_KEY = "SyncFolders";

        static readonly WDSyncManager instance = new WDSyncManager();

        public static WDSyncManager GetInstance()
        {
            return instance;
        }

        public bool CanShowOverlay(string path)
        {
            var folders = Cache.Get(FOLDERS_CACHE_KEY) as Folder[];
            if (folders == null)
            {
                var identifier = new RemoteSyncFolderIdentifier() { SystemID = WDSystemIdentifier.Identifier };
                folders = ServiceRequest.Send<Folder[]>("POST", ServiceRequest.BaseUrl(ServiceRequest.SyncDataDir),
                    "/v1/folders", ServiceRequest.ToJson(identifier));
                if (folders == null)
                    return false;
                Cache.Add(FOLDERS_CACHE_KEY, folders);
            }

            return folders.Any(f => IsInFolder(path, f.SrcPath) || IsInFolder(path, f.DstPath));
        }

        public SyncStatus GetSyncStatus(string path)
        {
            var status = ServiceRequest.Send<FileStatus>("POST", ServiceRequest.BaseUrl(ServiceRequest.SyncDataDir),
                "/v1/status", ServiceRequest.ToJson(new FileStatus() { File = path }));
            return status == null ? SyncStatus.SyncUnknown : status.Status;
        }

        private static bool IsInFolder(string path, string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return false;

            var root = folder.TrimEnd('\\', '/');
            return path.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                && (path.Length == root.Length || path[root.Length] == '\\' || path[root.Length] == '/');
        }
    }
}
