using System;
using System.IO;
using Microsoft.Win32;

namespace norvenor.DesktopApp.ShellExtension
{
    /// <summary>
    /// Tells which files lie on a device drive: a mapped network drive of a known device type.
    /// </summary>
    class ShellExtensionManager
    {
        static readonly ShellExtensionManager instance = new ShellExtensionManager();

        public static ShellExtensionManager GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// The uncached source of Cache.GetDriveType.
        /// </summary>
        public static DriveType GetDriveType(string driveLetter)
        {
            return Cache.GetDriveInfo(driveLetter).DriveType;
        }

        public bool IsDeviceFile(string path, bool useCache)
        {
            if (string.IsNullOrEmpty(path) || path.Length < 2 || path[1] != ':')
                return false;

            var driveLetter = path.Substring(0, 1);
            var driveType = useCache ? Cache.GetDriveType(driveLetter) : GetDriveType(driveLetter);
            if (driveType != DriveType.Network)
                return false;

            var device = new RemoteDevice() { DriveLetter = driveLetter, ProviderName = GetRemoteName(driveLetter) };
            return device.Type != DeviceType.Unknown;
        }

        /// <summary>
        /// The remote name of a mapped drive, as Windows keeps it under HKCU\Network\letter.
        /// </summary>
        private static string GetRemoteName(string driveLetter)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(@"Network\" + driveLetter))
            {
                return key == null ? null : Convert.ToString(key.GetValue("RemotePath"));
            }
        }
    }
}
