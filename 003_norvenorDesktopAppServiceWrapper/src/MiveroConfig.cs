/*
 * Holds the main application settings deserialized from the configuration root element and turns
 * them into a command-line argument string. The data, log and port-file paths are derived on each
 * access from the user's roaming AppData folder. The locale comes from the current thread's UI
 * culture via AppResources.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace norvenor.DesktopApp.ServiceWrapper
{
    public class MIVEROConfig
    {
        public static String ROOT_ELEMENT = "configuration";
        private const String APP_DIR = "LandeVel";

        [XmlElement(ElementName = "env")]
        public String ENV { get; set; }

        [XmlElement(ElementName = "logging")]
        public String LOGGING { get; set; }

        [XmlElement(ElementName = "useWebdav")]
        public Boolean USE_WEBDAV { get; set; }

        [XmlElement(ElementName = "useWDAuth")]
        public Boolean USE_WDAUTH { get; set; }

        [XmlElement(ElementName = "useDokan")]
        public Boolean USE_DOKAN { get; set; }

        [XmlElement(ElementName = "label")]
        public String LABEL { get; set; }

        /// <summary>
        /// Recomputed on every access, giving &lt;roaming AppData&gt;\LandeVel\Data; LOG_DIR and
        /// PORT_FILE sit beneath it.
        /// </summary>
        public String DATA_DIR
        {
            get
            {
                String appDataRoamingDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                return Path.Combine(appDataRoamingDir, APP_DIR, "Data");
            }
        }

        public String LOG_DIR
        {
            get
            {
                return Path.Combine(DATA_DIR, "log");
            }
        }

        public String PORT_FILE
        {
            get
            {
                return Path.Combine(DATA_DIR, "httpPort.json");
            }
        }

        public String LOCALE
        {
            get
            {
                return AppResources.GetSystemLocale();
            }
        }

        /// <summary>
        /// The data directory is always quoted so paths with spaces stay one argument; the other
        /// values are appended unquoted.
        /// </summary>
        public String GetCommandLineArgs()
        {
            String cmdArgs = String.Format("-dataDir \"{0}\"", DATA_DIR);

            if (!String.IsNullOrEmpty(ENV))
            {
                cmdArgs += String.Format(" -env {0}", ENV);
            }

            // Dokan takes precedence: when both flags are set, only -useDokan is emitted.
            if (USE_DOKAN)
            {
                cmdArgs += " -useDokan";
            }
            else if (USE_WEBDAV)
            {
                cmdArgs += " -useWebdav ";
            }

            if (USE_WDAUTH)
            {
                cmdArgs += " -useWDAuth";
            }

            if (!String.IsNullOrEmpty(LOGGING))
            {
                cmdArgs = cmdArgs + " -logging " + LOGGING;
            }
            
            // Example: ENV prod, USE_DOKAN true, USE_WDAUTH false, empty LOGGING and locale en-US
            // give -dataDir "<DATA_DIR>" -env prod -useDokan -locale en-US.
            cmdArgs = cmdArgs + " -locale " + LOCALE;

            return cmdArgs;
        }

    }
}
