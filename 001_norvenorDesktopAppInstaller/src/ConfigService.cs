/*
 * Builds the config-service URL from an environment key and a config version, downloads the JSON
 * synchronously inside the constructor, and exposes the upload URL it holds. A constructed
 * instance therefore already holds its loaded config or was never created, and UploadUrl is only a
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

namespace norvenor.DesktopApp.Installer
{
    class ConfigService
    {
        /// <summary>
        /// The env argument must match one of these keys exactly. An unknown key makes the
        /// constructor throw ArgumentException before any download starts.
        /// </summary>
        static Dictionary<string, string> BaseUrls = new Dictionary<string, string>
        {
            {"dev1","https://dev1-config.service.example"},
            {"dev2","https://dev2-config.service.example"},
            {"qa1","https://qa1-config.service.example"},
            {"qa2","https://qa2-config.service.example"},
            {"prod","https://config.service.example"}
        };
        static Dictionary<string, string> ConfigUrls = new Dictionary<string, string>
        {
            {"v1","/config/v1/config"},
            {"v2","/config/v2/config"}
        };

        private Config config = null;

        public ConfigService(string env, string ver)
        {
            if (!BaseUrls.ContainsKey(env) || !ConfigUrls.ContainsKey(ver))
                throw new ArgumentException("Unknown env or config version.");

            // NORVENOR_CONFIG_URL, when set, takes the place of the env's base URL.
            var baseUrl = Environment.GetEnvironmentVariable("NORVENOR_CONFIG_URL");
            var configUrl = (string.IsNullOrEmpty(baseUrl) ? BaseUrls[env] : baseUrl) + ConfigUrls[ver];
            // Blocking on the task makes download or parse failures surface as an
            // AggregateException that wraps the real error.
            this.LoadConfigAsync(configUrl).Wait();
        }
        async Task LoadConfigAsync(string configUrl)
        {
            using (WebClient cln = new WebClient())
            {
                var bytes = await cln.DownloadDataTaskAsync(new Uri(configUrl));

                DataContractJsonSerializer serializer
                    = new DataContractJsonSerializer(typeof(Config));
                // The "as" cast yields null instead of throwing when the result is not a Config,
                // and UploadUrl then returns empty.
                this.config = serializer.ReadObject(new MemoryStream(bytes)) as Config;
            }
        }

        public string UploadUrl
        {
            get
            {
                try
                {
                    // If any level of the nested JSON is absent, the null link throws here and the
                    // catch turns it into an empty string, which callers must check for.
                    return this.config.Data.ComponentMap.CloudServiceUrls.ClientDesktopWindowsURL;
                }
                catch { return string.Empty; }
            }
        }
    }
}
