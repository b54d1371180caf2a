namespace norvenor.DesktopApp.ShellExtension
{
    using System;
    using System.Diagnostics;
    using norvenor.DesktopApp.Common;

    internal class TaskbarNotification
    {
        /// <summary>
        ///     Display a taskbar notification.
        /// </summary>
        /// <param name="title">Title of the notification.</param>
        /// <param name="message">Message of the notification.</param>
        public static void Show(string title, string message)
        {
            Show("INFO", title, message);
        }

        /// <summary>
        ///     Display a taskbar notification.
        /// </summary>
        /// <param name="type">Type of notification, can be <code>INFO</code> or <code>ERROR</code>.</param>
        /// <param name="title">Title of the notification.</param>
        /// <param name="message">Message of the notification</param>
        public static void Show(string type, string title, string message)
        {
            // Any failure to launch the app is logged and swallowed, so a notice never throws into
            // the caller.
            try
            {
                // The notice is shown by starting the desktop app hidden with a /notify command,
                // not by this process.
                Process process = new Process
                {
                    StartInfo =
                    {
                        UseShellExecute       = false,
                        RedirectStandardOutput= false,
                        RedirectStandardError = false,
                        FileName              = ShellExtensionManager.AppLocation,
                        Arguments             = "/notify \"" + Uri.EscapeDataString(title) + "\" \"" +
                                                Uri.EscapeDataString(message) + "\" \"" + type + "\"",
                        WindowStyle           = ProcessWindowStyle.Hidden,
                        CreateNoWindow        = true
                    },
                    EnableRaisingEvents = true
                };
                // Start does not wait for the app to exit; the handle is released once it is
                // started.
                process.Start();
                process.Dispose();
            }
            catch (Exception e)
            {
                Logger.LogError("TaskbarNotification: " + title + ", " + message, e);
            }
        }
    }
}
