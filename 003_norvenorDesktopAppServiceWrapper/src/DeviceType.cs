namespace norvenor.DesktopApp.ServiceWrapper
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
