namespace norvenor.DesktopApp.ShellExtension
{
    public enum SyncStatus
    {
        SyncUnknown,
        Synced,
        Syncing,
        SyncFailed
    }
}
