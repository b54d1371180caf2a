/*
 * Shows notices to the user for the desktop app. Show maps a type string to a ToolTipIcon and
 * hands the notice to one shared ToastMessageShow form, created on first use. ShowBalloonTip keeps
 * a single tray NotifyIcon, which hides itself when its balloon closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Drawing;
using System.Management;

namespace norvenor.DesktopApp.ServiceWrapper
{
    class TaskbarNotification
    {
        private static NotifyIcon notifyIcon;
        private static ToastMessageShow toastMessage;

        const string APP_NAME = "DALMEVIA Desktop App";

        /// <summary>
        /// The type is compared without regard to case: "error" gives Error, "warn" gives Warning,
        /// and any other value, including "info" or "warning", gives Info.
        /// </summary>
        public static void Show(string type, string title, String message)
        {
            ToolTipIcon iconType;
            switch (type.ToUpper())
            {
                case "ERROR":
                    iconType = ToolTipIcon.Error;
                    break;
                case "WARN":
                    iconType = ToolTipIcon.Warning;
                    break;
                default:
                    iconType = ToolTipIcon.Info;
                    break;
            }
            ShowToastNotification(iconType, title, message);
        }

        private static bool IsWindows10OrGreater()
        {
            Version realOSVersion = GetOSVersion();
            return (realOSVersion.Major >= 10);
        }

        /// <summary>
        /// Reads the first property of the first Win32_OperatingSystem result, which is Version
        /// because the query selects only that, e.g. "10.0.19045" gives Major 10. Any failure,
        /// including an empty result, falls back to Environment.OSVersion.
        /// </summary>
        private static Version GetOSVersion()
        {
            using (var query = new ManagementObjectSearcher("SELECT Version FROM Win32_OperatingSystem"))
            {               
                try
                {
                    return new Version(query.Get()
                        .OfType<ManagementObject>()
                        .FirstOrDefault()
                        .Properties
                        .OfType<PropertyData>()
                        .FirstOrDefault()
                        .Value.ToString());
                }
                catch // If failed with WMI query, is falling back with the Environment class.
                {
                    return Environment.OSVersion.Version;
                }
            }
        }

        private static void ShowToastNotification(ToolTipIcon iconType, string title, string message)
        {
            // One toast form serves every notice, as notifyIcon does for balloons.
            if (toastMessage == null)
            {
                toastMessage = new ToastMessageShow();
            }
            toastMessage.ShowToast(iconType, title, message);
        }

        private static void ShowBalloonTip(ToolTipIcon iconType, string title, String message)
        {
            if (notifyIcon == null)
            {
                notifyIcon = new NotifyIcon();
                notifyIcon.Text = APP_NAME;
                notifyIcon.Icon = ServiceWrapper.Properties.Resources.wd_logo;
                notifyIcon.BalloonTipClosed += (sender, e) =>
                {
                    notifyIcon.Visible = false;
                };
            }
            // The title is padded to 36 characters, and a message under 48 characters gets an
            // extra line. The balloon is requested for 5000 ms.
            title = title.PadRight(36);
            if (message.Length < 48)
            {
                message += "\n ";
            }
            // if user is presently at desktop, system will not display notif... show the icon nonetheless
            notifyIcon.Visible = true;
            notifyIcon.ShowBalloonTip(5000, title, message, iconType);
        }
    }
}
