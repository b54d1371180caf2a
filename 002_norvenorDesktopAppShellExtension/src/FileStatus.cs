/*
 * Holds one file's sync state as read through a data contract. It keeps the raw "Status" text and
 * maps it to a SyncStatus value each time Status is read.
 */
using System.Runtime.Serialization;

namespace norvenor.DesktopApp.ShellExtension
{
    [DataContract]
    public class FileStatus
    {
        [DataMember(Name = "File")]
        public string File { get; set; }

        [DataMember(Name = "Status")]
        public string _Status { get; set; }

        public SyncStatus Status
        {
            get
            {
                // convert the Status string to enum SyncStatus
                if (string.IsNullOrEmpty(_Status))
                {
                    return SyncStatus.SyncUnknown;
                }
                else
                {
                    // Lowercasing makes the match case-insensitive, so "Synced" and "SYNCED" both
                    // give Synced. Any other text, such as "pending", gives SyncUnknown.
                    switch (_Status.ToLower())
                    {
                        case "synced":
                            {
                                return SyncStatus.Synced;
                            }

                        case "syncing":
                            {
                                return SyncStatus.Syncing;
                            }

                        case "failed":
                            {
                                return SyncStatus.SyncFailed;
                            }

                        default:
                            {
                                return SyncStatus.SyncUnknown;
                            }
                    }
                }
            }
        }
    }
}
