/*
 * Data contracts that mirror the JSON the config service returns. The nesting is data, then
 * componentMap, then "cloud.service.urls", then "analytics.client.desktop.windows.url", which is
 * the only value the installer reads.
 */
using System.Runtime.Serialization;

namespace norvenor.DesktopApp.Installer
{
    [DataContract]
    public class Config
    {
        [DataMember(Name = "data")]
        public Data Data { get; set; }
    }
    [DataContract]
    public class Data
    {
        [DataMember(Name = "componentMap")]
        public ComponentMap ComponentMap { get; set; }
    }
    [DataContract]
    public class ComponentMap
    {
        /// <summary>
        /// The JSON keys contain dots, so Name maps them onto valid C# property names.
        /// </summary>
        [DataMember(Name = "cloud.service.urls")]
        public ServiceUrl CloudServiceUrls { get; set; }
    }
    [DataContract]
    public class ServiceUrl
    {
        [DataMember(Name = "analytics.client.desktop.windows.url")]
        public string ClientDesktopWindowsURL { get; set; }
    }

}
