/*
 * Static logging entry points used by the extension's classes.
 */
namespace norvenor.DesktopApp.Common
{
    using System;

    internal class Logger
    {
        static string category = "[LandeVel]";
        /// <summary>
        /// Appends the exception message after " --&gt; ", so "Save" with the message "denied"
        /// becomes "Save --&gt; denied".
        /// </summary>
        public static void LogError(string error, Exception ex)
        {
            LogError(error + " --> " + ex.Message);
        }

        public static void LogError(string error)
        {
        }

        public static void LogInfo(string message)
        {
        }

        public static void LogDebug(string message)
        {
        }
    }
}
