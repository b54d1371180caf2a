namespace norvenor.DesktopApp.ShellExtension
{
    public enum DeviceType
    {
        Unknown,
        Monarch,
        Pelican,
        Yoda,
        YodaPlus,
        WDCloud
    }
}
