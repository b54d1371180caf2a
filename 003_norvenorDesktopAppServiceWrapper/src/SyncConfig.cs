/*
 * Holds the sync engine's settings, read by XmlSerializer, and turns them into the command line
 * for wdsync.exe. Only env and logging come from the XML. The data and log folders are always
 * derived from the roaming AppData folder.
 */
using System.IO;
using System;
using System.Windows;
using System.Xml.Serialization;

namespace norvenor.DesktopApp.ServiceWrapper
{
    public class SyncConfig
    {
        public static string ROOT_ELEMENT = "configuration";
        private const string APP_DIR = "LandeVel";

        [XmlElement(ElementName = "env")]
        public string ENV { get; set; }
        [XmlElement(ElementName = "logging")]
        public string LOGGING { get; set; }

        //Directory to hold a local copy of the cloud folder's contents
        public string DATA_DIR
        {
            get
            {
                string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                return Path.Combine(appDataDir, APP_DIR, @"Data\Sync");
            }
        }
        public string LOG_DIR
        {
            get
            {
                return Path.Combine(DATA_DIR, "log");
            }
        }

        /// <summary>
        /// Example: ENV "prod" and LOGGING "debug" give -dataDir
        /// "&lt;AppData&gt;\LandeVel\Data\Sync" -env "prod" -logging "debug". Double quotes are
        /// stripped from the values so they cannot end the quoted argument early, and an empty or
        /// missing value leaves its flag out.
        /// </summary>
        public string GetCommandLineArgs()
        {
            string args = string.Format("-dataDir \"{0}\"", DATA_DIR);
            if (!String.IsNullOrEmpty(ENV))
            {
                args += string.Format(" -env \"{0}\"", ENV.Replace("\"", string.Empty));
            }
            if (!String.IsNullOrEmpty(LOGGING))
            {
                args += " -logging \"" + LOGGING.Replace("\"", string.Empty) + "\"";
            }
            return args;
        }
    }
}
