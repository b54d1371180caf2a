/*
 * Loads three XML configuration documents (main, auth and sync) into statically cached objects and
 * hands them out through getters. For each file, LoadConfig prefers a copy beside the executing
 * assembly and falls back to an embedded manifest resource. ConvertXmlToObject then deserializes
 * the text using the root element name that each config class supplies. Read and parse errors are
 * logged rather than thrown, so a getter can return null. LoadConfigurations must run before any
 * getter, since the cached fields start out null.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace norvenor.DesktopApp.ServiceWrapper
{
    class AppResources
    {
        enum LOCALE : uint
        {
            LOCALE_SYSTEM_DEFAULT = 0x0800
        }

        enum LCTYPE : uint
        {
            LOCALE_SNAME = 0x0000005c
        }
     
        /// <summary>
        /// Prefix placed between the assembly namespace and the file name to form the embedded
        /// resource name, e.g. auth.config becomes
        /// norvenor.DesktopApp.ServiceWrapper.Configurations.current.auth.config.
        /// </summary>
        private static String ns_configurations = "Configurations.current.";

        private static String MIVERO_CONFIG_FILE = "mivero.config";
        private static String AUTH_CONFIG_FILE = "auth.config";
        private static String SYNC_CONFIG_FILE = "sync.config";

        /// <summary>
        /// Cached results of the last LoadConfigurations call; null before it runs or after a
        /// failed load.
        /// </summary>
        private static MIVEROConfig miveroConfig;
        private static AuthConfig authConfig;
        private static SyncConfig syncConfig;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern int GetLocaleInfo(LOCALE Locale, LCTYPE LCType, [Out] StringBuilder lpLCData, int cchData);

        /// <summary>
        /// Each load is independent, so one broken file leaves the other two configs unaffected;
        /// calling again re-reads all three and replaces the cached objects.
        /// </summary>
        public static void LoadConfigurations()
        {
            LoadMiveroConfigurations();
            LoadAuthConfigurations();
            LoadSyncConfigurations();
        }

        private static void LoadMiveroConfigurations()
        {
            miveroConfig = LoadConfig<MIVEROConfig>(MIVERO_CONFIG_FILE, MIVEROConfig.ROOT_ELEMENT);
        }

        public static MIVEROConfig GetMIVEROConfig()
        {
            return miveroConfig;
        }

        private static void LoadAuthConfigurations()
        {
            authConfig = LoadConfig<AuthConfig>(AUTH_CONFIG_FILE, AuthConfig.ROOT_ELEMENT);
        }

        public static AuthConfig GetAuthConfig()
        {
            return authConfig;
        }

        private static void LoadSyncConfigurations()
        {
            syncConfig = LoadConfig<SyncConfig>(SYNC_CONFIG_FILE, SyncConfig.ROOT_ELEMENT);
        }

        public static SyncConfig GetSyncConfig()
        {
            return syncConfig;
        }

        private static T LoadConfig<T>(String cfgFileName, String rootElement)
        {
            String configFileContent = "";

            Assembly assembly = Assembly.GetExecutingAssembly();
            // Resolves the file name against the directory holding the executing assembly, not the
            // current working directory.
            String configfilePath = Path.Combine(Path.GetDirectoryName(assembly.Location), cfgFileName);

            try
            {
                if (File.Exists(configfilePath))
                {
                    configFileContent = GetTextFile(configfilePath);
                }
                else
                {
                    configFileContent = GetResourceTextFile(cfgFileName);
                }
            }
            catch (Exception e)
            {
                Logger.GetLogger().Error(e, "Error loading configuration file: {0}", cfgFileName);
            }

            // If reading threw, the content is still the empty string, so deserialization fails,
            // that failure is logged, and null comes back.
            return ConvertXmlToObject<T>(configFileContent, rootElement);
        }

        private static String GetTextFile(String filePath)
        {
            String content = String.Empty;

            using (StreamReader rd = new StreamReader(filePath, Encoding.UTF8))
            {
                content = rd.ReadToEnd();
            }

            return content;
        }

        private static String GetResourceTextFile(String filename)
        {
            String content = String.Empty;

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("norvenor.DesktopApp.ServiceWrapper." + ns_configurations + filename)) 
            {
                using (StreamReader rd = new StreamReader(stream))
                {
                    content = rd.ReadToEnd();
                }
            }

            return content;
        }

        private static T ConvertXmlToObject<T>(String xml, String rootElementName)
        {
            StringReader strReader = null;
            XmlSerializer serializer = null;
            XmlTextReader xmlReader = null;
            Object resultingObject = null;

            try
            {
                XmlRootAttribute xmlRoot = new XmlRootAttribute();
                xmlRoot.ElementName = rootElementName;
                xmlRoot.IsNullable = true;
                strReader = new StringReader(xml);
                serializer = new XmlSerializer(typeof(T), xmlRoot);
                xmlReader = new XmlTextReader(strReader);
                // A null resolver stops the reader from fetching external DTDs or entities
                // referenced by the XML.
                xmlReader.XmlResolver = null;
                resultingObject = serializer.Deserialize(xmlReader);
            }
            catch (Exception e)
            {
                Logger.GetLogger().Error(e, "Error converting xml to an object.");
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }

                if (strReader != null)
                {
                    strReader.Close();
                }
            }

            // On any deserialization error resultingObject stays null, so for the class types
            // loaded here the caller receives null.
            return (T)resultingObject;
        }

        /// <summary>
        /// Reads the current thread's UI culture name, e.g. en-US; the invariant culture yields an
        /// empty string.
        /// </summary>
        public static String GetSystemLocale()
        {
            return Thread.CurrentThread.CurrentUICulture.Name;
        }
    }
}
