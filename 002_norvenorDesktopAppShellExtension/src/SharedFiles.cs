/*
 * Data contracts that describe shared files by name and by a public-sharing flag.
 */
namespace norvenor.DesktopApp.ShellExtension
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class SharedFiles
    {
        /// <summary>
        /// Name sets the serialized key, so this list is read from and written to "sharedFiles"
        /// rather than "Files".
        /// </summary>
        [DataMember(Name = "sharedFiles")]
        public List<SharedFile> Files
        {
            get;
            set;
        }
    }

    [DataContract]
    public class SharedFile
    {
        [DataMember(Name = "name")]
        public string Name
        {
            get;
            set;
        }

        [DataMember(Name = "publiclyShared")]
        public bool PubliclyShared
        {
            get;
            set;
        }
    }
}
