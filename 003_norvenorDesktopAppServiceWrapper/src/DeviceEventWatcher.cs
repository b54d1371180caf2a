/*
 * Turns WMI notices about network drives into Desktop and Links shortcuts for the volumes recorded
 * under the current user's MountPoints2 registry key, and removes those shortcuts when their
 * drives go away. Start clears stale shortcuts and then subscribes two WMI watchers. A mount event
 * does not read the event data: it rescans every matching MountPoints2 subkey, resolves each one's
 * drive letter and hands it to Shortcut. An unmount event rescans and deletes the shortcuts whose
 * drive letter no longer resolves. MIVEROProcess.MIVERO_CONFIG.USE_WEBDAV decides, on each call,
 * whether keys are matched as FUSE or WebDAV paths, and volumeLabelMap lets
 * NotifyShortcutChangeEvent rename shortcuts after a label change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading;
using norvenor.DesktopApp.Common;
using norvenor.DesktopApp.ServiceWrapper.Delegates.Handlers;

namespace norvenor.DesktopApp.ServiceWrapper
{
    /// <summary>
    /// Label and device type last seen for one MountPoints2 subkey. The label is also the
    /// shortcut's file name, so a rename has to start from it.
    /// </summary>
    struct ShortcutDetails {
        public string volumeLabel;
        public DeviceType deviceType;
    };

    class DeviceEventWatcher
    {
        /// <summary>
        /// Explorer's per-user record of mounted volumes. Each subkey name is the volume's path
        /// with its separators written as '#', which is why the prefixes below swap '\' or '/' for
        /// '#' before matching.
        /// </summary>
        private const string KEY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2";
        private ManagementEventWatcher mountWatcher;
        private ManagementEventWatcher unmountWatcher;
        public DeviceMountEventHandler OnDeviceMounted;
        /// <summary>
        /// Keyed by the raw subkey name. Every mount scan writes it, and only
        /// NotifyShortcutChangeEvent reads it, because it needs the previous label to find the file
        /// to rename.
        /// </summary>
        private Dictionary<string, ShortcutDetails> volumeLabelMap = new Dictionary<string, ShortcutDetails>();
        /// <summary>
        /// Static, so it serializes mount handling and label-change handling across all instances,
        /// since WMI raises EventArrived on its own threads.
        /// </summary>
        private static Mutex mutDeviceChange = new Mutex();

        public void Start()
        {
            // To remove leftover shortcuts
            RemoveAllShortcuts();

            // Capture device mount events
            Logger.GetLogger().Info("DeviceEventWatcher: Starting...");
            // WITHIN 10 makes WMI poll for new logical disks every 10 seconds, so a mount may be
            // noticed up to that long after it happens. DriveType=4 limits events to network
            // drives.
            string scope = @"\\.\root\CIMV2";
            string query = "SELECT * FROM __InstanceCreationEvent WITHIN 10 " +
                "WHERE TargetInstance ISA 'Win32_LogicalDisk' AND TargetInstance.DriveType=4";
            mountWatcher = new ManagementEventWatcher(scope, query);
            mountWatcher.EventArrived += new EventArrivedEventHandler(HandleDeviceMountedEvent);
            mountWatcher.Start();

            // Capture device unmount events
            query = "SELECT * FROM __InstanceDeletionEvent WITHIN 10 " +
                "WHERE TargetInstance ISA 'Win32_LogicalDisk' AND TargetInstance.DriveType=4";
            unmountWatcher = new ManagementEventWatcher(scope, query);
            unmountWatcher.EventArrived += new EventArrivedEventHandler(HandleDeviceUnmountEvent);
            unmountWatcher.Start();

            Logger.GetLogger().Info("DeviceEventWatcher: Started");
        }

        /// <summary>
        /// Shortcuts are removed before the watchers stop. As in Start, only the shortcuts whose
        /// subkey no longer resolves to a drive letter are deleted.
        /// </summary>
        public void Stop()
        {
            RemoveAllShortcuts();
            try
            {
                Logger.GetLogger().Info("DeviceEventWatcher: Stopping...");
                mountWatcher.Stop();
                unmountWatcher.Stop();
                Logger.GetLogger().Info("DeviceEventWatcher: Stopped.");
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Error(ex, "Error stopping DeviceEventWatcher.");
            }
        }

        private void HandleDeviceMountedEvent(object sender, EventArrivedEventArgs e)
        {
            // Mount handling and label-change handling take the same mutex, so volumeLabelMap and
            // the shortcut files are never changed by both at once. It is released even when
            // handling throws.
            mutDeviceChange.WaitOne();
            try
            {
                if (MIVEROProcess.MIVERO_CONFIG.USE_WEBDAV)
                {
                    HandleWebDavDeviceMountedEvent(sender, e);
                }
                else
                {
                    HandleFuseDeviceMountedEvent(sender, e);
                }
            }
            finally
            {
                mutDeviceChange.ReleaseMutex();
            }
        }

        /// <summary>
        /// Scans every subkey that starts, case-insensitively, with the FUSE prefix, and takes
        /// label and icon from Explorer's _LabelFromReg and _IconFromReg values. Example: a subkey
        /// ending "#Photos" with no _LabelFromReg gets the label "Photos", and a missing
        /// _IconFromReg becomes "unknown", which selects icon 1 and DeviceType.Unknown.
        /// </summary>
        private void HandleFuseDeviceMountedEvent(object sender, EventArrivedEventArgs e)
        {
            string scope = MIVEROProcess.FUSE_PREFIX.Replace(@"\", "#");
            RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY_PATH, true);
            string[] subkeys = key.GetSubKeyNames();
            foreach (string subkey in subkeys)
            {
                if (subkey.StartsWith(scope, true, null))
                {
                    RegistryKey subkeyKey = key.OpenSubKey(subkey);
                    if (subkeyKey != null)
                    {
                        string volumeLabel = Convert.ToString(subkeyKey.GetValue("_LabelFromReg"));
                        if (String.IsNullOrEmpty(volumeLabel))
                        {
                            volumeLabel = subkey.Split('#').Last();
                        }
                        string iconType = Convert.ToString(subkeyKey.GetValue("_IconFromReg"));
                        subkeyKey.Close();
                        if (String.IsNullOrEmpty(iconType))
                        {
                            iconType = "unknown";
                        }
                        string volumeIcon = GetVolumeIconPath(iconType);
                        HandleDeviceMountEvent(subkey, volumeLabel, volumeIcon, GetDeviceType(iconType));
                    }
                }
            }
            key.Close();
        }

        /// <summary>
        /// A WebDAV mount matches when its subkey contains the WebDAV prefix, "DavWWWRoot" and "@"
        /// plus the port read from the port file, so only mounts on the current port match. Unlike
        /// the FUSE path, a subkey is used only when both _LabelFromReg and _IconFromReg are set,
        /// and it gets an empty icon path, so Shortcut.Create sets no icon location.
        /// </summary>
        private void HandleWebDavDeviceMountedEvent(object sender, EventArrivedEventArgs e)
        {
            string scope = MIVEROProcess.WEBDAV_PREFIX.Replace("/", "#");
            string port = MIVEROProcess.ReadMiveroPortFromFile(MIVEROProcess.MIVERO_CONFIG.PORT_FILE).ToString();
            RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY_PATH, true);
            string[] subkeys = key.GetSubKeyNames();
            foreach (string subkey in subkeys)
            {
                if (subkey.Contains(scope) && subkey.Contains("DavWWWRoot") && subkey.Contains("@" + port))
                {
                    RegistryKey subkeyKey = key.OpenSubKey(subkey);
                    if (subkeyKey != null)
                    {
                        string volumeLabel = Convert.ToString(subkeyKey.GetValue("_LabelFromReg"));
                        string iconType = Convert.ToString(subkeyKey.GetValue("_IconFromReg"));
                        subkeyKey.Close();
                        if (!String.IsNullOrEmpty(volumeLabel) && !String.IsNullOrEmpty(iconType))
                        {
                            HandleDeviceMountEvent(subkey, volumeLabel, "", GetDeviceType(iconType));
                        }
                    }
                }
            }
            key.Close();
        }

        /// <summary>
        /// Label and type are recorded even when no drive letter is found, so a later label change
        /// can still be matched. OnDeviceMounted fires only when a letter was found, and it
        /// receives that single letter, e.g. "Z".
        /// </summary>
        private void HandleDeviceMountEvent(string path, string volumeLabel, String volumeIcon, DeviceType deviceType)
        {
            string driveLetter = CreateShortcuts(path, volumeLabel, volumeIcon);
            ShortcutDetails shortcutDetails;
            shortcutDetails.deviceType = deviceType;
            shortcutDetails.volumeLabel = volumeLabel;
            volumeLabelMap[path] = shortcutDetails;
            if (!string.IsNullOrEmpty(driveLetter) && OnDeviceMounted != null)
            {
                OnDeviceMounted(driveLetter);
            }
        }

        /// <summary>
        /// Builds a "file,index" icon location in this executable for Shortcut.Create to split. The
        /// index is the name's position in the list plus one, and unlisted names fall back to
        /// position 0. Example: "Yoda" lowercases to "yoda" at position 4, giving "&lt;exe
        /// path&gt;,5", while "mycloud" and "unknown" both give ",1".
        /// </summary>
        private string GetVolumeIconPath(String iconType)
        {
            var deviceNames = new string[] { "mycloud", "monarch", "pelican", "wdcloud", "yoda", "yodaplus"};
            int iconIndex = Array.IndexOf(deviceNames, iconType.ToLower());
            if (iconIndex == -1)
            {
                iconIndex = 0;
            }
            string appPath = Assembly.GetExecutingAssembly().Location;
            return appPath + "," + (iconIndex + 1);
        }

        /// <summary>
        /// The deletion event's data is not read. A rescan removes the shortcuts of every matching
        /// subkey whose drive letter can no longer be found and leaves the shortcuts of drives
        /// still mounted.
        /// </summary>
        private void HandleDeviceUnmountEvent(object sender, EventArrivedEventArgs e)
        {
            RemoveAllShortcuts();
        }

        /// <summary>
        /// Rescans FUSE subkeys only, looking for volume labels that changed. A rename happens only
        /// for a subkey already in volumeLabelMap whose current label differs from the stored one.
        /// Subkeys not yet seen are ignored until a mount scan adds them.
        /// </summary>
        public void NotifyShortcutChangeEvent()
        {
            mutDeviceChange.WaitOne();
            try
            {
                string scope = MIVEROProcess.FUSE_PREFIX.Replace(@"\", "#");
                RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY_PATH, true);
                string[] subkeys = key.GetSubKeyNames();
                foreach (string subkey in subkeys)
                {
                    if (subkey.StartsWith(scope, true, null))
                    {
                        RegistryKey subkeyKey = key.OpenSubKey(subkey);
                        if (subkeyKey != null)
                        {
                            //check for label change
                            string volumeLabel = Convert.ToString(subkeyKey.GetValue("_LabelFromReg"));
                            subkeyKey.Close();
                            if (String.IsNullOrEmpty(volumeLabel))
                            {
                                // As at mounting, the text after the last '#' is the label.
                                volumeLabel = subkey.Split('#').Last();
                            }
                            ShortcutDetails oldDetails;
                            if (volumeLabelMap.TryGetValue(subkey, out oldDetails) && oldDetails.volumeLabel != volumeLabel)
                            {                         
                                //parameters to rename only shortcut icons.
                                if (oldDetails.deviceType == DeviceType.Monarch || oldDetails.deviceType == DeviceType.Pelican 
                                    || oldDetails.deviceType == DeviceType.WDCloud || oldDetails.deviceType == DeviceType.Unknown)
                                {   
                                   // Files are renamed only for Monarch, Pelican, WDCloud and
                                   // Unknown devices, the same types CheckAndRemoveShortcut
                                   // deletes. The map still takes the new label for every type, so
                                   // the next comparison uses the current label.
                                   Shortcut.RenameOnDesktop( oldDetails.volumeLabel, volumeLabel);
                                   Shortcut.RenameOnFavorites( oldDetails.volumeLabel, volumeLabel);
                                }
                                // oldDetails is a struct copy, so it has to be written back into
                                // the map for the new label to stick.
                                oldDetails.volumeLabel = volumeLabel;
                                volumeLabelMap[subkey] = oldDetails;
                                Notifier.NotifyMyComputerChanged();
                            }
                        }
                    }
                }
                key.Close();
            }
            finally
            {
                mutDeviceChange.ReleaseMutex();
            }
        }

        /// <summary>
        /// Returns the drive letter, or an empty string when the subkey has no mapped drive, in
        /// which case nothing is created. Shortcuts target the drive root, e.g. "Z:\", and carry
        /// the normalized key path as their description. RemoveShortcuts later finds them by that
        /// exact description, so both sides must normalize the same way.
        /// </summary>
        private String CreateShortcuts(string path, string volumeLabel, string iconPath)
        {
            string driveLetter = FindDriveletter(path);
            if (string.IsNullOrEmpty(driveLetter))
            {
                return string.Empty;
            }
            path = NormalizeRegistryKeyPath(path);
            Shortcut.CreateOnDesktop(volumeLabel, driveLetter+ @":\", path, iconPath);
            Shortcut.CreateOnFavorites(volumeLabel, driveLetter+ @":\", path, iconPath);
            // Passes "Z:", which PinDriveToQuickAccess wraps in parentheses to match display names
            // in This PC.
            Shortcut.PinDriveToQuickAccess(driveLetter + ":");
            return driveLetter;
        }

        private void RemoveShortcuts(string path)
        {
            path = NormalizeRegistryKeyPath(path);
            Logger.GetLogger().Debug("RemoveShortcut: " + path);
            Shortcut.DeleteFromDesktop(path, true);
            Shortcut.DeleteFromFavorites(path, true);
        }

        /// <summary>
        /// Matches subkeys the same way as the mount handlers for the active mode and passes each
        /// one to CheckAndRemoveShortcut. That method deletes only when the drive is gone, so
        /// shortcuts of mounted drives survive.
        /// </summary>
        private void RemoveAllShortcuts()
        {
            string scope = MIVEROProcess.MIVERO_CONFIG.USE_WEBDAV ? MIVEROProcess.WEBDAV_PREFIX.Replace("/", "#") : MIVEROProcess.FUSE_PREFIX.Replace(@"\", "#");
            RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY_PATH, true);
            string[] subkeys = key.GetSubKeyNames();
            foreach (string subkey in subkeys)
            {
                if (MIVEROProcess.MIVERO_CONFIG.USE_WEBDAV)
                {
                    // In WebDAV mode the port file is read again for every subkey.
                    string port = MIVEROProcess.ReadMiveroPortFromFile(MIVEROProcess.MIVERO_CONFIG.PORT_FILE).ToString();
                    if (subkey.Contains(scope) && subkey.Contains("DavWWWRoot") && subkey.Contains("@" + port))
                    {
                        CheckAndRemoveShortcut(key, subkey);
                    }
                }
                else
                {
                    if (subkey.StartsWith(scope, true, null))
                    {
                        CheckAndRemoveShortcut(key, subkey);
                    }
                }
            }
            key.Close();
        }

        /// <summary>
        /// A subkey that still has a drive letter is left alone. Without one, its type comes from
        /// _IconFromReg ("unknown" when empty), and the shortcut is deleted only for Monarch,
        /// Pelican, WDCloud or Unknown, so Yoda and YodaPlus shortcuts stay.
        /// </summary>
        private void CheckAndRemoveShortcut(RegistryKey key, string path)
        {
            string driveLetter = FindDriveletter(path);
            if (string.IsNullOrEmpty(driveLetter))
            {
                RegistryKey subkeyKey = key.OpenSubKey(path);
                if (subkeyKey != null)
                {
                    string iconType = Convert.ToString(subkeyKey.GetValue("_IconFromReg"));
                    subkeyKey.Close();
                    if (String.IsNullOrEmpty(iconType))
                    {
                        iconType = "unknown";
                    }
                    DeviceType deviceType = GetDeviceType(iconType);
                    //To remove only shortcut with icons
                    if (deviceType == DeviceType.Monarch || deviceType == DeviceType.Pelican || deviceType == DeviceType.WDCloud || deviceType == DeviceType.Unknown)
                    {
                        RemoveShortcuts(path);
                    }
                }
            }
        }

        /// <summary>
        /// Both helpers return the bare letter, such as "Z", or an empty string when no drive maps
        /// to the path.
        /// </summary>
        private string FindDriveletter(string path)
        {
            if (!MIVEROProcess.MIVERO_CONFIG.USE_WEBDAV)
            {
                return FindFuseDriveLetter(path);
            }
            else
            {
                return FindWebDavDriveLetter(path);
            }
        }

        private string FindFuseDriveLetter(string path)
        {
            // Rebuilds the UNC provider name from the subkey. Each '#' becomes "\\", which WQL
            // reads as one backslash, and single quotes are escaped for the string literal.
            // Example: "##server#share" queries ProviderName='\\\\server\\share', which WQL reads
            // as \\server\share.
            string queryString = string.Format(@"Select DeviceID,ProviderName FROM Win32_LogicalDisk WHERE ProviderName='{0}'", path.Replace("#", @"\\").Replace("'", @"\'"));
            using var searcher = new ManagementObjectSearcher(queryString);
            using var results = searcher.Get();
            foreach (ManagementObject item in results)
            {
                foreach (PropertyData kvp in item.Properties)
                {
                    if (kvp.Name == "DeviceID")
                    {
                        // DeviceID has the form "Z:", so its first character is the letter, and
                        // the first matching disk wins.
                        return kvp.Value.ToString().Substring(0, 1);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Searches HKCU\Network, where each subkey name is the letter of a persistent mapped
        /// drive, for a RemotePath that normalizes to the same string as the MountPoints2 subkey.
        /// </summary>
        private string FindWebDavDriveLetter(string path)
        {
            path = NormalizeRegistryKeyPath(path);
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Network");
            string driveLetter = string.Empty;
            // With no persistent mapped drive the Network key does not exist.
            if (key == null)
            {
                return driveLetter;
            }
            foreach (string subkeyName in key.GetSubKeyNames())
            {
                RegistryKey reg = key.OpenSubKey(subkeyName);
                // Normalizing both sides lets the registry's "@port" spelling and the mapped
                // drive's spelling compare equal.
                string regPath = NormalizeRegistryKeyPath(reg.GetValue("RemotePath"));
                reg.Close();
                if (regPath == path)
                {
                    driveLetter = subkeyName;
                    break;
                }
            }
            key.Close();
            return driveLetter;
        }

        private string NormalizeRegistryKeyPath(object registryKeyValue)
        {
            var path = Convert.ToString(registryKeyValue);
            return path.Replace("http:", "")
                .Replace("127.0.0.1:", "127.0.0.1@")
                .Replace("DavWWWRoot", "")
                .Replace("/", "#")
                .Replace(@"\", "#")
                .Replace("##", "#")
                .ToUpper();
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so only lowercase icon names map to a known type.
        /// Anything else, including "mycloud", is Unknown.
        /// </summary>
        public DeviceType GetDeviceType(String devType) {
            switch (devType)
            {
                case "monarch":
                    return DeviceType.Monarch;
                case "pelican":
                    return DeviceType.Pelican;
                case "wdcloud":
                    return DeviceType.WDCloud;
                case "yoda":
                    return DeviceType.Yoda;
                case "yodaplus":
                    return DeviceType.YodaPlus;
                default:
                    return DeviceType.Unknown;
            }
        }
    }
}
