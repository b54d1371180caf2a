namespace norvenor.DesktopApp.ServiceWrapper.Delegates.Handlers
{
    public delegate void DeviceMountEventHandler(string driveLetter);

    public delegate void UserLoginEventHandler();

    public delegate void UserLogoutEventHandler();
}
