using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using norvenor.DesktopApp.Common;

namespace norvenor.DesktopApp.ShellExtension
{
    /// <summary>
    /// Signed JSON requests to the desktop app's local helper services (mivero and wdsync). Each
    /// request carries a nonce and the HMAC of its body, in the headers X-Nonce and X-HMAC.
    /// </summary>
    static class ServiceRequest
    {
        const string APP_DIR = "LandeVel";

        public static string MiveroDataDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), APP_DIR, "Data"); }
        }

        public static string SyncDataDir
        {
            get { return Path.Combine(MiveroDataDir, "Sync"); }
        }

        /// <summary>
        /// The service's base address, from the httpPort.json it writes in its data folder; null
        /// when the file is missing or unreadable.
        /// </summary>
        public static string BaseUrl(string dataDir)
        {
            try
            {
                using (var stream = File.OpenRead(Path.Combine(dataDir, "httpPort.json")))
                {
                    var port = (HttpPort)new DataContractJsonSerializer(typeof(HttpPort)).ReadObject(stream);
                    return "http://127.0.0.1:" + port.Port;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("No service port in " + dataDir, ex);
                return null;
            }
        }

        public static string ToJson(object value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(value.GetType()).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Sends the request and reads the JSON answer as T; null when the service is missing,
        /// refuses the request or answers something unreadable.
        /// </summary>
        public static T Send<T>(string method, string baseUrl, string path, string body) where T : class
        {
            if (baseUrl == null)
                return null;
            try
            {
                var nonce = CryptoLibrary.GenerateNonce();
                using (var client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.Headers["X-Nonce"] = nonce.ToString();
                    var hmac = CryptoLibrary.CalculateHMAC(body, nonce);
                    if (hmac != null)
                        client.Headers["X-HMAC"] = hmac;

                    var answer = method == "GET"
                        ? client.DownloadString(baseUrl + path)
                        : client.UploadString(baseUrl + path, method, body);
                    return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(answer)));
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(method + " " + path + " failed", ex);
                return null;
            }
        }

        [DataContract]
        class HttpPort
        {
            [DataMember(Name = "HTTPPort")]
            public int Port { get; set; }
        }
    }
}
