/*
 * Data contract that pairs a source path with a destination path under the members "SrcPath" and
 * "DstPath".
 */
using System.Runtime.Serialization;

namespace norvenor.DesktopApp.ShellExtension
{
    [DataContract]
    public class Folder
    {
        [DataMember(Name = "SrcPath")]
        public string SrcPath { get; set; }

        [DataMember(Name = "DstPath")]
        public string DstPath { get; set; }
    }
}
