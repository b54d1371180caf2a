/*
 * Declares a data contract that carries a single system identifier string for serialization.
 */
using System.Runtime.Serialization;

namespace norvenor.DesktopApp.ShellExtension
{
    [DataContract]
    public class RemoteSyncFolderIdentifier
    {
        /// <summary>
        /// The serialized member name is "systemID", whatever the property is called.
        /// </summary>
        [DataMember(Name = "systemID")]
        public string SystemID { get; set; }
    }
}
