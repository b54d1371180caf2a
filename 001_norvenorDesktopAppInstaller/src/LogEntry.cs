using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace norvenor.DesktopApp.Installer
{
    /// <summary>
    /// One error of the installer run, written as one JSON object on one line.
    /// </summary>
    [DataContract]
    public class LogEntry
    {
        [DataMember(Name = "messageId")]
        public string MessageId { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "portalId")]
        public string PortalId { get; set; }

        [DataMember(Name = "product")]
        public string Product { get; set; }

        [DataMember(Name = "version")]
        public string Version { get; set; }

        [DataMember(Name = "time")]
        public DateTime Time { get; set; }

        public string ToJsonString()
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(LogEntry)).WriteObject(stream, this);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
